/*
 * Provides an attached IsSelected flag for views, false by default, that binds two-way so a view
 * can push its selection state back to the bound source.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class TabItemBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.CreateAttached("IsSelected", typeof(bool), typeof(TabItemBehavior), defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay);

        public static bool GetIsSelected(BindableObject view)
        {
            return (bool)view.GetValue(IsSelectedProperty);
        }

        public static void SetIsSelected(BindableObject view, bool value)
        {
            view.SetValue(IsSelectedProperty, value);
        }
    }
}
