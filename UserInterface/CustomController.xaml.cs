/*
 * Runs the custom-maps tab in two states. In List state it shows the maps held by the main
 * window's storage, previews the selected map on a canvas, deletes maps, and opens a creation
 * form. Confirming the form checks the name and spot count, builds a new Position and switches to
 * Drawing state, where a LocalGameController draws on a separate canvas. The main window's Save
 * and Redraw buttons are routed back here, and Save stores the map and returns to List. The state
 * also picks which button menu the main window shows and whether tabs may be swapped.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GameModel;
using MaterialDesignThemes.Wpf;
using NetworkClasses;
using GameModel.Drawing;

namespace UserInterface
{
    /// <summary>
    /// Interaction logic for CustomController.xaml
    /// </summary>
    public partial class CustomController : UserControl, IController
    {
        // UI -------------------------------------------------------------------------------------------------------------------------------

        public SolidColorBrush DarkBrush { get; } = new SolidColorBrush(Color.FromRgb(49, 87, 126));
        public SolidColorBrush LightBrush { get; } = new SolidColorBrush(Color.FromRgb(92, 153, 214));


        // Variables ------------------------------------------------------------------------------------------------------------------------

        private MainWindow mainWindow;
        private CanvasDrawer mapDisplayDrawer;
        private string newMapName;
        /// <summary>
        /// The Position being drawn. ConfirmButton_Click creates it, and Save stores it under
        /// newMapName.
        /// </summary>
        private Position drawnPosition;
        private ControllerState state;
        private LocalGameController drawingController;

        private MapsStorage maps 
        {
            get
            {
                return mainWindow.Maps;
            }
        }

        /// <summary>
        /// List shows the map list and preview. Drawing hides the list and shows DrawingCanvas
        /// until Save is pressed.
        /// </summary>
        private enum ControllerState
        {
            List,
            Drawing
        }

        // Functions ------------------------------------------------------------------------------------------------------------------------

        public string TitleString
        {
            get
            {
                return "Custom maps";
            }
        }

        public UserControl Control
        {
            get
            {
                return this;
            }
        }

        public CustomController(MainWindow mainWindow)
        {
            InitializeComponent();
            state = ControllerState.List;
            this.mainWindow = mainWindow;

            // The preview drawer and the drawing controller are built once and reused. Selecting a
            // map only changes which position the drawer shows.
            mapDisplayDrawer = new(MapDisplayCanvas, MainWindow.DefaultVerticesPalette, MainWindow.DefaultEdgesPalette);
            drawingController = new(mainWindow, DrawingCanvas);

            UpdateMapList();
        }

        private void UpdateMapList()
        {
            MapsList.Items.Clear();
            
            // Each list item keeps its map's position, so the selection handler can preview it
            // without looking it up in storage again.
            foreach (var item in maps)
            {
                MapsList.Items.Add(new MapItem { Name = item.Name, Position = item.GetPosition() });
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            int selectedIndex = MapsList.SelectedIndex;
            Position positionToView = null;

            // SelectedIndex is -1 when nothing is selected. In that case null is passed to
            // ChangePosition.
            if (selectedIndex != -1)
            {
                positionToView = ((MapItem)MapsList.Items[selectedIndex]).Position;
            }

            mapDisplayDrawer.ChangePosition(positionToView);
            mapDisplayDrawer.Update();
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            ListMenu.IsEnabled = false;
            MapNameTextBox.Text = "";
            SpotsNumberTextBox.Text = "";
            CreateMapMenu.Visibility = Visibility.Visible;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            int selectedIndex = MapsList.SelectedIndex;
            //selection index = -1 if no item is selected
            if (selectedIndex != -1)
            {
                MapItem target = (MapItem)MapsList.Items[selectedIndex];
                // The item is removed from the list and from storage by its name. The checks in
                // ConfirmButton_Click keep names unique.
                MapsList.Items.RemoveAt(selectedIndex);

                maps.RemoveMap(target.Name);
            }
        }


        public void Opened()
        {
            UpdateGameButtons();
            mainWindow.SetGameInfo(null, -1);
        }

        public bool TabsCanBeSwapped()
        {
            return state == ControllerState.List;
        }

        /// <summary> Prevents opening the tabs menu during animation (Handled in MainWindow)</summary>
        /// <returns>true if the menu can be opened</returns>
        public bool TabsMenuCanBeOpened()
        {
            // While drawing, the menu can be opened only when no animation is running.
            return state == ControllerState.List || !drawingController.AnyAnimationInProgress();
        }

        private void UpdateGameButtons()
        {
            switch (state)
            {
                case ControllerState.List:
                    mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.None);
                    break;
                case ControllerState.Drawing:
                    mainWindow.ChangeActiveGameListViewMenu(MainWindow.GameListViewMenuType.CustomMaps);
                    break;
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            string mapName = MapNameTextBox.Text;
            // The checks run in order. The first one that fails sets ErrorLabel and returns, so
            // the form stays open and the state stays List.
            if (mapName.Length == 0)
            {
                ErrorLabel.Content = "Invalid map name";
                return;
            }
            if (maps.ContainsName(mapName))
            {
                ErrorLabel.Content = "Existing map name";
                return;
            }
            // The spot count needs only a non-empty check here. SpotsNumberTextBox_TextChanged
            // already keeps the text either empty or a value from 1 to 20 that int.TryParse
            // accepted, so int.Parse below gets valid input.
            if (SpotsNumberTextBox.Text.Length == 0)
            {
                ErrorLabel.Content = "Insert spots number";
                return;
            }
            ErrorLabel.Content = "";

            // The list is enabled again but hidden just below; it becomes visible again on Save.
            ListMenu.IsEnabled = true;
            CreateMapMenu.Visibility = Visibility.Hidden;
            newMapName = mapName;
            drawnPosition = new Position(int.Parse(SpotsNumberTextBox.Text));
            state = ControllerState.Drawing;
            UpdateGameButtons();
            ListMenu.Visibility = Visibility.Hidden;
            DrawingCanvas.Visibility = Visibility.Visible;
            
            drawingController.StartMapDrawing(drawnPosition);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ListMenu.IsEnabled = true;
            CreateMapMenu.Visibility = Visibility.Hidden;
        }

        private void SpotsNumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clamps the typed value: "0" becomes "1", "35" becomes "20", and "abc" is cleared.
            // Setting Text runs this handler again, and that second run finds a valid value and
            // changes nothing.
            if (SpotsNumberTextBox.Text.Length != 0)
            {
                if (int.TryParse(SpotsNumberTextBox.Text, out int number))
                {
                    if (number < 1)
                    {
                        SpotsNumberTextBox.Text = 1.ToString();
                    }
                    else if(number > 20)
                    {
                        SpotsNumberTextBox.Text = 20.ToString();
                    }
                }
                else
                {
                    SpotsNumberTextBox.Text = "";
                }
            }
        }

        public void GameButton_Clicked(MainWindow.GameButtonEvent buttonEvent)
        {
            // Save and Redraw are ignored while the drawing controller is animating.
            if (!drawingController.AnyAnimationInProgress())
            {
                switch (buttonEvent)
                {
                    case MainWindow.GameButtonEvent.Save:
                        // The new map is added to both storage and the list directly, so the whole
                        // list is not rebuilt.
                        maps.AddMap(drawnPosition, newMapName);
                        MapsList.Items.Add(new MapItem { Name = newMapName, Position = drawnPosition });
                        state = ControllerState.List;
                        UpdateGameButtons();
                        
                        DrawingCanvas.Visibility = Visibility.Hidden;
                        ListMenu.Visibility = Visibility.Visible;

                        break;
                    case MainWindow.GameButtonEvent.Redraw:
                        drawingController.RedrawButton_Click();
                        break;
                }
            }
        }

        private class MapItem
        {
            public string Name { get; set; }
            public Position Position { get; set; }
            /// <summary>
            /// The ListBox shows each item using this ToString, so the displayed text is the map
            /// name.
            /// </summary>
            public override string ToString() => Name;
        }

        // Map preview ------------------------------------------------------------------------------------------------------------------

        private void MapDisplayCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Redraws the preview so it fits the new canvas size.
            mapDisplayDrawer.Update();
        }
    }
}
