/*
 * Provides a base for view models: change notification that can be switched off, FluentValidation
 * against a validator resolved from the Autofac container for the concrete type, and re-evaluation
 * of the CanExecute state of Command properties. The constructor captures the creating thread's
 * synchronization context and id, which ReevaluteCommands uses to send work back to that thread.
 * Validate runs all rules and then, through InternalValidate and RaiseErrorsChanged, rebuilds the
 * per-property Errors map and HasErrors, raising change events. ValidateProperty runs only one
 * property's rules and leaves that state untouched.
 */
using System;
using FluentValidation;
using FluentValidation.Internal;
using FluentValidation.Results;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Autofac;
using SelsaLia.Core.Extensions;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.UI;
using log4net;
using System.ComponentModel;
using ApplicationControl.Core;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keyed by property name; each value holds every failure reported for that property in the
        /// last full validation.
        /// </summary>
        private Dictionary<string, IList<ValidationFailure>> _errors = new Dictionary<string, IList<ValidationFailure>>();
        /// <summary>
        /// Null until the first ReevaluteCommands or GetListOfCommands call fills it by reflection.
        /// </summary>
        private List<Command> _commands;
        private bool _suspendChangeNotification;
        private readonly SynchronizationContext _creationThread;
        private readonly int _creationThreadId;
        private bool _hasErrors = false;
        private IValidator _validator = null;
        private IAdvancedModeIndicator _advancedModeIndicator;

        /// <summary>
        /// This dictionary holds errors based on each property errored
        /// </summary>
        public Dictionary<string, IList<ValidationFailure>> Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is the base object for all the active view models, takes care with common functionality used
        /// in view models.
        /// </summary>
        public BaseViewModel()
        {
            // Instantiate the appropriate Validator according to the type of the current instance
            var validatorType = typeof(IValidator<>).MakeGenericType(GetType());
            // ResolveOptional yields null when no IValidator<T> is registered for the concrete
            // type; Validate then returns null and ValidateProperty returns an empty result.
            _validator = AppContainer.Container.ResolveOptional(validatorType) as IValidator;

            //Initialize property AdvancedModeIndicator with the specific object
            _advancedModeIndicator = AppContainer.Container.Resolve<IAdvancedModeIndicator>();

            // A context is installed when the creating thread has none, so _creationThread is
            // never null and ReevaluteCommands can always Post to it.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            }

            _creationThread = SynchronizationContext.Current;
            _creationThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Indicates if the current ViewModel has errors
        /// </summary>
        public bool HasErrors
        {
            get => _hasErrors;
            set
            {
                _hasErrors = value;
                NotifyPropertyChanged();
            }
        }
        
        public IValidator Validator
        {
            // Replaces the container-resolved validator; later Validate and ValidateProperty calls
            // use the new one.
            set
            {
                _validator = value;
            }
        }

        public IAdvancedModeIndicator AdvancedModeIndicator
        {
            get
            {
                return _advancedModeIndicator;
            }
        }

        protected void RefetchSpeakerSettingsAndRetrieveForm()
        {
            // The refetch is started on the UI thread, and any exception it reports is logged
            // rather than rethrown.
            UiThreadUtil.Invoke(() =>
            {
                new UserSettingsRefetcher()
                        .RefetchSpeakerSettings()
                        .Catch(
                               ( Exception exception ) =>
                               {
                                   _log.Error( "Exception when calling settSvr.getUserSettingsWithClientInfo" , exception );
                               } );
            });
        }

        /// <summary>
        /// Use this method to temporarily disable change notification
        /// </summary>
        public void DisableChangeNotification() => _suspendChangeNotification = true;

        /// <summary>
	    /// Use this method to re-enable change notification
	    /// </summary>
	    public void EnableChangeNotification() => _suspendChangeNotification = false;

        /// <summary>
        /// This method will return all the error messages corresponding to propertyName
        /// </summary>
        /// <param name="propertyName">The name of the view model property</param>
        /// <returns>Error messages</returns>
        public IList<ValidationFailure> GetErrors(string propertyName)
        {
            if (!Errors.ContainsKey(propertyName))
                return null;

            return Errors[propertyName];
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Events dropped while notification is suspended are not replayed when
            // EnableChangeNotification is called.
            if (_suspendChangeNotification)
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void ReevaluteCommands()
        {
            // The command list is built only once; a Command assigned to a property later is
            // picked up only if GetListOfCommands is called again.
            if (_commands == null)
            {
                GetListOfCommands();
            }

            //If the method is triggered from another thread expecting to call all the commands CanExecute method
            if (Thread.CurrentThread.ManagedThreadId != _creationThreadId)
            {
                // When called from another thread, ChangeCanExecute is posted to the captured
                // context instead of running here.
                _creationThread.Post(_ =>
                {
                    _commands.ForEach(c => c.ChangeCanExecute());
                }, null);
            }
            else
            {
                _commands.ForEach(c =>
                {
                    c.ChangeCanExecute();
                });
            }
        }

        public void GetListOfCommands()
        {
            _commands = new List<Command>();
            PropertyInfo[] myPropertyInfo = GetType().GetProperties();
            // Matches only properties declared exactly as Command; properties typed as ICommand or
            // as another command class are not collected, and null values are skipped.
            foreach (PropertyInfo info in myPropertyInfo.Where(p => p.PropertyType == typeof(Command)))
            {
                var value = info.GetValue(this, null);
                if (value is Command command)
                {
                    _commands.Add(command);
                }
            }
        }

        public virtual ValidationResult Validate( bool setHasErrors = true)
        {
            if (_validator == null)
                return null;
            var result = _validator.Validate( new ValidationContext<object>( this ) );
            if (setHasErrors)
            {
                InternalValidate(result);
            }
            return result;
        }

        internal void InternalValidate(ValidationResult result)
        {
            // Reset first; RaiseErrorsChanged recomputes it from the rebuilt map.
            HasErrors = false;

            if ( !result.IsValid )
            {
                Errors.Clear();
                // Each failure gathers all failures that share its property name, so a property
                // with two failures is written twice with the same two-item list.
                foreach ( var item in result.Errors )
                {
                    IList<ValidationFailure> m = result.Errors?.Where( e => e.PropertyName == item.PropertyName ).ToList();
                    Errors[item.PropertyName] = m;
                }
            }
            else
            {
                Errors.Clear();
            }

            RaiseErrorsChanged();
        }

        public virtual ValidationResult ValidateProperty([CallerMemberName]string propertyName = null)
        {
            // only validate the changed property and not all rules
            var vc = new ValidationContext<object>( this , new PropertyChain() , ValidatorOptions.Global.ValidatorSelectors.MemberNameValidatorSelectorFactory( new[] { propertyName } ) );
            // A null validator gives an empty, valid result, and failures for any other property
            // name are filtered out.
            return new ValidationResult(_validator?.Validate(vc)?.Errors.Where(x => x.PropertyName == propertyName) ?? Enumerable.Empty<ValidationFailure>());
        }

        private void RaiseErrorsChanged()
        {
            // True when at least one property has a failure; an empty map yields false.
            HasErrors = Errors.Any(kv => kv.Value != null && kv.Value.Count > 0);
            NotifyPropertyChanged(nameof(Errors));
        }
    }
}
