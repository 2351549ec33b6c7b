/*
 * Checks that moves chosen by the solver can be drawn on a real Position and give the position the
 * solver expected. PlayMove draws a move with MoveDrawer and checks the drawn edge against the
 * board before committing it with AddDrawingEdge. The theory plays whole games for one to four
 * spots, taking the solver's best move each turn. The fact lets the computer move inside a loop
 * drawn by a human.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GameModel;
using GameModel.Drawing;
using Xunit;

namespace GameTests
{
    public class ComputerMoveTests
    {
        /// <summary>
        /// Draws the move as the program does and checks that the drawn edge lies in the move's
        /// region, ends where the move says and crosses no other edge.
        /// </summary>
        private static void PlayMove(Position position, Move move)
        {
            var (edge, _, _) = new MoveDrawer(position).DrawMove(move);

            Assert.Same(move.First.ParentBoundary.GameVerticesChain[move.First.Index], edge.StartingVertex);
            Assert.Same(move.Second.ParentBoundary.GameVerticesChain[move.Second.Index], edge.EndingVertex);
            Assert.All(edge.InnerVertices, v => Assert.Same(move.SurroundingRegion, position.GetPointsRegion(v.Point)));
            // Collected before the new edge is added, so the drawn edge is never compared with
            // itself.
            List<SmallEdge> others = position.Edges.SelectMany(e => e.GetSmallEdges()).ToList();
            foreach (SmallEdge smallEdge in edge.GetSmallEdges())
            {
                foreach (SmallEdge other in others)
                {
                    // Pieces that share an end meet there by design, for example at a spot. Only
                    // pieces with no common end must not intersect.
                    bool sharesEnd = smallEdge.First == other.First || smallEdge.First == other.Second
                        || smallEdge.Second == other.First || smallEdge.Second == other.Second;
                    Assert.True(sharesEnd || !((LineSegment)smallEdge).Intersects(other), "The drawn edge crosses another edge.");
                }
            }

            position.AddDrawingEdge(edge, true);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void ComputerPlaysAWholeGameAgainstItself(int spots)
        {
            Position position = new Position(spots);
            NimberSolver solver = new NimberSolver(SolverConfiguration.InsaneOpponentConfiguration);

            while (!position.IsGameOver())
            {
                // The solver works on the canonical form, and its chosen child is the expected
                // result of the drawn move.
                var (moves, _) = solver.GetBestChildren(position.GetCanonicPosition(), CancellationToken.None);
                var (child, move) = moves.ChooseMove();

                PlayMove(position, move);

                // Comparing canonical strings shows that the drawn geometry and the solver's
                // abstract position agree after every move.
                Assert.Equal(child.ToString(), position.GetCanonicPosition().ToString());
            }
        }

        [Fact]
        public void ComputerMovesInsideAHumanLoop()
        {
            Position position = new Position(2);
            GameVertex spot = position.GameVertices.First();
            GameModelTests.DrawLine(position, spot, spot, GameModelTests.LoopAroundCentre);
            // The loop spans x 0.45 to 0.55 and y 0.55 to 0.7, so (0.5, 0.62) lies inside it.
            Region inner = position.GetPointsRegion(new RelativePoint(0.5, 0.62));

            var child = position.GetCanonicPosition().ComputeChildren(true)
                .First(c => c.CorrespondingMove.SurroundingRegion == inner);
            PlayMove(position, child.CorrespondingMove);

            Assert.Equal(child.ToString(), position.GetCanonicPosition().ToString());
            // The human loop makes two regions, and the computer's move inside the loop splits the
            // inner one, giving three.
            Assert.Equal(3, position.GetRegions().Count());
        }
    }
}
