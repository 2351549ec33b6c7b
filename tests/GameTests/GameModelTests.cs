/*
 * Drives Position through the same calls the program uses to draw moves, then checks lives,
 * regions, canonical text and end of game. DrawLine wraps StartEdgeDrawing, AddVertexToDrawnEdge
 * and FinishEdgeDrawing. Line and LoopAroundCentre supply point lists. Further tests cover
 * refusals while drawing, redrawing, geometric shapes, parsing canonical text, the solver's
 * answers and storing a trained database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GameModel;
using GameModel.Drawing;
using Xunit;

namespace GameTests
{
    public class GameModelTests
    {
        /// <summary>
        /// Draws a move as the program does: the line starts at a spot, takes the points in turn
        /// and ends at a spot in the region of its first point.
        /// </summary>
        internal static IEnumerable<SmallEdge> DrawLine(Position position, GameVertex start, GameVertex end, params (double x, double y)[] points)
        {
            // Starting a line spends a life of the start spot.
            position.StartEdgeDrawing(start, Edge.EdgeType.FirstPlayerEdge);
            foreach (var (x, y) in points)
            {
                position.AddVertexToDrawnEdge(new Vertex(new RelativePoint(x, y)));
            }
            // The region is taken at the first given point, so at least one point is needed; an
            // empty list throws on points[0].
            return position.FinishEdgeDrawing(position.GetPointsRegion(new RelativePoint(points[0].x, points[0].y)), end, true);
        }

        /// <summary>
        /// Yields only the steps - 1 inner points, without either end. For example, from 0.2 to 0.8
        /// with steps 3 it gives x 0.4 and 0.6. With steps 1 it gives no points.
        /// </summary>
        internal static (double, double)[] Line(double fromX, double toX, double y, int steps)
        {
            return Enumerable.Range(1, steps - 1).Select(i => (fromX + (toX - fromX) * i / steps, y)).ToArray();
        }

        /// <summary>
        /// A square 0.1 wide and 0.15 high above the centre. A line that starts and ends at the
        /// same spot and passes through these corners encloses it.
        /// </summary>
        internal static readonly (double, double)[] LoopAroundCentre =
            { (0.55, 0.55), (0.55, 0.7), (0.45, 0.7), (0.45, 0.55) };

        [Fact]
        public void NewPositionHasItsSpotsWithThreeLivesInOneRegion()
        {
            Position position = new Position(3);

            Assert.Equal(3, position.GameVertices.Count);
            Assert.All(position.GameVertices, v => Assert.Equal(3, v.Lives));
            // Three spots with three lives each give 3 × 3 = 9.
            Assert.Equal(9, position.GetTotalLivesNumber());
            Assert.Single(position.GetRegions());
            Assert.Equal("0*3", position.GetCanonicPosition().ToString());
            Assert.False(position.IsGameOver());
        }

        [Fact]
        public void LineBetweenTwoSpotsJoinsTheirBoundaries()
        {
            Position position = new Position(2);
            GameVertex a = position.GameVertices.First();
            GameVertex b = position.GameVertices.Last();

            // Twelve steps give eleven points at height 0.5, strictly between the two spots.
            DrawLine(position, a, b, Line(a.Point.X, b.Point.X, 0.5, 12));

            // Each end spends one life and a new spot with one life is appended: 2 + 2 + 1 = 5.
            Assert.Equal(new[] { 2, 2, 1 }, position.GameVertices.Select(v => v.Lives));
            Assert.Equal(5, position.GetTotalLivesNumber());
            // A line between two spots of the same boundary leaves the one region whole.
            Assert.Single(position.GetRegions());
            Assert.Equal("1a1a", position.GetCanonicPosition().ToString());
        }

        [Fact]
        public void LoopSplitsTheRegionAndTheLastMoveEndsTheGame()
        {
            Position position = new Position(1);
            GameVertex spot = position.GameVertices.Single();

            DrawLine(position, spot, spot, LoopAroundCentre);

            Assert.Equal(2, position.GetRegions().Count());
            // The loop spends two of the spot's lives (3 to 1), and the new spot on it has one
            // life.
            Assert.Equal(new[] { 1, 1 }, position.GameVertices.Select(v => v.Lives));
            Assert.Equal("AB|AB", position.GetCanonicPosition().ToString());
            Assert.False(position.IsGameOver());

            GameVertex middle = position.GameVertices.Last();
            // Goes below the loop at y 0.45, left to x 0.35, up to 0.75 and across to the middle
            // spot's x, staying outside the loop.
            DrawLine(position, spot, middle, (0.5, 0.45), (0.35, 0.45), (0.35, 0.75), (middle.Point.X, 0.75));

            Assert.True(position.IsGameOver());
        }

        [Fact]
        public void DrawingIsRefusedWithoutLivesOrWhileAnotherIsOpenAndCancelGivesTheLifeBack()
        {
            Position position = new Position(2);
            GameVertex a = position.GameVertices.First();
            GameVertex b = position.GameVertices.Last();

            position.StartEdgeDrawing(a, Edge.EdgeType.FirstPlayerEdge);
            Assert.Equal(2, a.Lives);
            // A second line cannot be started while one is open.
            Assert.Throws<InvalidOperationException>(() => position.StartEdgeDrawing(b, Edge.EdgeType.SecondPlayerEdge));
            position.CancelEdgeDrawing();
            // Cancelling returns the life spent on starting.
            Assert.Equal(3, a.Lives);
            Assert.Null(position.GetDrawnEdgeSmallEdges());

            // A thin loop to the left of a: out at y 0.45 and back at y 0.55, three points each
            // way. It spends two lives, 3 to 1.
            DrawLine(position, a, a, Line(a.Point.X, a.Point.X - 0.1, 0.45, 4).Concat(Line(a.Point.X - 0.1, a.Point.X, 0.55, 4)).ToArray());
            Assert.Equal(1, a.Lives);
            position.StartEdgeDrawing(a, Edge.EdgeType.SecondPlayerEdge);
            Assert.Throws<InvalidOperationException>(() => position.FinishEdgeDrawing(position.GetPointsRegion(new RelativePoint(0.5, 0.5)), a, true));
            // The failed finish does not return the life taken when this line was started.
            Assert.Equal(0, a.Lives);
            Assert.Throws<InvalidOperationException>(() => position.StartEdgeDrawing(a, Edge.EdgeType.SecondPlayerEdge));
        }

        [Fact]
        public void RedrawKeepsEveryVertexOnTheBoard()
        {
            Position position = new Position(4);
            GameVertex a = position.GameVertices.First();
            // The loop is shifted by (+0.25, -0.1), to x 0.7–0.8 and y 0.45–0.6.
            DrawLine(position, a, a, LoopAroundCentre.Select(p => (p.Item1 + 0.25, p.Item2 - 0.1)).ToArray());

            position.Redraw();

            // After Redraw, each vertex must keep its coordinates within the board's 0 to 1 range.
            Assert.All(position.Vertices, v => Assert.InRange(v.Point.X, 0, 1));
            Assert.All(position.Vertices, v => Assert.InRange(v.Point.Y, 0, 1));
        }

        [Fact]
        public void RedrawnEdgeIsPushedAwayFromTheLineBesideIt()
        {
            Position position = new Position(2);
            GameVertex a = position.GameVertices.First();
            GameVertex b = position.GameVertices.Last();
            // The two parallel lines are 0.03 apart, close enough for the lower one to push the
            // upper one.
            DrawLine(position, a, b, Line(a.Point.X, b.Point.X, 0.5, 12));
            DrawLine(position, a, b, Line(a.Point.X, b.Point.X, 0.53, 12));
            Edge edge = position.Edges.Last();

            // One step with no edge forces: the vertices of the line below push the edge up.
            new PositionRedrawer(position).RedrawEdge(edge, 1, null, new RelativeValue(0.05), new RelativeValue(0));

            // Each inner vertex of the edge must end above 0.53, the height it was drawn at.
            Assert.All(edge.InnerVertices, v => Assert.True(v.Point.Y > 0.53));
        }

        [Fact]
        public void ShapesHoldForReversedEdgesRaysAlongASideAndCornersInAnyOrder()
        {
            Position position = new Position(2);
            Edge.ReversedEdge reversed = new Edge(position.GameVertices.First(),
                new[] { new Vertex(new RelativePoint(0.6, 0.6)), new Vertex(new RelativePoint(0.4, 0.6)) }, position.GameVertices.Last()).Reverse();
            // On a reversed edge, the first and last small edges must agree with the order in
            // which its small edges are enumerated.
            Assert.Equal(reversed.GetFirstSmallEdge(), reversed.GetSmallEdges().First());
            Assert.Equal(reversed.GetLastSmallEdge(), reversed.GetSmallEdges().Last());

            // An L shape: a point level with the step is inside, one beside the step is not.
            Polygon l = new Polygon(new[] { (0, 0), (0.2, 0), (0.2, 0.1), (0.1, 0.1), (0.1, 0.2), (0, 0.2) }
                .Select(p => new Vertex(new RelativePoint(p.Item1, p.Item2))).ToArray());
            // This point is level with the step at y 0.1, the case where a ray runs along a side.
            Assert.True(l.ContainsPoint(new RelativePoint(0.05, 0.1)));
            // This point lies in the corner cut out of the square.
            Assert.False(l.ContainsPoint(new RelativePoint(0.15, 0.15)));

            // The corners are given largest first, and the rectangle still contains the centre.
            Assert.True(new Rectangle(new RelativePoint(1, 1), new RelativePoint(0, 0)).ContainsPoint(new RelativePoint(0.5, 0.5)));
        }

        [Fact]
        public void CanonicalTextWithLongLetterNamesReadsBackTheSame()
        {
            foreach (string line in new[] { "m(20)m(20)", "n(30)n(30)" })
            {
                // Each string is parsed and printed back, and must come out unchanged.
                Assert.Equal(line, GameModel.Canonic.Vertex.CreatePosition(line).ToString());
            }
        }

        [Fact]
        public void SolverAnswersWhenCutShortOrNotAllowedToSearch()
        {
            // Two tasks stopped by their 20 ms while they are still searching.
            var parallel = new SolverConfiguration(2, null, null, false, null, TimeSpan.FromMilliseconds(20), false);
            // Even when cut short, the solver must return at least one move.
            Assert.NotEmpty(new NimberSolver(parallel).GetBestChildren(new Position(6).GetCanonicPosition(), CancellationToken.None).Item1);

            // With no depth, the move that leaves the opponent no move still scores highest.
            var noDepth = new SolverConfiguration(1, null, null, true, 0, null, false);
            var (moves, _) = new NimberSolver(noDepth).GetBestChildren(GameModel.Canonic.Vertex.CreatePosition("2AB|AB"), CancellationToken.None);
            // Compares the best score with the score of the move whose child has no children of
            // its own.
            Assert.Equal(moves.Max(m => m.Value), moves.Single(m => m.ChosenChild.ComputeChildren().Count == 0).Value);
        }

        [Theory]
        [InlineData(2, BestMove.Outcome.Loss)]
        [InlineData(3, BestMove.Outcome.Win)]
        public void SolverFindsWhoWins(int spots, BestMove.Outcome outcome)
        {
            NimberSolver solver = new NimberSolver(SolverConfiguration.InsaneOpponentConfiguration);

            // The outcome is judged for the starting position with the given number of spots.
            var (moves, result) = solver.GetBestChildren(new Position(spots).GetCanonicPosition(), CancellationToken.None);

            Assert.Equal(outcome, result);
            Assert.NotEmpty(moves);
        }

        [Fact]
        public void TrainedDatabaseIsStoredAndLoadedBack()
        {
            // Removes any file left at this relative path, so training does not depend on an
            // earlier run.
            File.Delete(@"data\training.conf");
            NimberDatabase database = new NimberDatabase();
            new NimberDatabase.DatabaseTraining().Train(new Position(2).GetCanonicPosition(),
                new NimberSolver(SolverConfiguration.DefaultConfiguration, database), true);
            string file = Path.GetTempFileName();

            database.Store(file);
            NimberDatabase loaded = NimberDatabase.Load(file);

            // Training must have added entries, and the loaded copy must hold the same number.
            Assert.True(database.Size > 1);
            Assert.Equal(database.Size, loaded.Size);
            File.Delete(file);
        }
    }
}
