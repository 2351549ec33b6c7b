using System.IO;
using System.Linq;
using GameModel.Drawing;
using UserInterface;
using Xunit;

namespace GameTests
{
    public class UserInterfaceTests
    {
        private static RelativePoint At(RelativePoint point, double dx, double dy) => new RelativePoint(point.X + dx, point.Y + dy);

        private static bool LineIsOpen(Position position) => position.GetDrawnEdgeSmallEdges() != null;

        /// <summary>
        /// The points of the line being drawn, from its starting spot to its tip.
        /// </summary>
        private static RelativePoint[] DrawnLine(Position position)
        {
            var smallEdges = position.GetDrawnEdgeSmallEdges().ToList();
            return smallEdges.Select(e => e.First.Point).Append(smallEdges.Last().Second.Point).ToArray();
        }

        [Fact]
        public void HumanLineIsDrawnFromSpotToSpot()
        {
            var position = new Position(2);
            var (a, b) = (position.GameVertices.First(), position.GameVertices.Last());
            var drawer = new EdgeDrawer(position);

            Assert.True(drawer.StartDrawing(At(a.Point, 0.01, 0), Edge.EdgeType.FirstPlayerEdge));
            drawer.MoveTo(At(a.Point, -0.1, 0.2));
            drawer.MoveTo(At(b.Point, 0.1, 0.2));
            drawer.MoveTo(At(b.Point, 0, 0.06));
            var smallEdges = drawer.FinishDrawing(b.Point, true);

            Assert.NotNull(smallEdges);
            Assert.False(LineIsOpen(position));
            Assert.Equal(3, position.GameVertices.Count);
            Assert.Equal(new[] { 2, 2, 1 }, position.GameVertices.Select(v => v.Lives));
            Assert.Equal((2, 0, 1), position.GetBasicCharacterization());
            // The new spot sits on the drawn course, below the straight way between the two.
            Assert.True(position.GameVertices.Last().Point.Y > a.Point.Y + 0.1);
        }

        [Fact]
        public void LineCrossingItselfOrPassingASpotIsRefusedAndTheDrawingStaysOpen()
        {
            var position = new Position(2);
            var (a, b) = (position.GameVertices.First(), position.GameVertices.Last());
            var drawer = new EdgeDrawer(position);

            Assert.False(drawer.StartDrawing(new RelativePoint(0.5, 0.5), Edge.EdgeType.FirstPlayerEdge));
            Assert.False(LineIsOpen(position));
            Assert.True(drawer.StartDrawing(a.Point, Edge.EdgeType.FirstPlayerEdge));

            // A square turn to the left, down, right and up again crosses the first stretch: the
            // line is cut back to where the crossed segment began.
            drawer.MoveTo(At(a.Point, -0.25, 0));
            drawer.MoveTo(At(a.Point, -0.25, 0.2));
            drawer.MoveTo(At(a.Point, -0.1, 0.2));
            int beforeCrossing = DrawnLine(position).Length;
            drawer.MoveTo(At(a.Point, -0.1, -0.2));
            var cut = DrawnLine(position);
            Assert.True(cut.Length < beforeCrossing);
            Assert.All(cut, p => Assert.Equal(a.Point.Y, p.Y, 6));
            Assert.Equal(2, a.Lives);

            // Straight on through the other spot: the line stops short of it.
            drawer.MoveTo(At(b.Point, -0.1, 0));
            Assert.All(DrawnLine(position), p => Assert.True(p.X > b.Point.X));

            // Released away from a spot: nothing is drawn and the line is still there to go on with.
            Assert.Null(drawer.FinishDrawing(new RelativePoint(0.5, 0.9), true));
            Assert.True(LineIsOpen(position));
            Assert.NotNull(drawer.FinishDrawing(b.Point, true));
        }

        [Fact]
        public void LoopWithNoAreaIsRefusedAndAStrokeTurningBackIsCutBack()
        {
            var position = new Position(2);
            var a = position.GameVertices.First();
            var drawer = new EdgeDrawer(position);

            // Out along a straight line and released back on the same spot: the loop encloses
            // nothing, so it is refused and the line stays open.
            Assert.True(drawer.StartDrawing(a.Point, Edge.EdgeType.FirstPlayerEdge));
            drawer.MoveTo(At(a.Point, -0.12, -0.09));
            int outward = DrawnLine(position).Length;
            Assert.Null(drawer.FinishDrawing(a.Point, true));
            Assert.True(LineIsOpen(position));

            // Straight back toward the spot: the stroke folds onto itself and is cut back.
            drawer.MoveTo(At(a.Point, -0.06, -0.045));
            Assert.True(DrawnLine(position).Length < outward);

            // Around an area from the same spot, the loop is taken.
            drawer.CancelDrawing();
            Assert.True(drawer.StartDrawing(a.Point, Edge.EdgeType.FirstPlayerEdge));
            drawer.MoveTo(At(a.Point, -0.1, 0));
            drawer.MoveTo(At(a.Point, -0.1, 0.1));
            drawer.MoveTo(At(a.Point, 0, 0.1));
            drawer.MoveTo(At(a.Point, 0, 0.04));
            Assert.NotNull(drawer.FinishDrawing(a.Point, true));
            Assert.Equal(2, position.GetRegions().Count());
        }

        [Fact]
        public void CustomMapsAreAddedStoredReadBackAndRemoved()
        {
            string fileName = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".json");
            var position = new Position(2);
            var (a, b) = (position.GameVertices.First(), position.GameVertices.Last());
            GameModelTests.DrawLine(position, a, b, GameModelTests.Line(a.Point.X, b.Point.X, 0.6, 12));
            try
            {
                var maps = MapsStorage.LoadStorage(fileName);
                Assert.Empty(maps);
                maps.AddMap(position, "line");
                maps.AddMap(new Position(3), "three");
                maps.Store(fileName);

                var loaded = MapsStorage.LoadStorage(fileName);
                Assert.Equal(new[] { "line", "three" }, loaded.Select(m => m.Name));
                var map = loaded.GetMap("line");
                Assert.Equal(position.GetCanonicPosition().ToString(), map.GetPosition().GetCanonicPosition().ToString());
                Assert.Equal(position.GetBasicCharacterization(), map.GetPosition().GetBasicCharacterization());

                loaded.RemoveMap("line");
                Assert.False(loaded.ContainsName("line"));
                Assert.True(loaded.ContainsName("three"));
            }
            finally
            {
                File.Delete(fileName);
            }
        }
    }
}
