using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using WelreVan.Common.Core.Validation;

namespace WelreVan.Common.Core
{
    /// <summary>
    /// The base object for all observable objects (NotifyPropertyChanged) in the application.
    /// Encapsulates Property Validation support for any derived class.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private List<GenericCommand> _commands;
        private bool _suspendChangeNotification;
        readonly SynchronizationContext _creationThread;
        private readonly int _creationThreadId;

        /// <summary>
        /// The binding validator
        /// </summary>
        public IBindingValidator BindingValidator { get; }

        /// <summary>
        /// Gets a value indicating whether the instance is in a valid state
        /// </summary>
        public bool IsValid => BindingValidator == null || BindingValidator.IsValid;

        /// <summary>
        /// Default constructor without building a validator. Only used if your derived class does not require any
        /// property validation, otherwise use the constructor that accepts a
        /// <see cref="IBindingValidator"/>
        /// </summary>
        protected ViewModelBase()
        {
            // Installs a default context when none exists, so _creationThread is never null.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            }
            _creationThread = SynchronizationContext.Current;
            // Lets ReevaluteCommands detect calls from other threads.
            _creationThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Constructs an instance of this class with an <see cref="IBindingValidator"/>. If your class
        /// doesn't require any property validation, use the parameterless constructor instead.
        /// </summary>
        /// <param name="bindingValidator"></param>
        protected ViewModelBase(IBindingValidator bindingValidator) : this()
        {
            // Without a validator, IsValid is always true.
            if (bindingValidator == null)
            {
                return;
            }
            BindingValidator = bindingValidator;
            BindingValidator.IsValidChanged += BindingValidator_IsValidChanged;
            // Because of the IsValidChanged subscription, each validity change refreshes command
            // states.
            BindingValidator.ViewModel = this;
        }

        private void BindingValidator_IsValidChanged(object sender, System.EventArgs eventArgs)
        {
            ReevaluteCommands();
        }

        /// <summary>
        /// While suspended, OnPropertyChanged raises nothing and refreshes no commands.
        /// </summary>
        public void DisableChangeNotification()
        {
            _suspendChangeNotification = true;
        }

        public void EnableChangeNotification()
        {
            _suspendChangeNotification = false;
        }

        #region notify property changed

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (_suspendChangeNotification)
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            // The command list is built on the first notification and never rebuilt, so commands
            // assigned to properties later are not refreshed.
            if (_commands == null)
            {
                GetListOfCommands();
            }

            ReevaluteCommands();
        }

        public void ReevaluteCommands()
        {
            // Calls from another thread are posted to the creation context, so CanExecuteChanged
            // is raised from there.
            if (Thread.CurrentThread.ManagedThreadId != _creationThreadId)
            {
                _creationThread.Post(_ => _commands?.ForEach(c => c.TriggerCanExecuteReevaluation()), null);
                return;
            }

            // Stays null until the first property change, so nothing is refreshed before then.
            _commands?.ForEach(c => c.TriggerCanExecuteReevaluation());
        }

        private void GetListOfCommands()
        {
            _commands = new List<GenericCommand>();
            foreach (var p in GetType().GetProperties())
            {
                // Only properties declared exactly as GenericCommand are collected, and null
                // values are skipped.
                if (p.PropertyType == typeof(GenericCommand))
                {
                    if (p.GetValue(this, null) is GenericCommand command)
                    {
                        _commands.Add(command);
                    }
                }
            }
        }

        #endregion // notify property changed
    }
}
