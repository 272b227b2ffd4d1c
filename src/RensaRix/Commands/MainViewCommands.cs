/*
 * A command that stores the Overview view given to its constructor, always reports itself
 * executable, and has an empty Execute body.
 */
using System.Windows.Input;
using RensaRix.Views;

namespace RensaRix.Commands
{
    internal class MainViewCommands : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        private Overview OverviewView;
        public MainViewCommands(Views.Overview overviewView)
        {
            this.OverviewView = overviewView;
        }

        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter)
        {

        }
    }
}
