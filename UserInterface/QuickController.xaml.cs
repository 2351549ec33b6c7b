/*
 * Runs the quick-play tab, a two-state form that is first a setup menu and then a game view. In
 * the menu the user picks a map (a plain one with 1 to 20 spots, or a stored map), which player
 * starts, a human or computer opponent, and colours or a difficulty; the palettes store the
 * current pick as the one border whose brush is black. StartGame turns these choices into a
 * Position, an EdgesPalette and, against the computer, a NimberSolver, then hands them to the
 * single LocalGameController built in the constructor. That controller reports back through
 * TurnChangedListener and GameFinalizer, which turn its first/second mover terms into Player
 * 1/Player 2 using player1Starts. The state field decides whether tabs may change and whether
 * main-window game buttons reach the game.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using GameModel;
using GameModel.Drawing;

namespace UserInterface
{
    /// <summary>
    /// Interaction logic for QuickController.xaml
    /// </summary>
    public partial class QuickController : UserControl, IController
    {
        //fields 

        private MainWindow mainWindow;

        /// <summary>
        /// Menu from construction and after GoToMenuButton_Click, Game from a successful StartGame;
        /// it is read by TabsCanBeSwapped, TabsMenuCanBeOpened, UpdateGameButtons and
        /// GameButton_Clicked.
        /// </summary>
        private enum ControllerState { Menu, Game }
        private ControllerState state;

        /// <summary>
        /// True when Player 1 moves first; the game controller speaks only of first and second
        /// movers, so this flag maps its turns, winners and colour order back to Player 1 and
        /// Player 2.
        /// </summary>
        private bool player1Starts;
        private bool opponentIsHuman;

        /// <summary>
        /// Each is the background colour of the selected palette border; player2Color holds either
        /// the second human's colour or the chosen difficulty's colour, whichever Determine method
        /// ran last.
        /// </summary>
        private System.Windows.Media.Color player1Color;
        private System.Windows.Media.Color player2Color;

        /// <summary>
        /// Set only by DetermineComputerColor and read only by GetComputerSolver.
        /// </summary>
        private enum ComputerDifficulty { Easy, Medium, Hard, Insane }
        private ComputerDifficulty chosenComputerDifficulty;

        /// <summary>
        /// Created once and reused for every game started from this control.
        /// </summary>
        private LocalGameController gameController;

        //properties

        public string TitleString { get { return "Quick play"; } }

        public UserControl Control { get { return this; } }

        public SolidColorBrush DarkBrush { get; } = new SolidColorBrush(Color.FromRgb(49, 87, 126));
        public SolidColorBrush LightBrush { get; } = new SolidColorBrush(Color.FromRgb(92, 153, 214));

        //public functions

        public QuickController(MainWindow mainWindow)
        {

            // Must run before any named element is touched below, since those fields are filled by
            // it.
            this.InitializeComponent();

            this.mainWindow = mainWindow;

            this.state = ControllerState.Menu;

            // The plain map is the default choice.
            this.PlainMapRadio.IsChecked = true;

            this.RefreshStoredMaps();

            this.player1Starts = true;
            this.opponentIsHuman = true;

            // Only PlayerTypeComboBox_SelectionChanged sets opponentIsHuman from the combo box;
            // the line above gives the flag its starting value.
            this.OpponentTypeComboBox.SelectedIndex = 0;

            // Reads the starting colours from the borders that begin selected; a palette with no
            // black border leaves its field at the default Color.
            this.DetermineHuman1Color();
            this.DetermineHuman2Color();

            // The last three arguments are the callbacks the controller uses to draw, end a game
            // and report turn changes.
            this.gameController = new LocalGameController(this.mainWindow,
                                                          this.GameCanvas,
                                                          this.GameFinalizer,
                                                          this.TurnChangedListener);
        }

        /// <summary>
        /// Re-syncs the main window with this tab when it is shown: game buttons follow the current
        /// state, the stored-map list is rebuilt, and null with -1 clears the game info.
        /// </summary>
        public void Opened()
        {
            this.UpdateGameButtons();

            this.RefreshStoredMaps();

            this.mainWindow.SetGameInfo(null, -1);
        }

        /// <summary>
        /// firstPlayerTurn refers to the first mover, not to Player 1; the condition is true when
        /// the mover is Player 1. Example: player1Starts false and firstPlayerTurn false means
        /// Player 1 moves, giving "Player 1's turn" or "Your turn".
        /// </summary>
        private void TurnChangedListener(bool firstPlayerTurn, int livesNumber)
        {
            string info;

            if (firstPlayerTurn && this.player1Starts ||
                !firstPlayerTurn && !this.player1Starts)
            {
                if (this.opponentIsHuman)
                {
                    info = "Player 1's turn";
                }
                else    //against the computer
                {
                    info = "Your turn";
                }
            }
            else   //opponent turn
            {
                if (this.opponentIsHuman)
                {
                    info = "Player 2's turn";
                }
                else    //computer turn
                {
                    info = "Computer's turn";
                }
            }

            this.mainWindow.SetGameInfo(info, livesNumber);
        }

        private void UpdateGameButtons()
        {
            // Menu state hides the game buttons; Game state shows the redraw/give-up menu handled
            // by GameButton_Clicked.
            if (this.state == ControllerState.Menu)
            {
                this.mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.None);
            }
            else    //game
            {
                this.mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.Game);
            }
        }

        public bool TabsCanBeSwapped()
        {
            return this.state == ControllerState.Menu;
        }

        /// <summary>
        /// During a game the tabs menu may open only while the controller reports no animation
        /// running.
        /// </summary>
        public bool TabsMenuCanBeOpened()
        {
            return this.state == ControllerState.Menu || !this.gameController.AnyAnimationInProgress();
        }

        public void RefreshStoredMaps()
        {
            // Clearing and re-adding keeps the list in step with mainWindow.Maps but drops any
            // current selection, so a map must be picked again.
            this.CustomMapComboBox.Items.Clear();

            foreach (StoredMap storedMap in this.mainWindow.Maps)
            {
                this.CustomMapComboBox.Items.Add(storedMap);
            }
        }

        //private auxiliar functions

        private void PlainMapRadio_Checked(object sender, RoutedEventArgs e)
        {
            this.SpotsNumberLabel.IsEnabled = true;
            this.SpotsNumberTextBox.IsEnabled = true;
        }

        private void PlainMapRadio_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SpotsNumberLabel.IsEnabled = false;
            this.SpotsNumberTextBox.IsEnabled = false;
        }

        private void CustomMapRadio_Checked(object sender, RoutedEventArgs e)
        {
            this.CustomMapComboBox.IsEnabled = true;
        }

        private void CustomMapRadio_Unchecked(object sender, RoutedEventArgs e)
        {
            this.CustomMapComboBox.IsEnabled = false;
        }

        private void SpotsNumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the text empty or an integer from 1 to 20: "25" becomes "20", "0" or "-3"
            // becomes "1", and "ab" becomes empty. Each rewrite raises this handler again, which
            // then finds an in-range value and stops.
            if (this.SpotsNumberTextBox.Text.Length > 0)
            {
                if (int.TryParse(this.SpotsNumberTextBox.Text, out int number))
                {
                    if (number < 1)
                    {
                        this.SpotsNumberTextBox.Text = "1";
                    }
                    else if (number > 20)
                    {
                        this.SpotsNumberTextBox.Text = "20";
                    }
                }
                else
                {
                    this.SpotsNumberTextBox.Text = "";
                }
            }
        }

        private void Player1Color_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking a player's swatch makes that player the first mover; the black border shows
            // the choice.
            this.player1Starts = true;

            this.Player1Color.BorderBrush = new SolidColorBrush(Colors.Black);
            this.Player2Color.BorderBrush = new SolidColorBrush(Colors.DarkGray);
        }

        private void Player2Color_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.player1Starts = false;

            this.Player1Color.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            this.Player2Color.BorderBrush = new SolidColorBrush(Colors.Black);
        }

        private void PlayerTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = this.OpponentTypeComboBox.SelectedIndex;

            // Index -1 means nothing is selected and the flags are left as they are.
            if (index != -1)
            {
                ComboBoxItem item = (ComboBoxItem)this.OpponentTypeComboBox.Items[index];
                // The item is identified by its element name, so the two case labels must match
                // the names given to the items.
                string itemName = item.Name;

                switch (itemName)
                {
                    case "HumanBoxItem":
                        this.opponentIsHuman = true;

                        //first player palette
                        this.Player1Label.Content = "Human Player 1";
                        //second player palette
                        this.DetermineHuman2Color();

                        this.Player2Color.Background = new SolidColorBrush(this.player2Color);

                        //visiblity
                        this.ComputerPalette.Visibility = Visibility.Hidden;
                        this.Human2Palette.Visibility = Visibility.Visible;

                        break;

                    case "ComputerBoxItem":
                        this.opponentIsHuman = false;

                        //palette
                        this.Player1Label.Content = "Human Player";
                        //second player palette
                        this.DetermineComputerColor();

                        this.Player2Color.Background = new SolidColorBrush(this.player2Color);

                        //visiblity
                        this.Human2Palette.Visibility = Visibility.Hidden;
                        this.ComputerPalette.Visibility = Visibility.Visible;

                        break;

                    default:
                        Console.WriteLine(itemName);
                        // Any item name other than the two above is treated as an error.
                        throw new Exception("Invalid opponent type");
                }
            }
        }

        private Color GetBorderColor(Border border)
        {
            // Assumes the brush is a SolidColorBrush; any other brush type fails the cast.
            return ((SolidColorBrush)border.BorderBrush).Color;
        }

        private Color GetBackgroundColor(Border border)
        {
            return ((SolidColorBrush)border.Background).Color;
        }

        /// <summary>
        /// Palette selection lives in the border brush alone: black marks the chosen border,
        /// DarkGray the others.
        /// </summary>
        private bool IsChecked(Border border)
        {
            return GetBorderColor(border) == Colors.Black;
        }

        /// <summary>
        /// The order of the yields decides which border wins if more than one is black, since the
        /// Determine methods stop at the first match.
        /// </summary>
        private IEnumerable<Border> GetHuman1Borders()
        {
            yield return this.Human1Red;
            yield return this.Human1Orange;
            yield return this.Human1LightOrange;
            yield return this.Human1Yellow;
            yield return this.Human1Green;
            yield return this.Human1Cyan;
            yield return this.Human1Blue;
            yield return this.Human1Purple;
        }

        private IEnumerable<Border> GetHuman2Borders()
        {
            yield return this.Human2Red;
            yield return this.Human2Orange;
            yield return this.Human2LightOrange;
            yield return this.Human2Yellow;
            yield return this.Human2Green;
            yield return this.Human2Cyan;
            yield return this.Human2Blue;
            yield return this.Human2Purple;
        }

        private IEnumerable<Border> GetComputerBorders()
        {
            yield return this.ComputerEasyBorder;
            yield return this.ComputerMediumBorder;
            yield return this.ComputerHardBorder;
            yield return this.ComputerInsaneBorder;
        }

        /// <summary>
        /// If no border is black, player1Color keeps its previous value.
        /// </summary>
        private void DetermineHuman1Color()
        {
            foreach (Border border in this.GetHuman1Borders())
            {
                if (this.IsChecked(border))
                {
                    this.player1Color = this.GetBackgroundColor(border);
                    break;
                }
            }
        }

        private void DetermineHuman2Color()
        {
            foreach (Border border in this.GetHuman2Borders())
            {
                if (this.IsChecked(border))
                {
                    this.player2Color = this.GetBackgroundColor(border);
                    break;
                }
            }
        }

        /// <summary>
        /// Besides the colour, the border's identity gives the difficulty, and the label is
        /// recoloured and retitled to match; a black border outside the four known ones throws.
        /// </summary>
        private void DetermineComputerColor()
        {
            foreach (Border border in this.GetComputerBorders())
            {
                if (this.IsChecked(border))
                {
                    this.player2Color = this.GetBackgroundColor(border);
                    this.ComputerLabel.Foreground = new SolidColorBrush(this.player2Color);

                    if (border == this.ComputerEasyBorder)
                    {
                        this.chosenComputerDifficulty = ComputerDifficulty.Easy;
                        this.ComputerLabel.Content = "EASY";
                    }
                    else if (border == this.ComputerMediumBorder)
                    {
                        this.chosenComputerDifficulty = ComputerDifficulty.Medium;
                        this.ComputerLabel.Content = "MEDIUM";
                    }
                    else if (border == this.ComputerHardBorder)
                    {
                        this.chosenComputerDifficulty = ComputerDifficulty.Hard;
                        this.ComputerLabel.Content = "HARD";
                    }
                    else if (border == this.ComputerInsaneBorder)
                    {
                        this.chosenComputerDifficulty = ComputerDifficulty.Insane;
                        this.ComputerLabel.Content = "INSANE";
                    }
                    else
                    {
                        throw new Exception("Invalid difficulity");
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Resets every border in the group to the unselected DarkGray before one is checked again.
        /// </summary>
        private void UncheckHuman1Colors()
        {
            foreach (Border border in this.GetHuman1Borders())
            {
                border.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            }
        }

        private void UncheckHuman2Colors()
        {
            foreach (Border border in this.GetHuman2Borders())
            {
                border.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            }
        }

        private void UncheckComputerColors()
        {
            foreach (Border border in this.GetComputerBorders())
            {
                border.BorderBrush = new SolidColorBrush(Colors.DarkGray);
            }
        }

        private void CheckBorder(Border border)
        {
            border.BorderBrush = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Unchecking the whole group and then checking the clicked border leaves exactly one black
        /// border, so DetermineHuman1Color finds the clicked one. The sender must be a Border of
        /// this palette for the cast and the lookup to work.
        /// </summary>
        private void Human1Color_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.UncheckHuman1Colors();
            this.CheckBorder((Border)sender);

            this.DetermineHuman1Color();

            // Updates the Player 1 swatch in the starter selector to the new colour.
            this.Player1Color.Background = new SolidColorBrush(this.player1Color);
        }

        private void Human2Color_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.UncheckHuman2Colors();
            this.CheckBorder((Border)sender);

            this.DetermineHuman2Color();

            this.Player2Color.Background = new SolidColorBrush(this.player2Color);
        }

        private void ComputerColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.UncheckComputerColors();
            this.CheckBorder((Border)sender);

            // Also updates chosenComputerDifficulty and the difficulty label, not just the colour.
            this.DetermineComputerColor();

            this.Player2Color.Background = new SolidColorBrush(this.player2Color);
        }

        private void GameFinalizer(LocalGameController.WinningPlayer winningPlayer)
        {
            // Converts the controller's first/second winner into Player 1. Example: player1Starts
            // false and winner Second means Player 1 (or the human against the computer) wins.
            bool firstPlayerWins = winningPlayer == LocalGameController.WinningPlayer.First && this.player1Starts ||
                                   winningPlayer == LocalGameController.WinningPlayer.Second && !this.player1Starts;

            if (this.opponentIsHuman)
            {
                if (firstPlayerWins)
                {
                    this.PvPWinnerLabel.Foreground = new SolidColorBrush(this.player1Color);
                    this.PvPWinnerLabel.Content = "PLAYER 1 WINS!";
                }
                else    //second player/computer wins
                {
                    this.PvPWinnerLabel.Foreground = new SolidColorBrush(this.player2Color);
                    this.PvPWinnerLabel.Content = "PLAYER 2 WINS!";
                }

                this.PvPGameEndLayout.Visibility = Visibility.Visible;
            }
            else    //against the computer
            {
                if (firstPlayerWins)
                {
                    this.PvCWinnerLabel.Content = "YOU WIN!";
                }
                else    //second player/computer wins
                {
                    this.PvCWinnerLabel.Content = "YOU LOSE";
                }

                // Against the computer the result text uses the human's colour, win or lose.
                this.PvCWinnerLabel.Foreground = new SolidColorBrush(this.player1Color);

                this.PvCGameEndLayout.Visibility = Visibility.Visible;
            }

            // Clears the turn line that TurnChangedListener kept up to date; the state stays Game
            // until GoToMenuButton_Click.
            this.mainWindow.SetGameInfo(null, -1);
        }

        public void GameButton_Clicked(MainWindow.GameButtonEvent buttonEvent)
        {
            // Button events are ignored in the menu; in a game any event other than Redraw counts
            // as giving up.
            if (this.state == ControllerState.Game)
            {
                if (buttonEvent == MainWindow.GameButtonEvent.Redraw)
                {
                    this.gameController.RedrawButton_Click();
                }
                else    //give up
                {
                    this.gameController.GiveUpButton_Click();
                }
            }
        }

        /// <summary>
        /// Returns null when there is no usable choice: empty spot count, no map selected, or a map
        /// no longer in the library. StartGame then does nothing.
        /// </summary>
        private Position GetChosenPosition()
        {
            if (this.PlainMapRadio.IsChecked == true)
            {
                string spotsString = this.SpotsNumberTextBox.Text;

                if (spotsString != "")
                {
                    // The TextChanged handler above leaves only empty text or a number from 1 to
                    // 20 here.
                    int spotsNumber = int.Parse(spotsString);

                    return new Position(spotsNumber);
                }
                else
                {
                    return null;
                }
            }
            else    //custom map
            {
                int mapIndex = this.CustomMapComboBox.SelectedIndex;

                if (mapIndex != -1)
                {
                    StoredMap storedMap = (StoredMap)this.CustomMapComboBox.Items[mapIndex];

                    // The map may have been removed from mainWindow.Maps since the list was
                    // filled; the list is then rebuilt and no game starts.
                    if (this.mainWindow.Maps.ContainsName(storedMap.Name))
                    {
                        return this.mainWindow.Maps.GetMap(storedMap.Name).GetPosition();
                    }
                    else
                    {
                        this.RefreshStoredMaps();
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The palette is ordered by move order, so when Player 2 starts the colours swap: Player
        /// 2's colour goes first.
        /// </summary>
        private (Color, Color) GetFirstSecondPlayersColors()
        {
            if (this.player1Starts)
            {
                return (this.player1Color, this.player2Color);
            }
            else
            {
                return (this.player2Color, this.player1Color);
            }
        }

        private NimberSolver GetComputerSolver()
        {
            // Easy uses only its configuration; the other levels also take a database held by the
            // main window.
            switch (chosenComputerDifficulty)
            {
                case ComputerDifficulty.Easy:
                    return new NimberSolver(SolverConfiguration.EasyOpponentConfiguration);

                case ComputerDifficulty.Medium:
                    return new NimberSolver(SolverConfiguration.MediumOpponentConfiguration,
                                            this.mainWindow.MediumDatabase);

                case ComputerDifficulty.Hard:
                    return new NimberSolver(SolverConfiguration.HardOpponentConfiguration,
                                            this.mainWindow.HardDatabase);

                case ComputerDifficulty.Insane:
                    return new NimberSolver(SolverConfiguration.InsaneOpponentConfiguration,
                                            this.mainWindow.PerfectAIDatabase);

                default:
                    throw new Exception("Invalid difficulity");
            }
        }

        /// <summary>
        /// Hides both end-of-game overlays, returns to Menu state, and swaps the game canvas for
        /// the setup form; the order of these steps does not matter.
        /// </summary>
        private void GoToMenuButton_Click(object sender, RoutedEventArgs e)
        {
            this.PvPGameEndLayout.Visibility = Visibility.Hidden;
            this.PvCGameEndLayout.Visibility = Visibility.Hidden;

            this.mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.None);

            this.state = ControllerState.Menu;

            this.GameCanvas.Visibility = Visibility.Hidden;
            this.Menu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts a new game with the current menu settings; if StartGame returns early, only the
        /// overlays change here.
        /// </summary>
        private void PlayAgainButton_Click(object sender, RoutedEventArgs e)
        {
            this.PvPGameEndLayout.Visibility = Visibility.Hidden;
            this.PvCGameEndLayout.Visibility = Visibility.Hidden;

            this.StartGame();
        }

        private void StartGame()
        {
            // The position is checked before any state change, so an invalid choice leaves the
            // menu and state untouched.
            Position position = this.GetChosenPosition();

            if (position == null) {
                return;
            }

            // Colours are reordered to first/second mover before building the palette.
            var (firstPlayerColor, secondPlayerColor) = this.GetFirstSecondPlayersColors();

            EdgesPalette edgesPalette = new EdgesPalette
            {
                FirstPlayerColor = firstPlayerColor,
                SecondPlayerColor = secondPlayerColor,
                UniversalEdgeColor = MainWindow.DefaultUniversalEdgeColor
            };

            // Switches to Game state and shows the canvas before the game starts.
            this.mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.Game);

            this.state = ControllerState.Game;

            this.Menu.Visibility = Visibility.Hidden;
            this.GameCanvas.Visibility = Visibility.Visible;

            if (this.opponentIsHuman)
            {
                this.gameController.StartPvPGame(position, edgesPalette);
            }
            else
            {
                NimberSolver solver = this.GetComputerSolver();
                // The third argument is true when Player 2, the computer, moves first.
                this.gameController.StartPvCGame(position, solver, !this.player1Starts, edgesPalette);
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            this.StartGame();
        }
    }
}
