using System.Windows.Controls;

namespace UserInterface
{
    /// <summary>
    /// A screen of the main window, listed in its tabs menu by TitleString.
    /// </summary>
    public interface IController
    {
        string TitleString { get; }

        UserControl Control { get; }

        /// <summary>
        /// Called each time the main window switches to this screen.
        /// </summary>
        void Opened();

        bool TabsCanBeSwapped();

        bool TabsMenuCanBeOpened();

        void GameButton_Clicked(MainWindow.GameButtonEvent buttonEvent);
    }
}
