/*
 * Shows the delete button for a macro group only when the group may be removed. The button is
 * hidden for inherited groups. It is also hidden for the group whose display form matches a
 * localized reserved name built from the current user's name.
 */
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.UI.Element;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class DeleteGroupButtonBehavior : BehaviorBase<SkiaSharpButton>
    {
        public static readonly BindableProperty MacroGroupProperty =
BindableProperty.CreateAttached(nameof(MacroGroup), typeof(MacroGroup), typeof(AvailabilityBehavior), null, propertyChanged: OnMacroGroupChanged);


        private static void OnMacroGroupChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MacroGroup macroGroup = GetMacroGroup(bindable);
            
            // A null group leaves the button's visibility as it was.
            if (macroGroup != null)
            {
                var isVisible = !macroGroup.IsInherited && macroGroup.DisplayForm != ReservedGroupName;
                SetIsVisible(bindable, isVisible);
            }
        }

        private static string ReservedGroupName
        {
            get
            {
                // The localized text is used as a format string with the user's name as its
                // argument; without user settings the result is empty, so then only a group with
                // an empty display form is treated as reserved.
                var str = Localization.Get("Macros.Main.Group.ReservedName");
                IUserSettings userSettings = CommonResourceProvider.Instance.GetBundle().UserSettings;

                return userSettings == null ? string.Empty : string.Format(str, userSettings.name);
            }
        }

        private static void SetIsVisible(BindableObject bindable, bool value)
        {
            var btn = bindable as SkiaSharpButton;

            if (btn != null)
            {
                btn.IsVisible = value;
            }
        }

        public static void SetMacroGroup(BindableObject view, MacroGroup value)
        {
            view.SetValue(MacroGroupProperty, value);
        }

        public static MacroGroup GetMacroGroup(BindableObject view)
        {
            return (MacroGroup)view.GetValue(MacroGroupProperty);
        }
    }
}
