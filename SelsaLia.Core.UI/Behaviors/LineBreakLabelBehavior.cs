/*
 * Rewrites a label's text whenever it changes, turning each literal "<LineBreak/>" marker into a
 * newline; the handler is hooked on attach and unhooked on detach.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class LineBreakLabelBehavior : Behavior<Label>
    {
        protected override void OnAttachedTo(Label bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.PropertyChanged += OnElementPropertyChanged;
        }

        protected override void OnDetachingFrom(Label bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.PropertyChanged -= OnElementPropertyChanged;
        }

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Setting Text here raises the event again, but the rewritten text has no markers
            // left, so the second pass changes nothing; null text stays null.
            if (args.PropertyName == Label.TextProperty.PropertyName)
            {
                ((Label)sender).Text = ((Label)sender).Text?.Replace("<LineBreak/>", "\n");
            }
        }
    }
}
