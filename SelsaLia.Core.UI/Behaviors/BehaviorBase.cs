/*
 * Base for the behaviors in this folder: it remembers the element it is attached to and keeps the
 * behavior's BindingContext equal to that element's, so bindings declared on the behavior resolve
 * against the same data as the element.
 */
using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;

            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            ((BindableObject)bindable).BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            ((BindableObject)bindable).BindingContextChanged -= OnBindingContextChanged;
            // Cleared only after the handler is unsubscribed, so the event handler below does not
            // run while it is null.
            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
