// Own stand-in for MaterialDesignThemes' PackIcon (the package is not served): draws the SVG path data
// that the Material.Icons package holds for the kind, filled with the Foreground, scaled uniformly into the control.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Material.Icons;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The kinds the program uses; each name is a Material.Icons kind.
    /// </summary>
    public enum PackIconKind { Crown, Lock, ChevronLeft, ChevronRight }

    public class PackIcon : Control
    {
        // The icons' path data is drawn on a 24 x 24 square.
        private const double DataSize = 24;

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconKind),
            typeof(PackIcon), new FrameworkPropertyMetadata(PackIconKind.Crown, FrameworkPropertyMetadataOptions.AffectsRender));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        static PackIcon()
        {
            WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
            ForegroundProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata((d, e) => ((PackIcon)d).InvalidateVisual()));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var data = MaterialIconDataProvider.GetData((MaterialIconKind)Enum.Parse(typeof(MaterialIconKind), Kind.ToString()));
            double scale = Math.Min(ActualWidth, ActualHeight) / DataSize;
            drawingContext.PushTransform(new MatrixTransform(scale, 0, 0, scale,
                (ActualWidth - scale * DataSize) / 2, (ActualHeight - scale * DataSize) / 2));
            drawingContext.DrawGeometry(Foreground, null, Geometry.Parse(data));
            drawingContext.Pop();
        }
    }
}
