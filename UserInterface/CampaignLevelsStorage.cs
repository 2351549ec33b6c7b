/*
 * Holds the campaign's list of levels and which one is chosen, and saves and loads them as one
 * line of JSON. The constructor, AddLevel and the loader keep the list sorted by SortLevels, so
 * list index stands for campaign order, and ChosenLevel and UnlockLevels both work on those
 * indices. Each CampaignLevel keeps its position as a JSON string and turns it back into a
 * Position on demand. TrainUntrainedLevels fills in solver settings and the starting side for
 * levels that have none, using the perfect-AI nimber database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GameModel;
using NetworkClasses;
using Newtonsoft.Json;
using Position = GameModel.Drawing.Position;

namespace UserInterface
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CampaignLevelsStorage
    {
        [JsonProperty]
        public List<CampaignLevel> Levels { get; }

        [JsonProperty]
        public int ChosenLevel = 0;

        public CampaignLevelsStorage(List<CampaignLevel> levels)
        {
            Levels = levels;
            // Sorting runs after ChosenLevel is set, but with a default of 0 or -1 the choice is
            // the first slot either way.
            ChosenLevel = Levels.Count == 0 ? -1 : 0;
            SortLevels();
        }

        /// <summary>
        /// Opens the first numberOfLevelsToOpen levels at PerfectAI and locks the rest with None,
        /// then chooses the last opened one. For example, 3 on a list of 5 opens indices 0 to 2 and
        /// sets ChosenLevel to 2, while 0 sets it to -1.
        /// </summary>
        public void UnlockLevels(int numberOfLevelsToOpen)
        {
            ChosenLevel = numberOfLevelsToOpen - 1;
            for (var i = 0; i < Levels.Count; i++)
            {
                var difficulty = i < numberOfLevelsToOpen
                    ? CampaignController.ComputerDifficulty.PerfectAI
                    : CampaignController.ComputerDifficulty.None;
                Levels[i].HighestOpenedDifficulty = difficulty;
            }
        }

        /// <summary>
        /// Orders levels from easiest to hardest. The keys are, in turn, starting points left, then
        /// dots plus lines, then lines alone, then dots alone, each ascending. For example, (1, 2,
        /// 3) and (1, 4, 0) tie on the first key, but their totals are 5 and 4, so the second comes
        /// first.
        /// </summary>
        public void SortLevels()
        {
            // Each comparison deserializes both positions again, so sorting costs a JSON parse per
            // comparison.
            Levels.Sort((l1, l2) =>
            {
                var (numberOfStartingPointsLeft1, numberOfDots1, numberOfLines1) = l1.GetPosition().
                    GetBasicCharacterization();
                var (numberOfStartingPointsLeft2, numberOfDots2, numberOfLines2) = l2.GetPosition().
                    GetBasicCharacterization();
                if (numberOfStartingPointsLeft1 != numberOfStartingPointsLeft2)
                    return numberOfStartingPointsLeft1.CompareTo(numberOfStartingPointsLeft2);
                var numberOfPointsLeftToDraw1 = numberOfDots1 + numberOfLines1;
                var numberOfPointsLeftToDraw2 = numberOfDots2 + numberOfLines2;
                if (numberOfPointsLeftToDraw1 != numberOfPointsLeftToDraw2)
                    return numberOfPointsLeftToDraw1.CompareTo(numberOfPointsLeftToDraw2);
                if (numberOfLines1 != numberOfLines2)
                    return numberOfLines1.CompareTo(numberOfLines2);
                if (numberOfDots1 != numberOfDots2)
                    return numberOfDots1.CompareTo(numberOfDots2);
                return 0;
            });
        }

        /// <summary>
        /// Tries the main file first and then the fallback file. Only the first line of each is
        /// read, which matches Store writing one line. An exception, whether from a missing file or
        /// from parsing, moves on to the next source. An empty fallback, or a failed fallback,
        /// gives an empty storage with ChosenLevel -1.
        /// </summary>
        public static CampaignLevelsStorage LoadStorage(string fileName, string fallbackFileName)
        {
            string? json = null;
            try
            {
                using var reader = new StreamReader(fileName);
                json = reader.ReadLine();
                if (json != null)
                    return json.FromJson<CampaignLevelsStorage>();
            }
            catch (Exception e)
            {
                Console.WriteLine("Loading levels storage failed:");
                Console.WriteLine(e.Message);
            }

            try
            {
                using var fallbackReader = new StreamReader(fallbackFileName);
                json = fallbackReader.ReadLine();
                if (json == null) return new CampaignLevelsStorage(new List<CampaignLevel>());
                return json.FromJson<CampaignLevelsStorage>();
            }
            catch (Exception fallbackError)
            {
                Console.WriteLine("Loading default levels storage failed:");
                Console.WriteLine(fallbackError.Message);
                return new CampaignLevelsStorage(new List<CampaignLevel>());
            }
        }

        /// <summary>
        /// Writes the whole object as one line, overwriting the file. Failures are only printed, so
        /// the caller cannot tell that a save was lost.
        /// </summary>
        public void Store(string fileName)
        {
            try
            {
                using var writer = new StreamWriter(fileName);
                writer.WriteLine(this.ToJson());
            }
            catch (Exception e)
            {
                Console.WriteLine("Storing levels storage failed:");
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Only the very first level added is opened, at PerfectAI. Later ones start locked, and
        /// sorting may place the new level anywhere in the list.
        /// </summary>
        public void AddLevel(Position position, SolverConfiguration? configuration, bool playerStarts)
        {
            var openedDifficulty = Levels.Count == 0
                ? CampaignController.ComputerDifficulty.PerfectAI
                : CampaignController.ComputerDifficulty.None;
            Levels.Add(new CampaignLevel(position, configuration, playerStarts, openedDifficulty));
            SortLevels();
        }

        // Heavy operation with current sequential algorithm
        public void TrainUntrainedLevels()
        {
            // A level counts as untrained exactly when it has no PerfectPlayerConfiguration.
            List<CampaignLevel> untrainedLevels = new List<CampaignLevel>();
            foreach (var level in Levels)
            {
                if (level.PerfectPlayerConfiguration == null)
                    untrainedLevels.Add(level);
            }

            var numOfUntrained = untrainedLevels.Count;
            Console.WriteLine("Untrained: " + numOfUntrained);

            // Assume that nimbers for perfect AI are already stored in database file
            var fileName = MainWindow.PerfectAIDatabaseFileName;
            // Shallow settings, with depth 1 and one losing child, keep training cheap. Nimber
            // storing is off here because the database is saved explicitly after each level.
            var solverConfiguration = new SolverConfiguration(
                maximumLosingChildrenNumber: 1,
                maximalDepth: 1,
                tasksNumber: 2,
                storeNimbers: false,
                maximumWinningChildrenNumber: null,
                maximalComputationTime: null,
                findBestWinningChildren: true
            );

            var displayTiming = false;
            var nimberDatabase = NimberDatabase.Load(fileName);
            var solverTraining = new NimberSolver(solverConfiguration, nimberDatabase);
            var databaseTraining = new NimberDatabase.DatabaseTraining();
            var numOfTrained = 0;
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            foreach (var level in untrainedLevels)
            {
                // Trains the canonic position into the database first, so the GetBestChildren
                // query that follows can use the results.
                databaseTraining.Train(level.GetPosition().GetCanonicPosition(), solverTraining, displayTiming);
                var startingPlayerWins = solverTraining.GetBestChildren(level.GetPosition().GetCanonicPosition(), CancellationToken.None).Item2 ==
                                         BestMove.Outcome.Win;
                // The player starts exactly when the side to move wins, so every trained level
                // begins from a winning position for the player.
                level.PlayerStarts = startingPlayerWins;

                var updatedSolverConfiguration = solverConfiguration;
                updatedSolverConfiguration.StoreNimbers = false;
                level.PerfectPlayerConfiguration = updatedSolverConfiguration;
                numOfTrained++;

                // The database is saved after every level, so an interrupted run keeps the levels
                // it already finished.
                nimberDatabase.Store(fileName);
                Console.WriteLine("Trained: " + numOfTrained + "/" + numOfUntrained);
            }

            stopwatch.Stop();
            Console.WriteLine("Total training time: " + stopwatch.ElapsedMilliseconds + " ms");
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class CampaignLevel
    {
        [JsonProperty]
        public bool IsTerminatingLevel { get; set; }

        /// <summary>
        /// Kept as a JSON string, not as a Position object, so the level serializes without
        /// Position needing JSON attributes of its own.
        /// </summary>
        [JsonProperty]
        private string SerializedPosition { get; set; }

        /// <summary>
        /// Parses again on every call, so each caller gets a separate Position object.
        /// </summary>
        public Position GetPosition() => SerializedPosition.FromJson<Position>();
        [JsonProperty]
        public SolverConfiguration? PerfectPlayerConfiguration { get; set; }

        [JsonProperty]
        public bool PlayerStarts { get; set; }

        [JsonProperty]
        public CampaignController.ComputerDifficulty HighestOpenedDifficulty { get; set; }

        // Serialization Constructor
        public CampaignLevel()
        {}

        public CampaignLevel(Position position, SolverConfiguration? perfectPlayerConfiguration, bool playerStarts,
            CampaignController.ComputerDifficulty highestOpenedDifficulty)
        {
            SerializedPosition = position.ToJson();
            PerfectPlayerConfiguration = perfectPlayerConfiguration;
            PlayerStarts = playerStarts;
            HighestOpenedDifficulty = highestOpenedDifficulty;
        }

        /// <summary>
        /// A marker level with no position or configuration. Only IsTerminatingLevel is set.
        /// </summary>
        public static CampaignLevel CreateTerminatingLevel()
        {
            return new()
            {
                IsTerminatingLevel = true,
            };
        }
    }
}
