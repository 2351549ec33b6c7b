using System;
using Newtonsoft.Json;

namespace GameModel
{
    /// <summary>
    /// A structure representing configuration of the solver used by the computer player.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public struct SolverConfiguration
    {
        /// <summary>
        /// Fixed maximum number of winning children which are stored if <see cref="FindBestWinningChildren"/> is true.
        /// </summary>
        public const int MaximumBestWinningChildrenChoiceSize = 20;

        /// <summary>
        /// A positive integer representing the number of tasks that the solver may use. 
        /// </summary>
        public int TasksNumber { get; set; }

        /// <summary>
        /// The maximum number of losing children that the solver cares about in a given position. 
        /// All other children are just taken into account in putting back
        /// when deleting losing or winning child causes the parent position to win.
        /// </summary>
        public int MaximumLosingChildrenNumber { get; set; }

        /// <summary>
        /// The maximum number of winning children that the solver cares about in a given position.
        /// </summary>
        public int MaximumWinningChildrenNumber { get; set; }

        /// <summary>
        /// A boolean determining whether finding best children or just some should be performed.
        /// If <em>true</em>, more children may be computed for a given position, but only <em>MaximumWinningChildrenNumber</em>
        /// of them is returned.
        /// </summary>
        public bool FindBestWinningChildren { get; set; }
   
        /// <summary>
        /// Maximal number of moves to be considered before stopping, <em>null</em> means no depth limit.
        /// </summary>
        public int? MaximalDepth { get; set; }
        
        /// <summary>
        /// Maximal time for solving a position. <em>null</em> means an unlimited computational time.
        /// </summary>
        public TimeSpan? MaximalComputationTime { get; set; }

        /// <summary>
        /// Store calculated positions nimbers into nimbers database during the solving.
        /// This data are purged from the database after executing the method solving.
        /// </summary>
        public bool StoreNimbers { get; set; }

        public SolverConfiguration(int tasksNumber, int? maximumLosingChildrenNumber, int? maximumWinningChildrenNumber, bool findBestWinningChildren,
            int? maximalDepth, TimeSpan? maximalComputationTime, bool storeNimbers)
        {
            TasksNumber = tasksNumber;
            // A null limit means no limit, stored as int.MaxValue.
            MaximumLosingChildrenNumber = maximumLosingChildrenNumber ?? int.MaxValue;
            MaximumWinningChildrenNumber = maximumWinningChildrenNumber ?? int.MaxValue;
            FindBestWinningChildren = findBestWinningChildren;
            MaximalDepth = maximalDepth;
            MaximalComputationTime = maximalComputationTime;
            StoreNimbers = storeNimbers;
        }

        public bool UseParallelism()
        {
            return TasksNumber > 1;
        }

        public override string ToString()
        {
            // Only the child limits and the best-children flag make up the string, so
            // configurations that differ only in depth, time, tasks or storing give equal strings.
            return "" + MaximumLosingChildrenNumber
                   + " " + MaximumWinningChildrenNumber
                   + " " + FindBestWinningChildren;
        }
        
        /// <summary>
        /// Configuration of solver for easy opponent.
        /// </summary>
        public static SolverConfiguration EasyOpponentConfiguration { get; } =
            new SolverConfiguration(1, null, null, false,
            3, new TimeSpan(0, 0, 1), false);
        
        /// <summary>
        /// Configuration of solver for medium opponent.
        /// </summary>
        public static SolverConfiguration MediumOpponentConfiguration { get; } =
            new SolverConfiguration(1, null, null, false,
                3, new TimeSpan(0, 0, 1), false);
        
        /// <summary>
        /// Configuration of solver for hard opponent.
        /// </summary>
        public static SolverConfiguration HardOpponentConfiguration { get; } =
            new SolverConfiguration(1, null, null, true,
                3, new TimeSpan(0, 0, 1), false);
        
        /// <summary>
        /// Configuration of solver for insane opponent.
        /// </summary>
        public static SolverConfiguration InsaneOpponentConfiguration { get; } =
            new SolverConfiguration(1, null, null, true,
                null, new TimeSpan(0, 0, 3), false);

        /// <summary>
        /// Default solver configuration.
        /// </summary>
        public static SolverConfiguration DefaultConfiguration { get; } = new SolverConfiguration(1, 1, 1, false,
            null, null, true);
    }
}
