using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GameModel;
using GameModel.Drawing;

namespace UserInterface
{
    /// <summary>
    /// Runs a game, or the drawing of a custom map, on a canvas. The mouse draws the human's lines
    /// through EdgeDrawer, the computer's lines come from its solver, and Redraw lays the position
    /// out anew; the computer's lines and Redraw are animated.
    /// </summary>
    public class LocalGameController
    {
        /// <summary>
        /// By move order: First is the player who moved first.
        /// </summary>
        public enum WinningPlayer { First, Second }

        private const int animationFramesNumber = 30;
        private static readonly TimeSpan animationFrameTime = TimeSpan.FromMilliseconds(16);

        private readonly Canvas canvas;
        private readonly Action<WinningPlayer> finalizer;
        private readonly Action<bool, int> turnChangedListener;
        private readonly CanvasDrawer drawer;
        private readonly EdgeDrawer edgeDrawer = new EdgeDrawer(null);

        private Position position;
        /// <summary>
        /// Null in a game between two people and in map drawing.
        /// </summary>
        private NimberSolver computer;
        private bool computerStarts;
        private bool firstPlayerTurn;
        private bool gameRunning;
        private bool mapDrawing;
        private bool animationInProgress;

        public LocalGameController(MainWindow mainWindow, Canvas canvas, Action<WinningPlayer> finalizer,
                                   Action<bool, int> turnChangedListener)
        {
            this.canvas = canvas;
            this.finalizer = finalizer;
            this.turnChangedListener = turnChangedListener;
            drawer = new CanvasDrawer(canvas, MainWindow.DefaultVerticesPalette, MainWindow.DefaultEdgesPalette,
                                      Canvas_MouseButton, Canvas_MouseMove);
            canvas.SizeChanged += (sender, e) => drawer.Update();
        }

        /// <summary>
        /// For map drawing, which has no turns and no end.
        /// </summary>
        public LocalGameController(MainWindow mainWindow, Canvas canvas) : this(mainWindow, canvas, null, null)
        {
        }

        public void StartPvPGame(Position position, EdgesPalette edgesPalette)
        {
            StartGame(position, edgesPalette, null, false);
        }

        public void StartPvCGame(Position position, NimberSolver solver, bool computerStarts, EdgesPalette edgesPalette)
        {
            StartGame(position, edgesPalette, solver, computerStarts);
        }

        /// <summary>
        /// The lines are universal and go into the given position itself.
        /// </summary>
        public void StartMapDrawing(Position position)
        {
            ChangePosition(position, MainWindow.DefaultEdgesPalette);
            computer = null;
            mapDrawing = true;
            gameRunning = true;
        }

        public bool AnyAnimationInProgress()
        {
            return animationInProgress;
        }

        /// <summary>
        /// The player on turn loses. Ignored while the computer moves or Redraw runs.
        /// </summary>
        public void GiveUpButton_Click()
        {
            if (!gameRunning || animationInProgress)
                return;

            GameOver(firstPlayerTurn ? WinningPlayer.Second : WinningPlayer.First);
        }

        /// <summary>
        /// The position is redrawn at once, then every vertex glides from where it was to where it
        /// is now. As the redrawing adds and removes inner vertices, each vertex of a line starts
        /// from the point at the same share of that line's old course.
        /// </summary>
        public async void RedrawButton_Click()
        {
            if (!gameRunning || animationInProgress)
                return;

            animationInProgress = true;
            List<List<RelativePoint>> oldLines = position.Edges.Select(edge => edge.Select(v => v.Point).ToList()).ToList();

            position.Redraw();

            var moves = new List<(Vertex vertex, RelativePoint from, RelativePoint to)>();
            int edgeIndex = 0;
            foreach (Edge edge in position.Edges)
            {
                List<Vertex> line = edge.ToList();
                List<RelativePoint> oldLine = oldLines[edgeIndex++];
                for (int i = 0; i < line.Count; i++)
                {
                    double share = line.Count == 1 ? 0 : (double)i / (line.Count - 1);
                    moves.Add((line[i], GetPointAtShare(oldLine, share), line[i].Point));
                }
            }

            await Animate(progress =>
            {
                foreach (var (vertex, from, to) in moves)
                    vertex.Point = new RelativePoint(from.X + (to.X - from.X) * progress, from.Y + (to.Y - from.Y) * progress);
            });

            animationInProgress = false;
        }

        private static RelativePoint GetPointAtShare(List<RelativePoint> line, double share)
        {
            double index = share * (line.Count - 1);
            int previous = (int)index;
            if (previous == line.Count - 1)
                return line[previous];

            double rest = index - previous;
            return new RelativePoint(line[previous].X + (line[previous + 1].X - line[previous].X) * rest,
                                     line[previous].Y + (line[previous + 1].Y - line[previous].Y) * rest);
        }

