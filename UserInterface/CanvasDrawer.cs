/*
 * Draws a Position on a WPF canvas by rebuilding all its shapes on each Update. Position
 * coordinates are relative and are scaled to the canvas's actual width and height. Shapes are
 * added as finished lines, then the line being drawn, then vertex spots, and later children paint
 * over earlier ones. ChangePosition only stores the position, so nothing changes on screen until
 * Update is called.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GameModel.Drawing;

namespace UserInterface
{
    /// <summary>
    /// Draws a position scaled to its canvas: the lines, the line being drawn and the spots on top.
    /// </summary>
    public class CanvasDrawer
    {
        private readonly Canvas canvas;
        private readonly VerticesPalette verticesPalette;
        /// <summary>
        /// May be null, and then Update draws nothing.
        /// </summary>
        private Position position;

        /// <summary>
        /// Read on every Update, so a new palette shows at the next redraw.
        /// </summary>
        public EdgesPalette EdgesPalette { get; set; }

        /// <summary>
        /// The handlers, when given, get the canvas's left button presses and releases and its
        /// pointer moves.
        /// </summary>
        public CanvasDrawer(Canvas canvas, VerticesPalette verticesPalette, EdgesPalette edgesPalette,
                            MouseButtonEventHandler mouseButtonHandler = null, MouseEventHandler mouseMoveHandler = null)
        {
            this.canvas = canvas;
            this.verticesPalette = verticesPalette;
            EdgesPalette = edgesPalette;

            if (mouseButtonHandler != null)
            {
                // Press and release go to one handler, which must tell them apart, for example by
                // the event's button state.
                canvas.MouseLeftButtonDown += mouseButtonHandler;
                canvas.MouseLeftButtonUp += mouseButtonHandler;
                // A canvas with no background gets no clicks where nothing is drawn.
                if (canvas.Background == null)
                    canvas.Background = Brushes.Transparent;
            }
            if (mouseMoveHandler != null)
            {
                canvas.MouseMove += mouseMoveHandler;
            }
        }

        /// <summary>
        /// A null position leaves the canvas empty.
        /// </summary>
        public void ChangePosition(Position position)
        {
            this.position = position;
        }

        /// <summary>
        /// A canvas not yet laid out has no size and stays empty until its next update.
        /// </summary>
        public void Update()
        {
            // Each Update rebuilds the canvas from scratch; without this clear, shapes from
            // earlier frames would pile up.
            canvas.Children.Clear();

            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;
            // ActualWidth and ActualHeight stay 0 until the canvas is laid out, so an unlaid
            // canvas is left empty.
            if (position == null || width == 0 || height == 0)
                return;

            foreach (Edge edge in position.Edges)
            {
                DrawSmallEdges(edge.GetSmallEdges(), EdgesPalette.GetColor(edge.Type), width, height);
            }

            // Null when no line is in progress. It is drawn after the finished lines, so it shows
            // on top of them.
            IEnumerable<SmallEdge> drawnSmallEdges = position.GetDrawnEdgeSmallEdges();
            if (drawnSmallEdges != null)
            {
                DrawSmallEdges(drawnSmallEdges, EdgesPalette.GetColor(position.GetDrawnEdgeType()), width, height);
            }

            // A single radius from the current canvas size is shared by every spot.
            double radius = position.GameVertexRadius.AbsoluteValue(width, height);
            foreach (GameVertex vertex in position.GameVertices)
            {
                Point center = vertex.Point.AbsolutePoint(width, height);
                Ellipse spot = new Ellipse
                {
                    Width = 2 * radius,
                    Height = 2 * radius,
                    Fill = new SolidColorBrush(verticesPalette.GetColor(vertex))
                };
                // SetLeft and SetTop place the ellipse's top-left corner, so the radius is
                // subtracted to centre it. For example, radius 5 at centre (100, 50) gives a 10 x
                // 10 ellipse at (95, 45).
                Canvas.SetLeft(spot, center.X - radius);
                Canvas.SetTop(spot, center.Y - radius);
                canvas.Children.Add(spot);
            }
        }

        private void DrawSmallEdges(IEnumerable<SmallEdge> smallEdges, Color color, double width, double height)
        {
            // One brush and one thickness are shared by all segments of this call.
            Brush brush = new SolidColorBrush(color);
            double thickness = position.EdgeWidth.AbsoluteValue(width, height);

            foreach (SmallEdge smallEdge in smallEdges)
            {
                Point first = smallEdge.First.Point.AbsolutePoint(width, height);
                Point second = smallEdge.Second.Point.AbsolutePoint(width, height);
                // Round caps let consecutive small edges meet without gaps at their bends.
                canvas.Children.Add(new Line
                {
                    X1 = first.X,
                    Y1 = first.Y,
                    X2 = second.X,
                    Y2 = second.Y,
                    Stroke = brush,
                    StrokeThickness = thickness,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round
                });
            }
        }
    }
}
