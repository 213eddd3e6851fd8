using System;

namespace SampleApp.ViewModels.Commands
{
    /// <summary>
    /// A command for the views' buttons and menu entries that runs an action of a view model.
    /// </summary>
    public class RelayCommand : System.Windows.Input.ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
