using System.Windows.Media;
using GameModel.Drawing;

namespace UserInterface
{
    /// <summary>
    /// The colours of the lines, ordered by who moves first, not by who is human.
    /// </summary>
    public class EdgesPalette
    {
        public Color FirstPlayerColor { get; set; }
        public Color SecondPlayerColor { get; set; }
        public Color UniversalEdgeColor { get; set; }

        public Color GetColor(Edge.EdgeType type)
        {
            switch (type)
            {
                case Edge.EdgeType.FirstPlayerEdge:
                    return FirstPlayerColor;
                case Edge.EdgeType.SecondPlayerEdge:
                    return SecondPlayerColor;
                default:
                    return UniversalEdgeColor;
            }
        }
    }
}
