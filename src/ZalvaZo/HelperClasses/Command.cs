using System;
using System.Windows.Input;

namespace ZalvaZo.HelperClasses
{
    /// <summary>
    /// CanExecute is always true and CanExecuteChanged never fires, so bound controls stay enabled.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public Command(Action<object> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
