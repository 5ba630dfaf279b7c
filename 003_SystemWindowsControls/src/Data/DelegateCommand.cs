using System.Windows.Input;

namespace System.Windows.Controls.Data
{
    /// <summary>
    /// An ICommand made from an execute action and a can-execute function.
    /// </summary>
    /// <typeparam name="T">Type of the command parameter.</typeparam>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeAction;
        private readonly Func<T, bool> canExecuteFunc;
        private bool? lastCanExecute;

        /// <summary>
        /// DelegateCommand constructor
        /// </summary>
        /// <param name="executeAction">Action run by Execute.</param>
        /// <param name="canExecuteFunc">Function answering CanExecute.</param>
        public DelegateCommand(Action<T> executeAction, Func<T, bool> canExecuteFunc)
        {
            this.executeAction = executeAction;
            this.canExecuteFunc = canExecuteFunc;
        }

        /// <summary>
        /// Occurs when the answer of CanExecute changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Answers whether the command can run. The controls call it after each change so that the
        /// buttons bound to the command follow: CanExecuteChanged is raised when the answer differs
        /// from the previous one.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <returns><c>true</c> if the command can run; otherwise, <c>false</c>.</returns>
        public bool CanExecute(object parameter)
        {
            bool canExecute = canExecuteFunc((T)parameter);
            if (lastCanExecute != canExecute)
            {
                lastCanExecute = canExecute;
                if (CanExecuteChanged != null)
                    CanExecuteChanged(this, EventArgs.Empty);
            }
            return canExecute;
        }

        /// <summary>
        /// Runs the command.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public void Execute(object parameter)
        {
            executeAction((T)parameter);
        }
    }
}
