/*
 * Attached properties that turn on validation feedback for a view. Setting PropertyName or
 * ValidateEachKeyPress hooks text changes on Entry, ExtendedEntry and ExtendedEditor, which
 * re-validate live through EntryValidationAction. It also hooks binding-context changes, and these
 * subscribe to the view model's PropertyChanged so that a change in HasErrors redraws the
 * ValidationEffect from the errors the view model has stored. AdditionalRightMargin and CenterIcon
 * are copied onto each effect that is created.
 */
using System.Linq;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Validations
{
    public static class ValidationBehavior
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
        "ValidationBehavior", typeof(bool), typeof(ValidationBehavior),
        true, BindingMode.TwoWay, null, null);

        /// <summary>
        /// The view-model property whose errors this view shows. Setting it is what wires the
        /// view's event handlers.
        /// </summary>
        public static readonly BindableProperty PropertyNameProperty = BindableProperty.CreateAttached(
            "ValidationBehavior", typeof(string), typeof(ValidationBehavior), null, BindingMode.TwoWay, null, OnPropertyChanged);

        /// <summary>
        /// Defaults to true, so per-keystroke validation is on unless it is switched off.
        /// </summary>
        public static readonly BindableProperty ValidateEachKeyPressProperty = BindableProperty.Create(
            "ValidationBehavior", typeof(bool), typeof(ValidationBehavior), true, BindingMode.TwoWay, null, OnPropertyChanged);

        /// <summary>
        /// Changing this value, or CenterIcon, rebuilds the effect from the view model's current
        /// errors.
        /// </summary>
        public static readonly BindableProperty AdditionalRightMarginProperty = BindableProperty.Create(
            "AdditionalRightMargin", typeof(int), typeof(ValidationBehavior), 0, BindingMode.TwoWay, null, OnAttachBehaviorChanged);

        public static readonly BindableProperty CenterIconProperty = BindableProperty.Create(
            "CenterIcon", typeof(bool), typeof(ValidationBehavior), false, BindingMode.TwoWay, null, OnAttachBehaviorChanged);

        public static bool GetIsValid(BindableObject view)
        {
            return (bool)view.GetValue(IsValidProperty);
        }

        public static void SetIsValid(BindableObject view, bool value)
        {
            view.SetValue(IsValidProperty, value);
        }

        public static string GetPropertyName(BindableObject view)
        {
            return (string)view.GetValue(PropertyNameProperty);
        }

        public static void SetPropertyName(BindableObject view, string value)
        {
            view.SetValue(PropertyNameProperty, value);
        }

        public static bool GetValidateEachKeyPress(BindableObject view)
        {
            return (bool)view.GetValue(ValidateEachKeyPressProperty);
        }

        public static void SetValidateEachKeyPress(BindableObject view, bool value)
        {
            view.SetValue(ValidateEachKeyPressProperty, value);
        }

        public static int GetAdditionalRightMarginProperty(BindableObject view)
        {
            return (int)view.GetValue(AdditionalRightMarginProperty);
        }

        public static bool GetCenterIconProperty(BindableObject view)
        {
            return (bool)view.GetValue(CenterIconProperty);
        }

        static void OnPropertyChanged(BindableObject view, object oldValue, object newValue)
        {
            var element = view as VisualElement;
            if (element == null)
            {
                return;
            }

            if (element is Entry)
            {
                // Removing the handler before adding it keeps one subscription even when both
                // PropertyName and ValidateEachKeyPress trigger this method. In .NET, removing a
                // handler that is not attached does nothing.
                if (GetValidateEachKeyPress(view))
                {
                    ((Entry)element).TextChanged -= Entry_TextChanged;
                    ((Entry)element).TextChanged += Entry_TextChanged;
                }
                else
                {
                    ((Entry)element).TextChanged -= Entry_TextChanged;
                }
            }
            else if (element is ExtendedEntry)
            {
                if (GetValidateEachKeyPress(view))
                {
                    ((ExtendedEntry)element).TextChanged -= Entry_TextChanged;
                    ((ExtendedEntry)element).TextChanged += Entry_TextChanged;
                }
                else
                {
                    ((ExtendedEntry)element).TextChanged -= Entry_TextChanged;
                }
            }
            else if (element is ExtendedEditor)
            {
                if (GetValidateEachKeyPress(view))
                {
                    ((ExtendedEditor)element).TextChanged -= Entry_TextChanged;
                    ((ExtendedEditor)element).TextChanged += Entry_TextChanged;
                }
                else
                {
                    ((ExtendedEditor)element).TextChanged -= Entry_TextChanged;
                }
            }

            // Any VisualElement gets this hook, even one that is not a text control, so it can
            // still react to the view model's HasErrors.
            element.BindingContextChanged -= Element_BindingContextChanged;
            element.BindingContextChanged += Element_BindingContextChanged;
        }

        /// <summary>
        /// Stores the view model and the exact delegate subscribed to it, so the next context
        /// change can unsubscribe that same delegate instance.
        /// </summary>
        static readonly BindableProperty ViewModelHandlerProperty = BindableProperty.CreateAttached(
            "ViewModelHandler", typeof(System.Tuple<BaseViewModel, System.ComponentModel.PropertyChangedEventHandler>), typeof(ValidationBehavior), null);

        static void Element_BindingContextChanged(object sender, System.EventArgs e)
        {
            var element = sender as VisualElement;
            if (element == null)
            {
                return;
            }

            // Detaching from the previous view model stops its HasErrors changes from redrawing
            // this view after the context has moved on.
            var previous = (System.Tuple<BaseViewModel, System.ComponentModel.PropertyChangedEventHandler>)element.GetValue(ViewModelHandlerProperty);
            if (previous != null)
            {
                previous.Item1.PropertyChanged -= previous.Item2;
                element.ClearValue(ViewModelHandlerProperty);
            }

            var viewModel = element.BindingContext as BaseViewModel;
            if (viewModel == null)
            {
                return;
            }

            // The lambda captures element and viewModel, so it reapplies the effect only for this
            // view, and only when the changed property is HasErrors.
            System.ComponentModel.PropertyChangedEventHandler handler = (s, args) => {
                if (args.PropertyName == nameof(viewModel.HasErrors))
                {
                    OnAttachBehaviorChanged(element, null, null);
                }
            };
            viewModel.PropertyChanged += handler;
            element.SetValue(ViewModelHandlerProperty, System.Tuple.Create(viewModel, handler));
        }

        static void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A fresh action per keystroke; it reads the property name attached to the sending
            // view.
            var validationAction = new EntryValidationAction();
            var view = (View)sender;
            validationAction.PropertyName = ValidationBehavior.GetPropertyName(view);
            validationAction.Invoke(view);
        }

        /// <summary>
        /// oldValue and newValue are ignored, which lets the HasErrors handler call this with
        /// nulls. The effect always comes from the view model's stored errors.
        /// </summary>
        static void OnAttachBehaviorChanged(BindableObject view, object oldValue, object newValue)
        {
            if (view == null || view.BindingContext == null)
            {
                return;
            }

            var viewModel = view.BindingContext as BaseViewModel;
            var element = view as VisualElement;
            if (viewModel == null || element == null)
            {
                return;
            }

            var fieldName = GetPropertyName(view);

            if (viewModel.HasErrors)
            {
                // Only the first stored error for this field is shown, and a null CustomState
                // means Error.
                var errors = viewModel.GetErrors(fieldName);
                if (errors != null && errors.Count > 0)
                {
                    // ToList takes a snapshot, so removing effects does not change the sequence
                    // being enumerated.
                    element.Effects.Where(effect => effect is ValidationEffect).ToList().ForEach(e => element.Effects.Remove(e));
                    var validationFailure = viewModel.GetErrors(fieldName).FirstOrDefault();
                    element.Effects.Add(new ValidationEffect() {
                        Type = validationFailure.CustomState == null ? ValidationType.Error : (ValidationType)validationFailure.CustomState,
                        ValidationMessage = validationFailure.ErrorMessage,
                        AdditionalRightMargin = GetAdditionalRightMarginProperty(view),
                        CenterIcon = GetCenterIconProperty(view)
                    });

                    return;
                }
            }

            // Reached when there are no errors at all or none for this field, so any
            // ValidationEffect is cleared.
            element.Effects.Where(effect => effect is ValidationEffect).ToList().ForEach(e => element.Effects.Remove(e));
        }
    }
}
