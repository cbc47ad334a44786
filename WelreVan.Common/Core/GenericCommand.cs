using System;
using System.ComponentModel;
using System.Windows.Input;

namespace WelreVan.Common.Core
{
    /// <summary>
    ///   generic command class that wraps delegates
    /// </summary>
    public class GenericCommand : ICommand
    {
        private readonly Action<object> _execute;
        private Predicate<object> _canExecute;
        /// <summary>
        /// When this has a value it overrides the predicate; null falls back to the predicate.
        /// </summary>
        bool? _staticCanExecute = null;

        public event EventHandler<CancelEventArgs<object>> Executing;
        public event EventHandler<EventArgs<object>> Executed;

        /// <summary>
        ///   constructor
        /// </summary>
        public GenericCommand()
            : this(null, null)
        {
        }

        /// <summary>
        ///   constructor
        /// </summary>
        /// <param name="onExecuteMethod">  executed method</param>
        /// <param name="onCanExecuteMethod">can get executed method</param>
        public GenericCommand(Action<object> onExecuteMethod, Predicate<object> onCanExecuteMethod = null)
        {
            _execute = onExecuteMethod;
            _canExecute = onCanExecuteMethod;
        }

        public virtual event EventHandler CanExecuteChanged;

        public virtual void TriggerCanExecuteReevaluation()
        {
            // Exceptions from CanExecuteChanged handlers are swallowed, so one failing subscriber
            // cannot end Execute or a refresh loop.
            try
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
            }
        }

        #region ICommand Members

        /// <summary>
        ///   can command execute?
        /// </summary>
        /// <param name="parameter">param</param>
        /// <returns>true if it can be executed, false otherwise</returns>
        public bool CanExecute(object parameter)
        {
            if (_staticCanExecute.HasValue)
            {
                return _staticCanExecute.Value;
            }

            // With no predicate the command can always execute.
            return _canExecute == null || _canExecute.Invoke(parameter);
        }

        /// <summary>
        /// Pass null to return to predicate-based evaluation.
        /// </summary>
        public void SetCanExecute(bool? value)
        {
            _staticCanExecute = value;
        }

        /// <summary>
        /// sets the can execute predicate used to check if execute method can be called
        /// </summary>
        /// <param name="predicate">the can execute predicate</param>
        public void SetCanExecute(Predicate<object> predicate)
        {
            _canExecute = predicate;
        }

        /// <summary>
        ///   execute command
        /// </summary>
        /// <param name="parameter">param</param>
        public void Execute(object parameter)
        {
            // Execute can be called directly, not only through a bound control, so the guard is
            // repeated here.
            if (CanExecute(parameter) == false)
            {
                return;
            }

            try
            {
                // The cancel args are built only when a handler exists; setting Cancel skips both
                // the delegate and Executed.
                if (Executing != null)
                {
                    var cancelArgs = new CancelEventArgs<object>(parameter);
                    Executing(this, cancelArgs);
                    if (cancelArgs.Cancel)
                    {
                        return;
                    }
                }

                // A null delegate leaves only the events and the refresh.
                _execute?.Invoke(parameter);

                Executed?.Invoke(this, new EventArgs<object>(parameter));
            }
            finally
            {
                // Runs even when cancelled or when the delegate throws, so bound controls query
                // CanExecute again.
                TriggerCanExecuteReevaluation();
            }
        }

        #endregion ICommand Members
    }
}
