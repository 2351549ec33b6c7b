using System.Windows.Media;
using GameModel.Drawing;

namespace UserInterface
{
    /// <summary>
    /// The colours of the spots: one for each number of lives (0 to 3), and one for a focused spot.
    /// </summary>
    public class VerticesPalette
    {
        public Color[] LivesColors { get; set; }
        public Color FocusedColor { get; set; }

        public Color GetColor(GameVertex vertex)
        {
            return vertex.Focused ? FocusedColor : LivesColors[vertex.Lives];
        }
    }
}
