/*
 * Loads the custom maps, campaign levels and three nimber databases, builds the screen
 * controllers, and places one button for each in the tabs menu. Only one controller is active at a
 * time. The Redraw, Give up and Save buttons forward their clicks to the active controller, and
 * which of these buttons show is set by ChangeActiveGameListViewMenu. When the window closes, the
 * levels and maps are written back to their files.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GameModel;

namespace UserInterface
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Chooses which of the game buttons are visible; see ChangeActiveGameListViewMenu.
        /// </summary>
        public enum GameListViewMenuType { None, Game, CustomMaps }
        public enum GameButtonEvent { Redraw, GiveUp, Save }

        /// <summary>
        /// The universal edge colour of the default palette.
        /// </summary>
        public static readonly Color DefaultUniversalEdgeColor = Color.FromRgb(49, 87, 126);

        public static readonly EdgesPalette DefaultEdgesPalette = new EdgesPalette
        {
            FirstPlayerColor = Color.FromRgb(229, 57, 53),
            SecondPlayerColor = Color.FromRgb(30, 136, 229),
            UniversalEdgeColor = DefaultUniversalEdgeColor
        };

        /// <summary>
        /// Spots darken with their lives; a dead spot is light gray.
        /// </summary>
        public static readonly VerticesPalette DefaultVerticesPalette = new VerticesPalette
        {
            LivesColors = new[]
            {
                Color.FromRgb(200, 200, 200),
                Color.FromRgb(92, 153, 214),
                Color.FromRgb(49, 87, 126),
                Color.FromRgb(20, 40, 60)
            },
            FocusedColor = Color.FromRgb(255, 167, 38)
        };

        // The files lie beside the program; the default levels ship with it.
        public static readonly string PerfectAIDatabaseFileName = Path.Combine(AppContext.BaseDirectory, "PerfectAIDatabase.txt");
        /// <summary>
        /// All five data files are resolved against the program directory, not the working
        /// directory.
        /// </summary>
        private static readonly string mediumDatabaseFileName = Path.Combine(AppContext.BaseDirectory, "MediumDatabase.txt");
        private static readonly string hardDatabaseFileName = Path.Combine(AppContext.BaseDirectory, "HardDatabase.txt");
        private static readonly string levelsFileName = Path.Combine(AppContext.BaseDirectory, "Levels.json");
        private static readonly string defaultLevelsFileName = Path.Combine(AppContext.BaseDirectory, "DefaultLevels.json");
        private static readonly string mapsFileName = Path.Combine(AppContext.BaseDirectory, "Maps.json");

        public MapsStorage Maps { get; }
        public CampaignLevelsStorage Levels { get; }
        public NimberDatabase MediumDatabase { get; }
        public NimberDatabase HardDatabase { get; }
        public NimberDatabase PerfectAIDatabase { get; }

        private IController activeController;

        public MainWindow()
        {
            // The XAML elements, such as TabsList, exist only after this call, so it has to come
            // first.
            InitializeComponent();

            // The screens read these in their constructors.
            Maps = MapsStorage.LoadStorage(mapsFileName);
            // Both the saved levels file and the default levels file are passed to the loader.
            Levels = CampaignLevelsStorage.LoadStorage(levelsFileName, defaultLevelsFileName);
            MediumDatabase = NimberDatabase.Load(mediumDatabaseFileName);
            HardDatabase = NimberDatabase.Load(hardDatabaseFileName);
            PerfectAIDatabase = NimberDatabase.Load(PerfectAIDatabaseFileName);

            // The order of this array is the order of the tab buttons, and the first controller is
            // the screen shown at start.
            IController[] controllers = { new QuickController(this), new CampaignController(this), new CustomController(this) };
            foreach (IController controller in controllers)
            {
                Button tabButton = new Button { Content = controller.TitleString, Margin = new Thickness(4), Padding = new Thickness(8, 4, 8, 4) };
                // Each loop pass gets its own controller variable, so each button opens its own
                // screen.
                tabButton.Click += (sender, e) => OpenTab(controller);
                TabsList.Children.Add(tabButton);
            }

            // No controller is active yet, so this first switch cannot be refused, and later
            // handlers can rely on activeController being set.
            OpenTab(controllers[0]);
        }

        public void SetTitleText(string title)
        {
            TitleText.Text = title;
        }

        /// <summary>
        /// (null, -1) clears the turn and the lives.
        /// </summary>
        public void SetGameInfo(string info, int livesNumber)
        {
            TurnText.Text = info ?? "";
            // -1 clears the text. Any other count is shown, so 5 gives "Lives: 5" and 0 gives
            // "Lives: 0".
            LivesText.Text = livesNumber == -1 ? "" : "Lives: " + livesNumber;
        }

        public void ChangeActiveGameListViewMenu(GameListViewMenuType type)
        {
            // None hides all three buttons, Game shows Redraw and Give up, and CustomMaps shows
            // Redraw and Save.
            SaveButton.Visibility = type == GameListViewMenuType.CustomMaps ? Visibility.Visible : Visibility.Collapsed;
            RedrawButton.Visibility = type == GameListViewMenuType.None ? Visibility.Collapsed : Visibility.Visible;
            GiveUpButton.Visibility = type == GameListViewMenuType.Game ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OpenTab(IController controller)
        {
            // The menu closes even when the switch below is refused.
            TabsMenu.IsOpen = false;
            // A refusal from the current screen, for example during a game, leaves it shown.
            if (activeController != null && !activeController.TabsCanBeSwapped())
                return;

            activeController = controller;
            ContentHost.Content = controller.Control;
            SetTitleText(controller.TitleString);
            // Opened runs after the content and the title are set, each time the screen is chosen
            // again.
            controller.Opened();
        }

        private void TabsMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (activeController.TabsMenuCanBeOpened())
            {
                // The screens can be listed during a game, but not switched to.
                TabsList.IsEnabled = activeController.TabsCanBeSwapped();
                TabsMenu.IsOpen = true;
            }
        }

        private void RedrawButton_Click(object sender, RoutedEventArgs e)
        {
            // The active controller decides what a redraw means on its screen.
            activeController.GameButton_Clicked(GameButtonEvent.Redraw);
        }

        private void GiveUpButton_Click(object sender, RoutedEventArgs e)
        {
            activeController.GameButton_Clicked(GameButtonEvent.GiveUp);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            activeController.GameButton_Clicked(GameButtonEvent.Save);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only the levels and maps are saved; the nimber databases are not written here.
            Levels.Store(levelsFileName);
            Maps.Store(mapsFileName);
        }
    }
}
