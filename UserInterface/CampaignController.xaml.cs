/*
 * Drives the campaign tab: a menu for choosing a stored level, the player's colour and an unlocked
 * computer difficulty, and a game view that plays the chosen level against the computer. Which
 * colour and difficulty borders are selected is kept only in each border's brush colour, black for
 * checked, and DetermineHumanColor and DetermineComputerColor read it back into fields.
 * DisplayCurrentLevel ties the menu to the level index, locking difficulties above the level's
 * HighestOpenedDifficulty and moving the selection down when needed. StartGame hands a position, a
 * solver and an edge palette to LocalGameController, which reports back through
 * TurnChangedListener and GameFinalizer; a win raises the next level's opened difficulty and can
 * advance the index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using GameModel.Drawing;

namespace UserInterface
{
    /// <summary>
    /// Interaction logic for CampaignController.xaml
    /// </summary>
    public partial class CampaignController : UserControl, IController
    {
        private enum ControllerState { Menu, Game }
        /// <summary>
        /// Declaration order matters: unlocking and GameFinalizer compare values with &gt;= and
        /// &gt;, so None is below every playable difficulty and PerfectAI is the highest.
        /// </summary>
        public enum ComputerDifficulty { None, Easy, Medium, Hard, PerfectAI };

        private MainWindow mainWindow;
        private ControllerState state;
        private Color playerColor, computerColor;
        private ComputerDifficulty chosenComputerDifficulty;

        private LocalGameController gameController;
        private CanvasDrawer displayDrawer;

        /// <summary>
        /// Backing field for CurrentLevelIndex; StartGame reads it directly when building the
        /// title.
        /// </summary>
        private int currentLevelIndex;
        public SolidColorBrush DarkBrush { get; } = new SolidColorBrush(Color.FromRgb(49, 87, 126));
        public SolidColorBrush LightBrush { get; } = new SolidColorBrush(Color.FromRgb(92, 153, 214));

        /// <summary>
        /// Twelve preview border colours, picked by GetLevelBorderColor from the level's initial
        /// spot count.
        /// </summary>
        private Color[] levelsBorderColors =
        {
            Color.FromRgb(246, 123, 122),
            Color.FromRgb(181, 80, 136),
            Color.FromRgb(104, 56, 108),
            Color.FromRgb(18, 78, 137),
            Color.FromRgb(0, 153, 219),
            Color.FromRgb(44, 232, 245),
            Color.FromRgb(99, 199, 77),
            Color.FromRgb(62, 137, 72),
            Color.FromRgb(254, 174, 52),
            Color.FromRgb(247, 118, 34),
            Color.FromRgb(228, 59, 68),
            Color.FromRgb(162, 38, 51)
        };

        public CampaignController(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;

            // The human and computer colours are read from whichever borders the XAML marks as
            // checked before any level is shown.
            state = ControllerState.Menu;
            DetermineHumanColor();
            DetermineComputerColor();

            // GameFinalizer and TurnChangedListener are passed as callbacks, so the game
            // controller reports turn changes and results back to this class.
            gameController = new LocalGameController(mainWindow, GameCanvas, GameFinalizer, TurnChangedListener);
            displayDrawer = new CanvasDrawer(LevelDisplayCanvas, MainWindow.DefaultVerticesPalette,
                                             MainWindow.DefaultEdgesPalette, null, null);

            ComputerLabel.Visibility = Visibility.Hidden;
            // Cleared after DetermineComputerColor, so the first UnlockDifficultiesUpTo call in
            // InitLevelDisplaying finds no choice and checks Easy if Easy is unlocked.
            chosenComputerDifficulty = ComputerDifficulty.None;
            InitLevelDisplaying();
        }

        public string TitleString
        {
            get { return "Campaign"; }
        }

        private void TurnChangedListener(bool firstPlayerTurn, int livesNumber)
        {
            CampaignLevel currentLevel = StoredLevels.Levels[CurrentLevelIndex];
            string turnString;
            // The player is first exactly when the level says the player starts, so the human is
            // to move when firstPlayerTurn equals PlayerStarts; for example, PlayerStarts false
            // and firstPlayerTurn false gives "Your turn".
            if ((firstPlayerTurn && currentLevel.PlayerStarts) || (!firstPlayerTurn && !currentLevel.PlayerStarts))
            {
                turnString = "Your turn";
            }
            else
            {
                turnString = "Computer's turn";
            }
            mainWindow.SetGameInfo(turnString, livesNumber);
        }
        public UserControl Control
        {
            get { return this; }
        }

        /// <summary>
        /// Walks the difficulties from PerfectAI down to Easy, locking those above the given
        /// difficulty and unlocking the rest. Lock returns whether the locked border was checked;
        /// if so, the selection moves to the highest unlocked difficulty, and checkedAlready stops
        /// a lower one from also being checked. Example: Hard chosen and difficulty Medium, so Hard
        /// is locked while checked, Medium becomes checked, and Easy is left unchecked.
        /// </summary>
        private void UnlockDifficultiesUpTo(ComputerDifficulty difficulty)
        {
            bool anyChanged = false;
            bool checkedAlready = false;
            if (difficulty >= ComputerDifficulty.PerfectAI)
            {
                Unlock(ComputerPerfectAIBorder);
            }
            else if (Lock(ComputerPerfectAIBorder))
            {
                anyChanged = true;
            }

            if (difficulty >= ComputerDifficulty.Hard)
            {
                Unlock(ComputerHardBorder);
                if (anyChanged && !checkedAlready)
                {
                    CheckBorder(ComputerHardBorder);
                    checkedAlready = true;
                }
            }
            else if (Lock(ComputerHardBorder))
            {
                anyChanged = true;
            }

            if (difficulty >= ComputerDifficulty.Medium)
            {
                Unlock(ComputerMediumBorder);
                if (anyChanged && !checkedAlready)
                {
                    CheckBorder(ComputerMediumBorder);
                    checkedAlready = true;
                }
            }
            else if (Lock(ComputerMediumBorder))
            {
                anyChanged = true;
            }

            if (difficulty >= ComputerDifficulty.Easy)
            {
                Unlock(ComputerEasyBorder);
                if (anyChanged && !checkedAlready)
                {
                    CheckBorder(ComputerEasyBorder);
                }
            }
            else
            {
                Lock(ComputerEasyBorder);
            }

            // This reads the choice as it was before this call, since DetermineComputerColor only
            // refreshes it afterwards; with nothing chosen, Easy becomes the default once it is
            // unlocked.
            if (chosenComputerDifficulty == ComputerDifficulty.None && !IsLocked(ComputerEasyBorder))
            {
                CheckBorder(ComputerEasyBorder);
            }
            // Re-reads the checked border so chosenComputerDifficulty and the label match the
            // moved selection, or become None if every difficulty is now locked.
            DetermineComputerColor();
        }

        /// <summary>
        /// The order here decides which border DetermineHumanColor picks if more than one is black.
        /// </summary>
        private IEnumerable<Border> GetHumanBorders()
        {
            yield return HumanRed;
            yield return HumanOrange;
            yield return HumanLightOrange;
            yield return HumanYellow;
            yield return HumanGreen;
            yield return HumanCyan;
            yield return HumanBlue;
            yield return HumanPurple;
        }

        private IEnumerable<Border> GetComputerBorders()
        {
            yield return ComputerEasyBorder;
            yield return ComputerMediumBorder;
            yield return ComputerHardBorder;
            yield return ComputerPerfectAIBorder;
        }

        private Color GetBorderColor(Border border)
        {
            return ((SolidColorBrush)border.BorderBrush).Color;
        }

        private Color GetBackgroundColor(Border border)
        {
            return ((SolidColorBrush)border.Background).Color;
        }

        /// <summary>
        /// Selection is stored only as the border colour: CheckBorder sets black and UncheckBorder
        /// sets dark gray.
        /// </summary>
        private bool IsChecked(Border border)
        {
            return GetBorderColor(border) == Colors.Black;
        }

        private Color GetLevelBorderColor(CampaignLevel level)
        {
            (int initialSpotsNumber, _, _) = level.GetPosition().GetBasicCharacterization();
            // initialSpotsNumber must be between 1 and 12 to index the 12 border colours. Example:
            // initialSpotsNumber 3 picks the third colour.
            return levelsBorderColors[initialSpotsNumber - 1];
        }

        /// <summary>
        /// The crown reflects the last stored level's HighestOpenedDifficulty, taking the
        /// background colour of that difficulty's border. With None no colour is found, and the
        /// crown is left in whatever state it already had.
        /// </summary>
        private void TryDisplayCrown()
        {
            if (StoredLevels.Levels.Count > 0)
            {
                CampaignLevel lastLevel = StoredLevels.Levels[StoredLevels.Levels.Count - 1];
                Color? color = null;
                switch (lastLevel.HighestOpenedDifficulty)
                {
                    case ComputerDifficulty.Easy:
                        color = ((SolidColorBrush)ComputerEasyBorder.Background).Color;
                        break;
                    case ComputerDifficulty.Medium:
                        color = ((SolidColorBrush)ComputerMediumBorder.Background).Color;
                        break;
                    case ComputerDifficulty.Hard:
                        color = ((SolidColorBrush)ComputerHardBorder.Background).Color;
                        break;
                    case ComputerDifficulty.PerfectAI:
                        color = ((SolidColorBrush)ComputerPerfectAIBorder.Background).Color;
                        break;
                }
                if (color != null)
                    Crown.Foreground = new SolidColorBrush((Color)color);
                if (color != null)
                    Crown.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Notice that index == -1 means nonexistent level
        /// </summary>
        public int CurrentLevelIndex
        {
            get { return currentLevelIndex; }
            // Every assignment is copied into the storage's ChosenLevel, which InitLevelDisplaying
            // reads back, so the selected level is kept in mainWindow.Levels rather than only in
            // this control.
            set 
            {
                currentLevelIndex = value;
                StoredLevels.ChosenLevel = currentLevelIndex;
            }
        }
        private CampaignLevelsStorage StoredLevels { get => mainWindow.Levels; }

        private void DisplayCurrentLevel()
        {
            // With no level, every difficulty is locked and both navigation buttons are hidden.
            if (CurrentLevelIndex == -1)
            {
                UnlockDifficultiesUpTo(ComputerDifficulty.None);
                PrevLevelButton.Visibility = NextLevelButton.Visibility = Visibility.Hidden;
                LevelDisplayLabel.Content = "0 / 0";
            }
            else
            {
                CampaignLevel levelToDisplay = StoredLevels.Levels[CurrentLevelIndex];
                UnlockDifficultiesUpTo(levelToDisplay.HighestOpenedDifficulty);
                PrevLevelButton.Visibility = CurrentLevelIndex > 0 ? Visibility.Visible : Visibility.Hidden;
                // The menu counts Count - 1 levels and Next stops below Count - 2. Example: with 5
                // stored levels the label runs from "1 / 4" to "4 / 4" and Next is hidden at index
                // 3, so the entry at index 4 is never selected here.
                NextLevelButton.Visibility = CurrentLevelIndex < StoredLevels.Levels.Count - 2 ? Visibility.Visible : Visibility.Hidden;

                LevelDisplayLabel.Content = ((CurrentLevelIndex + 1).ToString()) + " / " + ((StoredLevels.Levels.Count - 1).ToString());
                displayDrawer.ChangePosition(levelToDisplay.GetPosition());
                displayDrawer.Update();

                // The preview border colour depends on the level's initial spot count through
                // GetLevelBorderColor.
                CanvasBorder.BorderBrush = new SolidColorBrush(GetLevelBorderColor(levelToDisplay));

                TryDisplayCrown();
            }
            // The lock overlay covers the level preview while no difficulty is selected; StartGame
            // refuses to start in that case.
            LevelDisplayLock.Visibility = chosenComputerDifficulty == ComputerDifficulty.None ? Visibility.Visible : Visibility.Hidden;
        }
        private void DetermineHumanColor()
        {
            // The first checked border wins; if none is checked, playerColor keeps its previous
            // value.
            foreach (Border border in GetHumanBorders())
            {
                if (IsChecked(border))
                {
                    playerColor = GetBackgroundColor(border);
                    return;
                }
            }
        }

        private void DetermineComputerColor()
        {
            foreach (Border border in GetComputerBorders())
            {
                if (IsChecked(border))
                {
                    computerColor = GetBackgroundColor(border);
                    ComputerLabel.Foreground = new SolidColorBrush(computerColor);
                    ComputerLabel.Visibility = Visibility.Visible;
                    // Maps the checked border to its difficulty and label text; a border outside
                    // GetComputerBorders cannot reach here, so the exception branch only fires if
                    // the two lists disagree.
                    if (border == ComputerEasyBorder)
                    {
                        chosenComputerDifficulty = ComputerDifficulty.Easy;
                        ComputerLabel.Content = "EASY";
                    }
                    else if (border == ComputerMediumBorder)
                    {
                        chosenComputerDifficulty = ComputerDifficulty.Medium;
                        ComputerLabel.Content = "MEDIUM";
                    }
                    else if (border == ComputerHardBorder)
                    {
                        chosenComputerDifficulty = ComputerDifficulty.Hard;
                        ComputerLabel.Content = "HARD";
                    }
                    else if (border == ComputerPerfectAIBorder)
                    {
                        chosenComputerDifficulty = ComputerDifficulty.PerfectAI;
                        ComputerLabel.Content = "PERFECT AI";
                    }
                    else
                        throw new Exception("Invalid difficulty");
                    return;
                }
            }
            // Nothing is checked, for example after every difficulty was locked, so the label is
            // hidden and no difficulty counts as chosen.
            ComputerLabel.Visibility = Visibility.Hidden;
            chosenComputerDifficulty = ComputerDifficulty.None;
        }

        private void UncheckHumanColors()
        {
            foreach (Border border in GetHumanBorders())
            {
                UncheckBorder(border);
            }
        }
        private void UncheckComputerColors()
        {
            foreach (Border border in GetComputerBorders())
            {
                UncheckBorder(border);
            }
        }

        private void UncheckBorder(Border border)
        {
            border.BorderBrush = new SolidColorBrush(Colors.DarkGray);
        }
        
        private void CheckBorder(Border border)
        {
            border.BorderBrush = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Gives the colour borders radio-button behaviour: all are cleared, the clicked one is
        /// checked, and the colour is read back.
        /// </summary>
        private void HumanColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UncheckHumanColors();
            CheckBorder((Border)sender);
            DetermineHumanColor();
        }

        /// <summary>
        /// Each difficulty border has its own lock overlay; hiding it unlocks the border, but the
        /// check state is left alone.
        /// </summary>
        private void Unlock(Border border)
        {
            if (border == ComputerPerfectAIBorder)
            {
                PerfectAIColorLock.Visibility = Visibility.Hidden;
            }
            else if (border == ComputerHardBorder)
            {
                HardColorLock.Visibility = Visibility.Hidden;
            }
            else if (border == ComputerMediumBorder)
            {
                MediumColorLock.Visibility = Visibility.Hidden;
            }
            else if (border == ComputerEasyBorder)
            {
                EasyColorLock.Visibility = Visibility.Hidden;
            }
        }
        /// <returns>was it checked?</returns>
        private bool Lock(Border border)
        {
            // Read before UncheckBorder below, so the caller learns whether the locked border held
            // the current selection.
            bool wasChecked = IsChecked(border);
            if (border == ComputerPerfectAIBorder)
            {
                PerfectAIColorLock.Visibility = Visibility.Visible;
            }
            else if (border == ComputerHardBorder)
            {
                HardColorLock.Visibility = Visibility.Visible;
            }
            else if (border == ComputerMediumBorder)
            {
                MediumColorLock.Visibility = Visibility.Visible;
            }
            else if (border == ComputerEasyBorder)
            {
                EasyColorLock.Visibility = Visibility.Visible;
            }
            UncheckBorder(border);
            return wasChecked;
        }

        private bool IsLocked(Border border)
        {
            if (border == ComputerPerfectAIBorder)
            {
                return PerfectAIColorLock.Visibility == Visibility.Visible;
            }
            else if (border == ComputerHardBorder)
            {
                return HardColorLock.Visibility == Visibility.Visible;
            }
            else if (border == ComputerMediumBorder)
            {
                return MediumColorLock.Visibility == Visibility.Visible;
            }
            else if (border == ComputerEasyBorder)
            {
                return EasyColorLock.Visibility == Visibility.Visible;
            }
            // Any border that is not a difficulty border counts as locked, so
            // ComputerColor_MouseUp ignores it.
            return true;
        }

        private void ComputerColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a locked difficulty are ignored, so the selection can never land on a
            // difficulty above the level's HighestOpenedDifficulty.
            if (IsLocked((Border)sender))
                return;
            UncheckComputerColors();
            CheckBorder((Border)sender);
            DetermineComputerColor();
        }

        private void LevelDisplayCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The preview drawing is refreshed on resize so it fits the new canvas size.
            displayDrawer.Update();
        }

        private void InitLevelDisplaying()
        {
            // Restores the level chosen earlier from storage; -1 means no level was chosen, and it
            // falls back to the first level when any exist.
            int index = mainWindow.Levels.ChosenLevel;
            CurrentLevelIndex = index;
            if (index == -1 && StoredLevels.Levels.Count > 0)
                CurrentLevelIndex = 0;
            DisplayCurrentLevel();
        }

        private void NextLevelButton_Click(object sender, RoutedEventArgs e)
        {
            // No bound check here; the button is only visible when DisplayCurrentLevel found a
            // next level to move to.
            CurrentLevelIndex++;
            DisplayCurrentLevel();
        }

        private void PrevLevelButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentLevelIndex--;
            DisplayCurrentLevel();
        }

        public void Opened()
        {
            UpdateGameButtons();
            // Same null and -1 arguments that GameFinalizer passes once a game ends, used while
            // the menu shows no game.
            mainWindow.SetGameInfo(null, -1);
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            StartGame();
        }

        /// <summary>
        /// Builds the opponent for the chosen difficulty. Easy uses no database; Medium, Hard and
        /// PerfectAI use the matching database from the main window. PerfectAI takes the level's
        /// own PerfectPlayerConfiguration when it has one and otherwise
        /// InsaneOpponentConfiguration.
        /// </summary>
        private GameModel.NimberSolver GetComputerSolver()
        {
            CampaignLevel chosenLevel = StoredLevels.Levels[CurrentLevelIndex];
            switch (chosenComputerDifficulty)
            {
                case ComputerDifficulty.Easy: return
                       new GameModel.NimberSolver(GameModel.SolverConfiguration.EasyOpponentConfiguration);
                case ComputerDifficulty.Medium: return
                       new GameModel.NimberSolver(GameModel.SolverConfiguration.MediumOpponentConfiguration, mainWindow.MediumDatabase);
                case ComputerDifficulty.Hard: return
                       new GameModel.NimberSolver(GameModel.SolverConfiguration.HardOpponentConfiguration, mainWindow.HardDatabase);
                case ComputerDifficulty.PerfectAI: return
                       new GameModel.NimberSolver(chosenLevel.PerfectPlayerConfiguration ?? GameModel.SolverConfiguration.InsaneOpponentConfiguration, mainWindow.PerfectAIDatabase);
                default: throw new Exception("Invalid difficulity");
            }
        }
        /// <summary>
        /// Converts "who starts" into first and second player colours, so the edge palette colours
        /// match the seat order.
        /// </summary>
        private (Color firstColor, Color secondColor) GetFirstSecondPlayersColors(bool playerStarts)
        {
            if (playerStarts)
                return (playerColor, computerColor);
            return (computerColor, playerColor);
        }

        private void StartGame()
        {
            // Needs a selected difficulty; GetComputerSolver would throw on None.
            if (chosenComputerDifficulty == ComputerDifficulty.None)
                return;

            CampaignLevel chosenLevel = StoredLevels.Levels[CurrentLevelIndex];
            Position position = chosenLevel.GetPosition();
            var (firstPlayerColor, secondPlayerColor) = GetFirstSecondPlayersColors(chosenLevel.PlayerStarts);
            EdgesPalette edgesPal = new EdgesPalette() { FirstPlayerColor = firstPlayerColor, SecondPlayerColor = secondPlayerColor, UniversalEdgeColor = MainWindow.DefaultUniversalEdgeColor };

            mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.Game);
            state = ControllerState.Game;

            Menu.Visibility = Visibility.Hidden;
            GameCanvas.Visibility = Visibility.Visible;
            // The title uses the same numbering as the menu label: index + 1 over Count - 1.
            mainWindow.SetTitleText(TitleString + " (" + (currentLevelIndex + 1).ToString() +
                "/" + (StoredLevels.Levels.Count - 1).ToString() + ")");

            GameModel.NimberSolver solver = GetComputerSolver();
            // The third argument is true when the computer moves first, which is the reverse of
            // PlayerStarts.
            gameController.StartPvCGame(position, solver, !chosenLevel.PlayerStarts, edgesPal);
        }

        public bool TabsCanBeSwapped()
        {
            return state == ControllerState.Menu;
        }

        public bool TabsMenuCanBeOpened()
        {
            // In a game the tabs menu may open only while no animation is running; tab swapping
            // itself is only allowed from the menu.
            return state == ControllerState.Menu || !gameController.AnyAnimationInProgress();
        }

        private void UpdateGameButtons()
        {
            if (state == ControllerState.Menu)
            {
                mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.None);
            }
            else
            {
                mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.Game);
            }
        }

        public void GameButton_Clicked(MainWindow.GameButtonEvent buttonEvent)
        {
            if (state == ControllerState.Game)
            {
                // Button events are ignored in the menu; in a game every event other than Redraw
                // is treated as giving up.
                if (buttonEvent == MainWindow.GameButtonEvent.Redraw)
                    gameController.RedrawButton_Click();
                else
                    gameController.GiveUpButton_Click();
            }
        }

        /// <summary>
        /// True only for the final stored entry, whose index is Count - 1.
        /// </summary>
        private bool IsLastLevel()
        {
            return (StoredLevels.Levels.Count - 1) == CurrentLevelIndex;
        }
        private void PlayAgainNextButton_Click(object sender, RoutedEventArgs e)
        {
            GameEndLayout.Visibility = Visibility.Hidden;
            // StartGame reads CurrentLevelIndex, so after a win that advanced the index this
            // starts the next level, and otherwise it replays the same one.
            StartGame();
        }

        private void GoToMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the menu first, so an index advanced by GameFinalizer and any newly opened
            // difficulty show up before the menu is revealed.
            DisplayCurrentLevel();
            GameEndLayout.Visibility = Visibility.Hidden;
            mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.None);
            mainWindow.SetTitleText(TitleString);
            state = ControllerState.Menu;
            GameCanvas.Visibility = Visibility.Hidden;
            Menu.Visibility = Visibility.Visible;
        }

        internal void GameFinalizer(LocalGameController.WinningPlayer winningPlayer)
        {
            CampaignLevel chosenLevel = StoredLevels.Levels[CurrentLevelIndex];
            // The human is player one when PlayerStarts is true and player two otherwise,
            // mirroring TurnChangedListener.
            bool playerWon = ((winningPlayer == LocalGameController.WinningPlayer.First && chosenLevel.PlayerStarts) ||
                            (winningPlayer == LocalGameController.WinningPlayer.Second && !chosenLevel.PlayerStarts));
            
            PlayAgainNextButton.Content = "Play again";

            if (playerWon)
            {
                WinnerLabel.Content = "YOU WIN!";
                if (!IsLastLevel())
                {
                    CampaignLevel nextLevel = StoredLevels.Levels[CurrentLevelIndex + 1];
                    // Winning only ever raises the next level's HighestOpenedDifficulty. Example:
                    // winning on Hard when the next level has Medium opens Hard there, while
                    // winning on Easy leaves it at Medium.
                    if (chosenComputerDifficulty > nextLevel.HighestOpenedDifficulty)
                    {
                        nextLevel.HighestOpenedDifficulty = chosenComputerDifficulty;
                    }
                    // When the current index is Count - 2, the last stored level still gets the
                    // raised difficulty, which TryDisplayCrown reads, but the index stays and the
                    // button keeps "Play again".
                    if (CurrentLevelIndex < StoredLevels.Levels.Count - 2)
                    {
                        PlayAgainNextButton.Content = "Next level";
                        CurrentLevelIndex++;
                    }
                }
            }
            else
            {
                WinnerLabel.Content = "YOU LOSE";
            }
            WinnerLabel.Foreground = new SolidColorBrush(playerColor);
            GameEndLayout.Visibility = Visibility.Visible;
            mainWindow.SetGameInfo(null, -1);
        }
    }
}
