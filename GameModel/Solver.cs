/*
 * Finds, for a game position, the moves that leave the opponent in a losing position, and
 * otherwise ranks moves that do not lose at once. GetBestChildren calls GetLosingChildren, or its
 * parallel form, which judges each child as a couple of that child and nimber 0 through
 * GetCoupleOutcome. That method splits a couple's position into independent parts and gets each
 * part's nimber from GetPositionNimber, which itself calls GetCoupleOutcome again. It then expands
 * the last part recursively through ExpandChildren. Database caches the nimbers found and is
 * shared by every search. In parallel mode, OpenedCouples makes a task that meets a couple already
 * being expanded return Awaited, and that work is retried after the couple is released.
 */
using GameModel.Canonic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GameModel
{
    /// <summary>
    /// Outcomes are seen from the player to move: a Loss couple means every move from it leads to a
    /// Win couple for the opponent.
    /// </summary>
    public class NimberSolver
    {
        public SolverConfiguration Config { get; }
        public NimberDatabase Database { get; }

        /// <summary>
        /// Null unless the configuration enables parallelism, so every openedCouples?. call does
        /// nothing in sequential mode.
        /// </summary>
        private OpenedCouples? openedCouples { get; }


        /// <summary>
        /// Shared by all instances; the comparer holds no state.
        /// </summary>
        private static PositionsPrioritiesComparer PrioritiesComparer { get; } = new PositionsPrioritiesComparer();

        /// <summary>
        /// Orders positions so that cheaper ones come first: fewer lives, then more lands, then
        /// fewer estimated children, then ordinal ToString as a final tie-break, which keeps the
        /// order deterministic.
        /// </summary>
        private class PositionsPrioritiesComparer : IComparer<Position>
        {
            public int Compare(Position x, Position y)
            {
                // Ascending by lives, so a position with 3 lives sorts before one with 5.
                int xLives = x.GetLives();
                int yLives = y.GetLives();
                if (xLives != yLives)
                    return xLives - yLives;

                // The operands are swapped here, so a position with more lands sorts first.
                int xLandsCount = x.Lands.Count;
                int yLandsCount = y.Lands.Count;
                if (xLandsCount != yLandsCount)
                    return yLandsCount - xLandsCount;

                // Compared explicitly rather than subtracted, because the difference of two ulongs
                // cannot be returned as an int.
                ulong xNumber = x.EstimateChildrenNumber();
                ulong yNumber = y.EstimateChildrenNumber();
                if (xNumber < yNumber)
                    return -1;
                if (xNumber > yNumber)
                    return 1;

                // Only reached when lives, land count and estimate all tie, so equal results mean
                // equal string forms.
                return string.CompareOrdinal(x.ToString(), y.ToString());
            }
        }

        public NimberSolver(SolverConfiguration config)
        {
            Database = new NimberDatabase();
            // Each solver gets its own registry, so parallel searches on different solvers do not
            // share opened couples.
            openedCouples = config.UseParallelism() ? new OpenedCouples() : null;
            Config = config;
        }

        public NimberSolver(SolverConfiguration config, NimberDatabase database)
        {
            Database = database;
            openedCouples = config.UseParallelism() ? new OpenedCouples() : null;
            Config = config;
        }

        /// <summary>
        /// Filters GetRandomChild by the concrete type of the child's move.
        /// </summary>
        public enum MoveType
        {
            SingleBoundary,
            DoubleBoundary,
            Any
        }

        /// <summary>
        /// Picks a child uniformly at random among those whose move matches type. It returns (null,
        /// null) when the position has no children or none match, and otherwise returns the child
        /// as the position together with its move.
        /// </summary>
        public (Position? position, Move? move) GetRandomChild(Position position, MoveType type)
        {
            List<PositionChild> possibleChildren = new List<PositionChild>();
            List<PositionChild> children = position.ComputeChildren(false, true, true);

            if (children.Count == 0)
            {
                return (null, null);
            }

            foreach (PositionChild child in children)
            {
                Move move = child.CorrespondingMove;

                // Any accepts every child; the other two values accept only their matching Move
                // subclass.
                if (type == MoveType.Any ||
                    (type == MoveType.SingleBoundary && move is SingleBoundaryMove) ||
                    (type == MoveType.DoubleBoundary && move is DoubleBoundaryMove))
                {
                    possibleChildren.Add(child);
                }
            }

            if (possibleChildren.Count == 0)
            {
                return (null, null);
            }

            // A new Random is created on each call.
            Random random = new Random();
            PositionChild randomChild = possibleChildren[random.Next(0, possibleChildren.Count)];

            return (randomChild, randomChild.CorrespondingMove);
        }

        /// <summary>
        /// Returns Win with the losing children when at least one move leaves the opponent lost.
        /// Otherwise it returns Loss with a ranked or unranked list of fallback moves. An expired
        /// timeout or a cancelled token ends the search early and yields whatever partial result
        /// was reached.
        /// </summary>
        public (List<BestMove>, BestMove.Outcome) GetBestChildren(Position position, CancellationToken cancellationToken)
        {
            // Both sources are null when no maximal time is set; using on a null value is allowed
            // and disposes nothing, and the caller's token is then used unchanged.
            using var timeoutCancellationTokenSource = Config.MaximalComputationTime is not null ? new CancellationTokenSource(Config.MaximalComputationTime.Value) : null;
            using var linkedCancellationTokenSource = timeoutCancellationTokenSource is not null ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCancellationTokenSource.Token) : null;
            if (linkedCancellationTokenSource is not null)
            {
                cancellationToken = linkedCancellationTokenSource.Token;
            }

            List<PositionChild> children;
            // Both paths return children in comparer order, up to MaximumLosingChildrenNumber.
            if (Config.UseParallelism())
            {
                children = GetLosingChildrenAsParallel(position, cancellationToken, false);
            }
            else
            {
                children = GetLosingChildren(position, cancellationToken, false);
            }

            // A losing child means the mover wins by playing that move.
            if (children.Count != 0)
            {
                return (children.ToBestMoves(), BestMove.Outcome.Win);
            }

            // Reached after a timeout as well. The token is then already cancelled, so
            // GetLosingChildren inside GetPositionFailChance stops before its first child and
            // returns an empty list, which gives every child a chance of 1.
            List<BestMove> moves;
            if (Config.FindBestWinningChildren)
            {
                moves = GetBestWinningChildren(position, cancellationToken);
            }
            else
            {
                moves = GetRandomChildren(position);
            }

            return (moves, BestMove.Outcome.Loss);
        }

        /// <summary>
        /// Returns children whose couple with nimber 0 is a Loss. An Unknown outcome at the depth
        /// limit counts as not losing. Cancellation is swallowed, so the list found so far is
        /// returned.
        /// </summary>
        private List<PositionChild> GetLosingChildren(Position position, CancellationToken cancellationToken, bool findAllLosingChildren)
        {
            List<PositionChild> children = position.ComputeChildren(false, true, true);
            // A depth of 0 leaves no room to evaluate children, so no losing child can be
            // reported.
            if (children.Count == 0 || Config.MaximalDepth == 0)
            {
                return new List<PositionChild>();
            }

            children.Sort(PrioritiesComparer);
            List<PositionChild> losingChildren = new List<PositionChild>();

            try
            {
                foreach (PositionChild child in children)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Nimber 0 makes the couple stand for the child position alone.
                    Couple childCouple = new Couple(child, 0);

                    // One depth level is spent on the child itself.
                    if (GetCoupleOutcome(childCouple, Config.MaximalDepth - 1, cancellationToken).outcome == Couple.Outcome.Loss)
                    {
                        losingChildren.Add(child);
                        if (!findAllLosingChildren)
                        {
                            // Unless all are requested, the search stops once the configured count
                            // is reached; a count below 1 never matches, so the whole list is
                            // scanned.
                            if (losingChildren.Count == Config.MaximumLosingChildrenNumber)
                            {
                                return losingChildren;
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {

            }
            return losingChildren;
        }

        /// <summary>
        /// Same contract as GetLosingChildren, but children are evaluated by concurrent tasks
        /// sharing openedCouples. A task that returns Awaited has its child queued again together
        /// with the OpenedCouple it must wait for.
        /// </summary>
        private List<PositionChild> GetLosingChildrenAsParallel(Position position, CancellationToken cancellationToken, bool findAllLosingChildren)
        {
            // Clears the state left by the previous search, including the released flag, before
            // any task of this search starts.
            openedCouples?.Reset();

            List<PositionChild> children = position.ComputeChildren(false, true, true);
            if (children.Count == 0 || Config.MaximalDepth == 0)
            {
                return new List<PositionChild>();
            }

            List<PositionChild> losingChildren = new List<PositionChild>();
            children.Sort(PrioritiesComparer);
            // Each entry holds a child and, once it has been awaited, the OpenedCouple its next
            // task must wait on first.
            var queue = new Queue<(PositionChild, OpenedCouple?)>();
            foreach (var child in children)
            {
                queue.Enqueue((child, null));
            }
            // The linked source lets the finally block cancel the workers without cancelling the
            // caller's token.
            var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // Each task slot keeps its child so a finished result can be matched back to it.
            var tasks = new List<(Task<(Couple.Outcome outcome, OpenedCouple? waitingFor)> task, PositionChild child)>();

            try
            {
                int i = 0;
                while (i < Math.Min(Config.TasksNumber, queue.Count))
                {
                    var childToCompute = queue.Dequeue().Item1;
                    var token = cancellationTokenSource.Token;
                    tasks.Add((Task.Run(() => GetCoupleOutcome(new Couple(childToCompute, 0), Config.MaximalDepth - 1, token)), childToCompute));
                    i++;
                }

                var counter = 0;
                // counter counts children with a final outcome; awaited children are queued again
                // and are not counted.
                while (counter != children.Count)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // WaitAny returns the index of a finished task in the same order as the tasks
                    // list.
                    int doneIndex = Task.WaitAny(tasks.Select(x => x.task).ToArray());
                    // GetResult throws a task's cancellation as it is, for the catch below.
                    var result = tasks[doneIndex].task.GetAwaiter().GetResult();
                    Couple.Outcome childOutcome = result.outcome;
                    OpenedCouple? waitingFor = result.waitingFor;
                    // An awaited result carries Outcome.Awaited, never Loss, so it adds no losing
                    // child.
                    if (waitingFor is not null)
                    {
                        queue.Enqueue((tasks[doneIndex].child, waitingFor));
                    }
                    else ++counter;

                    if (childOutcome == Couple.Outcome.Loss)
                    {
                        losingChildren.Add(tasks[doneIndex].child);
                        if (!findAllLosingChildren && losingChildren.Count == Config.MaximumLosingChildrenNumber)
                        {
                            break;
                        }
                    }

                    // The finished slot is reused for queued work; an awaited child first blocks
                    // on its OpenedCouple inside the task, off the coordinating thread.
                    if (queue.Count != 0)
                    {
                        var work = queue.Dequeue();
                        var token = cancellationTokenSource.Token;
                        tasks[doneIndex] = (Task.Run((() =>
                        {
                            if (work.Item2 is not null)
                            {
                                work.Item2.Wait();
                            }
                            return GetCoupleOutcome(new Couple(work.Item1, 0), Config.MaximalDepth - 1, token);
                        })), work.Item1);
                    }
                    else
                    {
                        // With nothing queued the slot is dropped, so WaitAny only sees tasks
                        // still running.
                        tasks.RemoveAt(doneIndex);
                    }
                }
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                // Stops running tasks after an early break or cancellation.
                cancellationTokenSource.Cancel();
                // Wakes every task blocked in OpenedCouple.Wait and makes later TryOpenCouple
                // calls return null, so no task can block forever.
                openedCouples?.ReleaseAll();
                var undoneTasks = tasks.Select(x => x.task).ToArray();

                if (undoneTasks.Length > 0)
                {
                    // Blocks until every remaining task ends, whether it faulted or was cancelled,
                    // and only then disposes the source whose token those tasks hold.
                    Task.Factory.ContinueWhenAll(undoneTasks, _ =>
                    {
                        cancellationTokenSource.Dispose();
                    }).Wait();
                }
                else
                {
                    cancellationTokenSource.Dispose();
                }
            }
            return losingChildren;
        }

        /// <summary>
        /// Takes the first MaximumWinningChildrenNumber children in comparer order, not randomly,
        /// and gives each the same score of 1.
        /// </summary>
        private List<BestMove> GetRandomChildren(Position position)
        {
            List<PositionChild> children = position.ComputeChildren(false, true, true);
            if (children.Count == 0)
            {
                return new List<BestMove>();
            }

            children.Sort(PrioritiesComparer);

            List<BestMove> bestMoves = new List<BestMove>();
            for (int i = 0; i < children.Count && i < Config.MaximumWinningChildrenNumber; ++i)
            {
                bestMoves.Add(new BestMove(children[i], 1));
            }

            return bestMoves;
        }

        /// <summary>
        /// Scores up to MaximumBestWinningChildrenChoiceSize of the cheapest children by
        /// GetPositionFailChance and returns the best MaximumWinningChildrenNumber of them, highest
        /// chance first.
        /// </summary>
        private List<BestMove> GetBestWinningChildren(Position position, CancellationToken cancellationToken)
        {
            List<PositionChild> children = position.ComputeChildren(false, true, true);
            if (children.Count == 0)
            {
                return new List<BestMove>();
            }

            children.Sort(PrioritiesComparer);
            // A static limit on how many children are searched, since each one needs a full
            // losing-children scan.
            int computationNumber = SolverConfiguration.MaximumBestWinningChildrenChoiceSize;
            List<(PositionChild position, double winChance)> childrenWinChance = new List<(PositionChild, double)>(computationNumber);

            for (int i = 0; i < children.Count && i < computationNumber; i++)
            {
                PositionChild child = children[i];
                childrenWinChance.Add((child, GetPositionFailChance(child, cancellationToken)));
            }

            // Sorts descending, so a chance of 1 comes before 0.75.
            childrenWinChance.Sort((x, y) => y.winChance.CompareTo(x.winChance));
            List<BestMove> bestMoves = new List<BestMove>();
            for (int i = 0; i < childrenWinChance.Count && i < Config.MaximumWinningChildrenNumber; i++)
            {
                var (child, winChance) = childrenWinChance[i];
                // Scales to an integer score; 0.75 becomes 750, and the fraction is truncated.
                bestMoves.Add(new BestMove(child, (int) (winChance * 1000)));
            }

            return bestMoves;
        }

        /// <summary>
        /// Gives the fraction of this child's own moves that are not losing for the mover. For
        /// example, 8 moves with 2 losing give 6/8 = 0.75, which is high when the opponent has few
        /// winning replies. It is 1 when there are no moves, since the opponent to move has already
        /// lost.
        /// </summary>
        private double GetPositionFailChance(PositionChild position, CancellationToken cancellationToken)
        {
            // A count of 0 returns 1 before any division, so the division below never divides by
            // zero.
            int childrenNumber = position.ComputeChildren(false, true, true).Count;
            if (childrenNumber == 0)
            {
                return 1;
            }

            int losingChildrenNumber = GetLosingChildren(position, cancellationToken, findAllLosingChildren: true).Count;

            return (double)(childrenNumber - losingChildrenNumber) / childrenNumber;
        }

        /// <summary>
        /// Finds the smallest n for which the couple (position, n) is a Loss. That n is the
        /// position's nimber: if n = 0 and n = 1 give Win and n = 2 gives Loss, it returns 2. A
        /// cached nimber skips the search.
        /// </summary>
        private (int nimber, OpenedCouple? waitingFor) GetPositionNimber(Position position, int? remainingDepth, CancellationToken cancellationToken)
        {
            if (Database.TryGetPositionNimber(position, out int nimber))
            {
                return (nimber, null);
            }

            int currentNimber = 0;
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var couple = new Couple(position, currentNimber);

                // Each step searches with the same remainingDepth.
                var (outcome, waitingFor) = GetCoupleOutcome(couple, remainingDepth, cancellationToken);
                if (waitingFor is not null)
                {
                    // -1 is used to signalize waitingFor reason
                    return (-1, waitingFor);
                }

                if (outcome == Couple.Outcome.Loss)
                {
                    return (currentNimber, null);
                }

                currentNimber++;
            }
        }

        /// <summary>
        /// Resolves a couple in stages, each returning as soon as it settles the outcome: database
        /// reduction, folding all independent parts but one into the nimber, a cached nimber for
        /// the remaining part, the parallel registry, and finally expanding the children.
        /// </summary>
        private (Couple.Outcome outcome, OpenedCouple? waitingFor) GetCoupleOutcome(Couple couple, int? remainingDepth, CancellationToken cancellationToken)
        {
            // Reduce may also rewrite the couple in place, since the later stages read it.
            Couple.Outcome outcome = couple.Reduce(Database);
            if (outcome != Couple.Outcome.Unknown)
            {
                return (outcome, null);
            }

            (couple, OpenedCouple? waitingFor) = ComputeLandsNimberExceptOne(couple, remainingDepth, cancellationToken);
            if (waitingFor is not null)
            {
                return (Couple.Outcome.Awaited, waitingFor);
            }

            // Only the remaining part is left after folding, so a cached nimber for it decides the
            // couple directly.
            outcome = TryImmediateResult(couple);
            if (outcome != Couple.Outcome.Unknown)
            {
                return (outcome, null);
            }

            // A non-null result means another task already opened this couple; this call returns
            // Awaited instead of expanding it twice.
            if (openedCouples is not null)
            {
                waitingFor = openedCouples.TryOpenCouple(couple);
                if (waitingFor is not null)
                {
                    return (Couple.Outcome.Awaited, waitingFor);
                }
            }

            // Any Unknown from depth exhaustion also ends up here.
            outcome = ExpandChildren(couple, remainingDepth, cancellationToken);
            // Closing releases every task waiting on this couple. An exception thrown by
            // ExpandChildren skips this line, and such waiters are then woken by ReleaseAll in the
            // parallel search's finally block.
            openedCouples?.CloseCouple(couple);

            return (outcome, null);
        }

        /// <summary>
        /// A couple is a Win if any child is a Loss, a Loss if all children are Wins, and Unknown
        /// otherwise. A null remainingDepth never equals 0 and stays null when decremented, so it
        /// sets no limit.
        /// </summary>
        private Couple.Outcome ExpandChildren(Couple couple, int? remainingDepth, CancellationToken cancellationToken)
        {
            Couple.Outcome outcome = couple.GetChildren(Database, out var children);
            if (outcome != Couple.Outcome.Unknown)
            {
                return outcome;
            }

            // Children were already listed, but at depth 0 none is searched.
            if (remainingDepth == 0)
            {
                return Couple.Outcome.Unknown;
            }

            // Awaited children are set aside while the others are tried, so a cheap Loss can end
            // the search before any waiting.
            var waitingChildren = new Queue<(Couple, OpenedCouple)>();
            var atLeastOneUnknown = false;
            foreach (var child in children)
            {
                cancellationToken.ThrowIfCancellationRequested();
                outcome = ExpandChild(child, remainingDepth, waitingChildren, cancellationToken);
                // One losing reply is enough to win, so the remaining children are skipped.
                if (outcome == Couple.Outcome.Loss)
                {
                    return Couple.Outcome.Win;
                }

                if (outcome == Couple.Outcome.Unknown)
                {
                    atLeastOneUnknown = true;
                }
            }

            // Re-expanding an awaited child can enqueue it again, so the loop runs until nothing
            // is awaited.
            while (waitingChildren.Count != 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var (child, waitingFor) = waitingChildren.Dequeue();
                waitingFor.Wait();
                var childOutcome = ExpandChild(child, remainingDepth, waitingChildren, cancellationToken);
                if (childOutcome == Couple.Outcome.Loss)
                {
                    return Couple.Outcome.Win;
                }

                if (childOutcome == Couple.Outcome.Unknown)
                {
                    atLeastOneUnknown = true;
                }
            }

            // One unresolved child prevents concluding Loss, even when every other child is a Win.
            if (atLeastOneUnknown)
            {
                return Couple.Outcome.Unknown;
            }

            // A Loss for (position, n) means the position's nimber is n, so it is cached under the
            // position.
            if (Config.StoreNimbers)
            {
                Database.StorePositionNimber(couple.Position, couple.Nimber);
            }

            return Couple.Outcome.Loss;
        }

        /// <summary>
        /// Spends one depth level on the child and records it for a later retry when it is awaited.
        /// </summary>
        private Couple.Outcome ExpandChild(Couple child, int? remainingDepth, Queue<(Couple, OpenedCouple)> waitingChildren, CancellationToken cancellationToken)
        {
            var (childOutcome, waitingFor) = GetCoupleOutcome(child, remainingDepth - 1, cancellationToken);
            if (waitingFor is not null)
            {
                waitingChildren.Enqueue((child, waitingFor));
            }

            return childOutcome;
        }

        /// <summary>
        /// A cached nimber equal to the couple's nimber, so that their NimberXOR is 0, makes the
        /// couple a Loss; any other cached value makes it a Win.
        /// </summary>
        private Couple.Outcome TryImmediateResult(Couple couple)
        {
            if (Database.TryGetPositionNimber(couple.Position, out int positionNimber))
            {
                if (Couple.NimberXOR(couple.Nimber, positionNimber) == 0)
                {
                    return Couple.Outcome.Loss;
                }

                return Couple.Outcome.Win;
            }

            return Couple.Outcome.Unknown;
        }

        /// <summary>
        /// Computes the nimbers of all independent parts except the last in comparer order and
        /// folds them into the couple's nimber with NimberXOR. Only the costliest part is left to
        /// expand. A single-part position passes through unchanged.
        /// </summary>
        private (Couple resultCouple, OpenedCouple? waitingFor) ComputeLandsNimberExceptOne(Couple couple, int? remainingDepth, CancellationToken cancellationToken)
        {
            int nimberXor = couple.Nimber;
            List<Position> positions = couple.Position.ToIndependentPositions();

            positions.Sort(PrioritiesComparer);

            OpenedCouple? waitingFor = null;
            for (int i = 0; i < positions.Count - 1; ++i)
            {
                cancellationToken.ThrowIfCancellationRequested();
                (int nimber, OpenedCouple? wait) = GetPositionNimber(positions[i], remainingDepth, cancellationToken);
                if (wait is not null)
                {
                    // To escape Couple construction with -1 nimber, which can lead to a misleading hash
                    waitingFor ??= wait;
                    continue;
                }

                nimberXor = Couple.NimberXOR(nimberXor, nimber);
            }

            // The default Couple is never inspected, because the caller returns Awaited first.
            if (waitingFor is not null)
            {
                return (new Couple(), waitingFor);
            }

            return (new Couple(positions[^1], nimberXor), null);
        }
    }

    /// <summary>
    /// Registry of couples currently being expanded by some task, guarded by _lock. An entry stays
    /// until CloseCouple or ReleaseAll removes it and releases its waiters.
    /// </summary>
    internal class OpenedCouples
    {
        public OpenedCouple? TryOpenCouple(Couple couple)
        {
            // After ReleaseAll nothing is registered, so every caller expands on its own and never
            // waits.
            if (released)
            {
                return null;
            }

            OpenedCouple tryCreate = new OpenedCouple(couple);
            lock (_lock)
            {
                // TryGetValue returns the stored instance, whose monitor the owning task will
                // pulse on release.
                if (openedCouples.TryGetValue(tryCreate, out OpenedCouple? value))
                {
                    return value;
                }

                openedCouples.Add(tryCreate);

                return null;
            }
        }

        /// <summary>
        /// Only an entry that is still present is released; after ReleaseAll the call does nothing.
        /// </summary>
        public void CloseCouple(Couple couple)
        {
            if (released)
            {
                return;
            }

            OpenedCouple tryCreate = new OpenedCouple(couple);
            lock (_lock)
            {
                if (openedCouples.TryGetValue(tryCreate, out OpenedCouple? correspondingCouple))
                {
                    openedCouples.Remove(correspondingCouple);
                    correspondingCouple.Release();
                }
            }
        }

        public void ReleaseAll()
        {
            lock (_lock)
            {
                foreach (var couple in openedCouples)
                {
                    couple.Release();
                }

                // Set under the lock together with clearing, so no entry added after the release
                // waits unreleased.
                released = true;
                openedCouples.Clear();
            }
        }

        /// <summary>
        /// Runs without the lock, which the parallel search allows because it calls Reset before
        /// starting any task.
        /// </summary>
        public void Reset()
        {
            released = false;
            openedCouples.Clear();
        }

        private HashSet<OpenedCouple> openedCouples = new HashSet<OpenedCouple>();
        private bool released = false;
        private object _lock = new object();
    }

    /// <summary>
    /// Identity of a couple being expanded, plus a one-shot gate that other tasks wait on until it
    /// is released.
    /// </summary>
    internal class OpenedCouple
    {
        /// <summary>
        /// Doubles as the monitor object. Waiters and the releaser use the same stored instance, so
        /// they share this exact string.
        /// </summary>
        private readonly string coupleString;

        public OpenedCouple(Couple couple)
        {
            coupleString = couple.Position.ToString() + ";" + couple.Nimber.ToString();
            wasReleased = false;
        }
        public void Wait()
        {
            lock (coupleString)
            {
                // Looping on the flag covers a Release that happened before Wait, as well as
                // wake-ups without a pulse.
                while (!wasReleased)
                {
                    Monitor.Wait(coupleString);
                }
            }
        }

        /// <summary>
        /// Once set, the flag never resets, so every later Wait returns immediately.
        /// </summary>
        public void Release()
        {
            lock (coupleString)
            {
                wasReleased = true;
                Monitor.PulseAll(coupleString);
            }
        }

        bool wasReleased;

        /// <summary>
        /// Equality by string lets a freshly built OpenedCouple find the stored one in the HashSet.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return ReferenceEquals(this, obj) || obj is OpenedCouple couple && coupleString.Equals(couple.coupleString);
        }

        public override int GetHashCode()
        {
            return coupleString.GetHashCode();
        }
    }
}
