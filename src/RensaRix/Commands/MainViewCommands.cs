using System.Windows.Input;
using RensaRix.Views;

namespace RensaRix.Commands
{
    internal class MainViewCommands : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        private Overview OverviewVM;
        public MainViewCommands(Views.Overview overviewVM)
        {
            this.OverviewVM = overviewVM;
        }

        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter)
        {

        }
    }
}
