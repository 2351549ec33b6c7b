/*
 * Finds and caches nimbers of game positions by Sprague–Grundy reasoning. A Couple adds an extra
 * nim heap to a position. Reduce folds every land whose nimber the database knows into that heap
 * by XOR, and GetChildren lists the couple's moves, stopping early once one reaches a loss.
 * NimberDatabase is a string-keyed map from positions and lands to nimbers, saved to and loaded
 * from a text file of "key nimber" lines. DatabaseTraining walks the game tree depth-first,
 * calling a NimberSolver on new positions, and keeps visited keys in a training file so later runs
 * skip them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GameModel.Canonic;

namespace GameModel
{
    /// <summary>
    /// A position summed with a nim heap of size Nimber. By Sprague–Grundy theory the sum loses for
    /// the player to move exactly when the position's nimber equals Nimber, so solving couples
    /// tests candidate nimbers.
    /// </summary>
    internal struct Couple
    {
        public enum Outcome
        {
            Win,
            Loss,
            Awaited,
            Unknown
        }

        public class CouplePrioritiesComparer : IComparer<Couple>
        {
            public int Compare(Couple x, Couple y)
            {
                var lifes1 = x.Position.GetLives();
                var lifes2 = y.Position.GetLives();

                // Smaller results sort first, and each heap unit weighs as much as four lives. For
                // example, 5 lives with nimber 1 gives priority 9, which sorts before 3 lives with
                // nimber 2 (priority 11).
                var priority1 = lifes1 + 4 * x.Nimber;
                var priority2 = lifes2 + 4 * y.Nimber;
                
                if (priority1 != priority2)
                {
                    return priority1 - priority2;
                }
                
                var landsCount1 = x.Position.Lands.Count;
                var landsCount2 = y.Position.Lands.Count;
                
                if (landsCount1 != landsCount2)
                {
                    // The operands are reversed, so on equal priority the couple with more lands
                    // sorts first.
                    return landsCount2 - landsCount1;
                }

                var childrenCount1 = x.Position.EstimateChildrenNumber();
                var childrenCount2 = y.Position.EstimateChildrenNumber();

                // Next, the couple with fewer estimated children sorts first.
                if (childrenCount1 < childrenCount2)
                {
                    return -1;
                }
                
                if (childrenCount1 > childrenCount2)
                {
                    return 1;
                }

                // The last tie-break compares the "position nimber" text ordinally, so two couples
                // compare as 0 only when that text matches.
                return string.CompareOrdinal(x.ToString(), y.ToString());
            }
        }

        private static CouplePrioritiesComparer PrioritiesComparer { get; } = new CouplePrioritiesComparer();
        
        public Position Position { get; private set; }
        public int Nimber { get; private set; }

        public Couple(Position position, int nimber)
        {
            this.Position = position;
            this.Nimber = nimber;
        }

        /// <summary>
        /// Fills children with the couple's moves: first the heap lowered to each smaller size (not
        /// reduced), then each child position with the same heap after Reduce. If a child reduces
        /// to Loss, this couple is a Win and returns at once, leaving children partial and
        /// unsorted. Children that reduce to Win are dropped. Otherwise children is sorted by
        /// priority and Unknown is returned.
        /// </summary>
        public Outcome GetChildren(NimberDatabase database, out List<Couple> children)
        {
            children = new List<Couple>();
            for (int i = 0; i < Nimber; i++)
            {
                children.Add(new Couple(Position, i));
            }
            
            foreach (var child in Position.ComputeChildren())
            {
                var childCouple = new Couple(child, Nimber);
                // Couple is a struct, so Reduce changes only this local copy, and the reduced
                // couple is what gets added below.
                var outcome = childCouple.Reduce(database);

                if (outcome == Outcome.Loss)
                {
                    return Outcome.Win;
                }

                if (outcome != Outcome.Win)
                {
                    children.Add(childCouple);
                }
            }
            
            children.Sort(PrioritiesComparer);

            return Outcome.Unknown;
        }
        
        /// <summary>
        /// Mutates this couple: it XORs into Nimber every land the database knows and keeps only
        /// the unknown lands. Example: nimber 1 with known lands of nimbers 2 and 3 gives 1^2^3 =
        /// 0. With no land left, 0 is a Loss and any nonzero value a Win.
        /// </summary>
        public Outcome Reduce(NimberDatabase database)
        {
            List<Land> lands = new List<Land>();
            foreach (var land in Position.Lands)
            {
                if (database.TryGetLandNimber(land, out var landNimber))
                {
                    Nimber = NimberXOR(Nimber, landNimber);
                }
                else
                {
                    lands.Add(land);
                }
            }

            Position = new Position(lands);
            
            if (Position.Lands.Count == 0)
            {
                if (Nimber == 0)
                {
                    return Outcome.Loss;
                }

                return Outcome.Win;
            }

            return Outcome.Unknown;
        }
        
        public static int NimberXOR(int x, int y)
        {
            return x ^ y;
        }

        public override string ToString()
        {
            return Position + " " + Nimber;
        }
    }
    
    /// <summary>
    /// Positions and lands share one dictionary: positions are keyed by ToString and lands by
    /// ToPositionString.
    /// </summary>
    public class NimberDatabase
    {
        private readonly Dictionary<string, int> data;
        /// <summary>
        /// Guards data in the two lookups and in StorePositionNimber; Size, Load and Store touch
        /// data without taking it.
        /// </summary>
        private object _lock = new object();

        public NimberDatabase()
        {
            data = new Dictionary<string, int>();
        }

        public NimberDatabase(IEnumerable<KeyValuePair<string, int>> data)
        {
            this.data = new Dictionary<string, int>(data);
        }

        public int Size => data.Count;
        
        public bool TryGetPositionNimber(Position position, out int nimber)
        {
            var key = position.ToString();
            lock (_lock)
            {
                return data.TryGetValue(key, out nimber);
            }
        }
        
        public bool TryGetLandNimber(Land land, out int nimber)
        {
            var key = land.ToPositionString();
            lock (_lock)
            {
                return data.TryGetValue(key, out nimber);
            }
        }

        public void StorePositionNimber(Position position, int nimber)
        {
            var key = position.ToString();

            lock (_lock)
            {
                // TryAdd keeps the first nimber stored for a key, and a later value for the same
                // position is ignored without notice.
                data.TryAdd(key, nimber);
            }
        }

        /// <summary>
        /// Any open or read error is printed, and the lines parsed before it are kept, so a missing
        /// file yields an empty database.
        /// </summary>
        public static NimberDatabase Load(string fileName)
        {
            NimberDatabase database = new NimberDatabase();
            try
            {
                using var sr = new System.IO.StreamReader(fileName);
                var line = sr.ReadLine();
                while (line != null)
                {
                    if (TryParseLine(line, out var position, out var nimber))
                    {
                        // When a key appears more than once in the file, its first occurrence
                        // wins.
                        database.data.TryAdd(position, nimber);
                    }

                    line = sr.ReadLine();
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Loading database error:");
                System.Console.WriteLine(e.Message);
            }
            
            return database;
        }

        /// <summary>
        /// Expects exactly one space: "key 5" parses to ("key", 5). Two spaces in a row produce an
        /// empty extra part, so that line is rejected.
        /// </summary>
        private static bool TryParseLine(string line, out string position, out int nimber)
        {
            var parts = line.Split(' ', StringSplitOptions.None);
            if (parts.Length == 2 && int.TryParse(parts[1], out nimber))
            {
                position = parts[0];
                return true;
            }

            position = null;
            nimber = 0;
            return false;
        }

        private string PairToString(KeyValuePair<string, int> pair)
        {
            return pair.Key + " " + pair.Value;
        }

        public void Store(string fileName)
        {
            var lines = new List<string>();
            foreach (var pair in data)
            {
                lines.Add(PairToString(pair));
            }

            // The ordinal sort makes the file order independent of dictionary order and of
            // culture.
            lines.Sort((x, y) => string.CompareOrdinal(x, y));

            try
            {
                using var sw = new System.IO.StreamWriter(fileName);
                for (int i = 0; i < lines.Count; i++)
                {
                    var line = lines[i];
                    // Newlines separate lines rather than end them, and an empty database writes
                    // an empty file.
                    if (i != lines.Count - 1)
                    {
                        sw.WriteLine(line);
                    }
                    else
                    {
                        sw.Write(line);
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Storing database error:");
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Expands the game tree from a root position, solving positions along the way. It records
        /// trained keys in TrainingFileName so repeated runs skip work already done.
        /// </summary>
        public class DatabaseTraining
        {
            private const string TrainingFileName = @"data\training.conf";

            private NimberSolver solver;
            /// <summary>
            /// One (ordinal, count) pair per depth, telling which child is being explored out of
            /// how many; it is used only for progress output.
            /// </summary>
            private List<(int, int)> currentPath;
            /// <summary>
            /// Keys are plain position text for full-tree training, or that text plus ";True" or
            /// ";False" in side-aware mode.
            /// </summary>
            private HashSet<string> trainedPositions;
            /// <summary>
            /// Countdown to the next progress print; after printing it waits through 1000 more
            /// child visits.
            /// </summary>
            private int outputFrequence;
            
            /// <summary>
            /// A missing or unreadable training file leaves an empty set after printing the error,
            /// so every position is trained again.
            /// </summary>
            private void LoadTraining()
            {
                trainedPositions = new HashSet<string>();
                try
                {
                    using var sr = new System.IO.StreamReader(TrainingFileName);
                    var line = sr.ReadLine();
                    while (line != null)
                    {
                        trainedPositions.Add(line);
                        line = sr.ReadLine();
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Loading training failed:");
                    System.Console.WriteLine(e.Message);
                }
            }
            
            private void StoreTraining()
            {
                try
                {
                    using var sw = new System.IO.StreamWriter(TrainingFileName);
                    var lines = new List<string>(trainedPositions);

                    lines.Sort((x, y) => string.CompareOrdinal(x, y));

                    for (int i = 0; i < lines.Count; i++)
                    {
                        var line = lines[i];
                        if (i != lines.Count - 1)
                        {
                            sw.WriteLine(line);
                        }
                        else
                        {
                            sw.Write(line);
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Storing training failed:");
                    System.Console.WriteLine(e.Message);
                }
            }

            /// <summary>
            /// Sets the fields that the recursive overload shares: solver, trained set, path and
            /// counter.
            /// </summary>
            public void Train(Position position, NimberSolver solver, bool expandFullTree)
            {
                var timer = new Stopwatch();
                timer.Start();
                
                
                System.Console.WriteLine("Loading training...");
                this.solver = solver;
                
                LoadTraining();
                var previousTrainedPositionsCount = trainedPositions.Count;
                
                System.Console.WriteLine("Already trained positions: " + trainedPositions.Count);
                System.Console.WriteLine("Stored nimbers: " + solver.Database.Size);
                System.Console.WriteLine("Training started.");
                try
                {
                    bool? computerOnMove;
                    if (expandFullTree)
                    {
                        computerOnMove = null;
                    }
                    else
                    {
                        // A separate solver with the default configuration, sharing the database,
                        // decides the root's side: the root counts as the computer's turn exactly
                        // when that solve reports Loss.
                        var (_, outcome) = new NimberSolver(SolverConfiguration.DefaultConfiguration, solver.Database)
                            .GetBestChildren(position, CancellationToken.None);
                        
                        computerOnMove = outcome == BestMove.Outcome.Loss;
                    }
                    // (1, 1) stands for the root as the only node at depth zero.
                    currentPath = new List<(int, int)> { (1, 1) };
                    outputFrequence = 0;

                    Train(position, computerOnMove);

                    // Reached only when the whole walk finishes; after an exception, the positions
                    // marked in this run are not written to the training file.
                    StoreTraining();
                    System.Console.WriteLine((trainedPositions.Count - previousTrainedPositionsCount) + " new positions trained.");
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Training ended to exception: ");
                    System.Console.WriteLine(e.Message);
                }
                finally
                {
                    timer.Stop();
                    // Integer division prints whole seconds, so 2500 ms shows as 2s.
                    System.Console.WriteLine("Training time: " + timer.ElapsedMilliseconds / 1000 + "s");
                }
            }

            /// <summary>
            /// Marks the position as trained and returns true, or returns false if it was already
            /// trained. A plain key from full-tree training blocks both modes, while a side-aware
            /// key blocks only the same side.
            /// </summary>
            private bool TryTrainPosition(Position position, bool? computerOnMove)
            {
                var key = position.ToString();
                if (trainedPositions.Contains(key))
                {
                    return false;
                }

                if (!computerOnMove.HasValue)
                {
                    trainedPositions.Add(key);
                    return true;
                }

                var keyPlus = position + ";" + computerOnMove.Value;
                if (trainedPositions.Contains(keyPlus))
                {
                    return false;
                }
                
                trainedPositions.Add(keyPlus);
                return true;
            }

            /// <summary>
            /// The position is marked before its children are explored. A position reached again by
            /// another move order is therefore skipped, and recursion stops at positions trained in
            /// earlier runs.
            /// </summary>
            private void Train(Position position, bool? computerOnMove)
            {
                if (!TryTrainPosition(position, computerOnMove))
                {
                    return; // nothing to train
                }
                
                List<PositionChild> children;
                if (!computerOnMove.HasValue)
                {
                    // In full-tree mode the solver's result is not used, and every child is
                    // expanded.
                    solver.GetBestChildren(position, CancellationToken.None); // solve the position
                    children = position.ComputeChildren(); // train all children
                }
                else
                {
                    if (computerOnMove.Value) // computer is on move
                    {
                        // On the computer's turn only the children the solver returns are
                        // followed; on the other side every reply is followed.
                        children = solver.GetBestChildren(position, CancellationToken.None).Item1.ToPositionsChildren();
                    }
                    else
                    {
                        children = position.ComputeChildren(); // we train all children
                    }

                }

                // Pushes this depth's counter; it advances after each child and is popped after
                // the loop, so currentPath always matches the recursion depth.
                currentPath.Add((1, children.Count));
                foreach (PositionChild child in children)
                {
                    // The first child visited in a run prints the path, then one visit in every
                    // 1001 does.
                    if (outputFrequence == 0)
                    {
                        PrintCurrentPath();
                        outputFrequence = 1000;
                    }
                    else
                    {
                        outputFrequence--;
                    }
                    
                    // !computerOnMove switches sides at each level. On null the lifted operator
                    // keeps it null, so full-tree mode stays full at every depth.
                    Train(child, !computerOnMove);
                    currentPath[currentPath.Count - 1] = (currentPath[currentPath.Count - 1].Item1 + 1,
                        currentPath[currentPath.Count - 1].Item2);
                }
                currentPath.RemoveAt(currentPath.Count - 1);
            }

            /// <summary>
            /// Prints, for example, "(1/1) -&gt; (3/7) ", meaning the third of seven children below
            /// the root.
            /// </summary>
            private void PrintCurrentPath()
            {
                for (var index = 0; index < currentPath.Count; index++)
                {
                    var pathPart = currentPath[index];
                    var ord = pathPart.Item1;
                    var poss = pathPart.Item2;
                    if (index != 0)
                    {
                        System.Console.Write("-> ");
                    }
                    System.Console.Write("(" + ord + "/" + poss + ") ");
                }
                System.Console.WriteLine();
            }
        }
    }
}
