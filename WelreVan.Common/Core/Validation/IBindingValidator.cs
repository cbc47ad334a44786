/*
 * Contract for a per-view-model validator: it reports overall and per-property validity, raises
 * IsValidChanged when validity changes, asks ValidationRequested handlers for error strings, and
 * can be forced to validate everything.
 */
using System;
using System.Collections.ObjectModel;

namespace WelreVan.Common.Core.Validation
{
    public interface IBindingValidator
    {
        event EventHandler IsValidChanged;

        event ValidationRequestedEventHandler ValidationRequested;

        ViewModelBase ViewModel { get; set; }

        bool SuspendValidation { get; set; }

        bool IsValid { get; }

        void RevalidateProperty(string propertyName);

        bool IsPropertyValid(string propertyName);

        bool ForceValidation();

        bool ForceValidation(out ReadOnlyCollection<string> errors);
    }
}
