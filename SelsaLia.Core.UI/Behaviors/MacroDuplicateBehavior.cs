/*
 * Attaches a macro group, a macro, the main macros view model and a last-build timestamp to an
 * image, and recomputes the image's duplicate indicator whenever any of them changes. Every change
 * runs the same handler, which reads the three model values back from the element, asks
 * MacroDuplicateConverter for a visibility flag and a message, and applies them as the image's
 * visibility and tooltip. Bindings may set the properties in any order, so the handler waits until
 * the view model and at least one of macro or group are present.
 */
using System;
using SelsaLia.Core.Macros;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class MacroDuplicateBehavior : BehaviorBase<Image>
    {
        public static readonly BindableProperty MacroGroupProperty =
            BindableProperty.CreateAttached("MacroGroup", typeof(MacroGroupModel), typeof(MacroDuplicateBehavior), null,
                propertyChanged: OnLastBuildChanged);

        public static readonly BindableProperty MacroProperty = BindableProperty.CreateAttached("Macro",
            typeof(MacroModel), typeof(MacroDuplicateBehavior), null, propertyChanged: OnLastBuildChanged);

        public static readonly BindableProperty MainMacrosViewModelProperty =
            BindableProperty.CreateAttached("MainMacrosViewModel", typeof(MainMacrosViewModel),
                typeof(MacroDuplicateBehavior), null, propertyChanged: OnLastBuildChanged);

        /// <summary>
        /// The handler never reads LastBuild; setting it to a new timestamp only triggers a fresh
        /// evaluation.
        /// </summary>
        public static readonly BindableProperty LastBuildProperty =
            BindableProperty.CreateAttached("LastBuild", typeof(DateTime), typeof(MacroDuplicateBehavior),
                DateTime.MinValue, propertyChanged: OnLastBuildChanged);

        public static void SetMacroGroup(BindableObject view, MacroGroupModel value)
        {
            view.SetValue(MacroGroupProperty, value);
        }

        public static MacroGroupModel GetMacroGroup(BindableObject view)
        {
            return (MacroGroupModel)view.GetValue(MacroGroupProperty);
        }

        public static void SetMacro(BindableObject view, MacroModel value)
        {
            view.SetValue(MacroProperty, value);
        }

        public static MacroModel GetMacro(BindableObject view)
        {
            return (MacroModel)view.GetValue(MacroProperty);
        }

        public static void SetMainMacrosViewModel(BindableObject view, MainMacrosViewModel value)
        {
            view.SetValue(MainMacrosViewModelProperty, value);
        }

        public static MainMacrosViewModel GetMainMacrosViewModel(BindableObject view)
        {
            return (MainMacrosViewModel)view.GetValue(MainMacrosViewModelProperty);
        }

        static void OnLastBuildChanged(BindableObject bindable, object oldValue, object newValue)
        {
            MacroGroupModel group = GetMacroGroup(bindable);
            MacroModel macro = GetMacro(bindable);
            MainMacrosViewModel mainMacrosViewModel = GetMainMacrosViewModel(bindable);
            // A macro alone or a group alone is enough, but nothing is shown until the view model
            // is set.
            if (mainMacrosViewModel != null && (macro != null || group != null))
            {
                MacroDuplicateConverter converter = new MacroDuplicateConverter();
                // The same converter is called twice, and the target type picks a bool for
                // visibility or a string for the tooltip; macro?.Macro passes null when only a
                // group is set.
                bool isVisible = (bool)converter.Convert(macro?.Macro, mainMacrosViewModel, group, typeof(bool));
                string message = (string)converter.Convert(macro?.Macro, mainMacrosViewModel, group, typeof(string));
                // The properties can be attached to any bindable object, but only images are
                // updated.
                Image image = bindable as Image;
                if (image != null)
                {
                    image.IsVisible = isVisible;
                    ToolTipBehavior.SetIsEnabled(image, true);
                    ToolTipBehavior.SetMessage(image, message);
                }
            }
        }

        /// <summary>
        /// These accessors read and write LastBuild despite their names.
        /// </summary>
        public static void SetDateTime(BindableObject view, DateTime value)
        {
            view.SetValue(LastBuildProperty, value);
        }

        public static DateTime GetDateTime(BindableObject view)
        {
            return (DateTime)view.GetValue(LastBuildProperty);
        }
    }
}
