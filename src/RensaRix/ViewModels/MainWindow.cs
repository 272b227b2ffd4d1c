/*
 * View-model container for the main window, with no members beyond its base.
 */
using System.Windows;

namespace RensaRix.ViewModels
{
    internal class MainWindow : SwitchableViewContainer
    {
        public MainWindow()
        {

        }
    }
}