        private void StartGame(Position position, EdgesPalette edgesPalette, NimberSolver computer, bool computerStarts)
        {
            ChangePosition(position, edgesPalette);
            this.computer = computer;
            this.computerStarts = computerStarts;
            mapDrawing = false;
            gameRunning = true;
            firstPlayerTurn = true;

            turnChangedListener(firstPlayerTurn, position.GetTotalLivesNumber());
            if (ComputerOnTurn())
                ComputerMove();
        }

        private void ChangePosition(Position position, EdgesPalette edgesPalette)
        {
            this.position = position;
            edgeDrawer.ChangePosition(position);
            drawer.EdgesPalette = edgesPalette;
            drawer.ChangePosition(position);
            drawer.Update();
        }

        private bool ComputerOnTurn()
        {
            return computer != null && firstPlayerTurn == computerStarts;
        }

        private Edge.EdgeType GetMoverEdgeType()
        {
            if (mapDrawing)
                return Edge.EdgeType.Universal;

            return firstPlayerTurn ? Edge.EdgeType.FirstPlayerEdge : Edge.EdgeType.SecondPlayerEdge;
        }

        private bool HumanCanDraw()
        {
            return gameRunning && !animationInProgress && !ComputerOnTurn();
        }

        private bool LineIsDrawn()
        {
            return position.GetDrawnEdgeSmallEdges() != null;
        }

        private RelativePoint GetPointerPoint(MouseEventArgs e)
        {
            return e.GetPosition(canvas).RelativePoint(canvas.ActualWidth, canvas.ActualHeight);
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!HumanCanDraw())
                return;

            RelativePoint point = GetPointerPoint(e);
            bool changed = position.UpdateFocusedVertices(point);
            if (LineIsDrawn())
            {
                edgeDrawer.MoveTo(point);
                changed = true;
            }

            if (changed)
                drawer.Update();
        }

        /// <summary>
        /// A press on a spot starts a line and a release on a spot finishes it. A line that cannot
        /// be finished there is cancelled, which gives its starting spot the life back.
        /// </summary>
        private void Canvas_MouseButton(object sender, MouseButtonEventArgs e)
        {
            if (!HumanCanDraw())
                return;

            RelativePoint point = GetPointerPoint(e);
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                if (!LineIsDrawn())
                    edgeDrawer.StartDrawing(point, GetMoverEdgeType());
            }
            else if (LineIsDrawn())
            {
                if (edgeDrawer.FinishDrawing(point, true) == null)
                    edgeDrawer.CancelDrawing();
                else
                    MoveFinished();
            }

            drawer.Update();
        }

        /// <summary>
        /// The solver and MoveDrawer run off the UI thread; the line found is then drawn little by
        /// little as the position's drawn line before the position takes it.
        /// </summary>
        private async void ComputerMove()
        {
            animationInProgress = true;
            Position movedPosition = position;
            NimberSolver solver = computer;

            Edge edge = await Task.Run(() =>
            {
                var (bestMoves, _) = solver.GetBestChildren(movedPosition.GetCanonicPosition(), CancellationToken.None);
                var (_, move) = bestMoves.ChooseMove();
                return new MoveDrawer(movedPosition).DrawMove(move).Item1;
            });
            edge.Type = GetMoverEdgeType();

            movedPosition.StartEdgeDrawing(edge.StartingVertex, edge.Type);
            int shownVertices = 0;
            await Animate(progress =>
            {
                for (; shownVertices < progress * edge.InnerVertices.Count; shownVertices++)
                    movedPosition.AddVertexToDrawnEdge(edge.InnerVertices[shownVertices]);
            });
            movedPosition.CancelEdgeDrawing();

            movedPosition.AddDrawingEdge(edge, true);
            animationInProgress = false;
            MoveFinished();
        }

        /// <summary>
        /// Calls showFrame with the progress from above 0 up to 1, redrawing the canvas after each
        /// frame.
        /// </summary>
        private Task Animate(Action<double> showFrame)
        {
            var completion = new TaskCompletionSource();
            var timer = new DispatcherTimer { Interval = animationFrameTime };
            int frame = 0;

            timer.Tick += (sender, e) =>
            {
                frame++;
                showFrame((double)frame / animationFramesNumber);
                drawer.Update();

                if (frame == animationFramesNumber)
                {
                    timer.Stop();
                    completion.SetResult();
                }
            };
            timer.Start();

            return completion.Task;
        }

        /// <summary>
        /// The mover of the last line wins when no spot has a life left; otherwise the turn passes.
        /// </summary>
        private void MoveFinished()
        {
            drawer.Update();
            if (mapDrawing)
                return;

            if (position.IsGameOver())
            {
                GameOver(firstPlayerTurn ? WinningPlayer.First : WinningPlayer.Second);
                return;
            }

            firstPlayerTurn = !firstPlayerTurn;
            turnChangedListener(firstPlayerTurn, position.GetTotalLivesNumber());
            if (ComputerOnTurn())
                ComputerMove();
        }

        private void GameOver(WinningPlayer winningPlayer)
        {
            gameRunning = false;
            position.CancelVerticesFocus();
            drawer.Update();
            finalizer(winningPlayer);
        }
    }
}
