/*
 * Adds mouse-hover handling to views. Setting ObserveMouseOver to true adds a MouseOverEffect
 * whose events go through SetIsMouseOver. SetIsMouseOver stores IsMouseOver and, on layouts, shows
 * or hides one named child and switches another between start and centre alignment. Those layout
 * changes happen only when the value is written through SetIsMouseOver, since the property has no
 * change callback of its own. Separately, a MouseAction set on the behavior before it is attached
 * adds an InteractionEffect of that kind.
 */
using System;
using System.Linq;
using System.Windows.Input;
using SelsaLia.Core.UI.Effects;
using WelreVan.Common;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class ElementBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty ObserveMouseOverProperty =
            BindableProperty.CreateAttached("ObserveMouseOver", typeof(bool), typeof(ElementBehavior), false, BindingMode.OneWay, null, OnObserveMouseOverChanged);

        /// <summary>
        /// Defaults to two-way binding, so a bound source property receives the hover state written
        /// by SetIsMouseOver.
        /// </summary>
        public static readonly BindableProperty IsMouseOverProperty =
            BindableProperty.CreateAttached("IsMouseOver", typeof(bool), typeof(ElementBehavior), false, BindingMode.TwoWay, null, null);

        /// <summary>
        /// Holds a name looked up with FindByName in the layout; that element is shown while the
        /// layout reports mouse-over and hidden when it reports leaving.
        /// </summary>
        public static readonly BindableProperty HideOnMouseLeaveProperty =
            BindableProperty.CreateAttached("HideOnMouseLeave", typeof(string), typeof(ElementBehavior), null, BindingMode.OneWay, null, null);

        /// <summary>
        /// Names an element aligned to Start while the mouse is over the layout and centred
        /// otherwise.
        /// </summary>
        public static readonly BindableProperty AdjustOnMouseEnterLeaveProperty =
            BindableProperty.CreateAttached("AdjustOnMouseEnterLeave", typeof(string), typeof(ElementBehavior), null, BindingMode.OneWay, null, null);


        /// <summary>
        /// Unlike the attached properties above, this and the next two are ordinary properties of
        /// the behavior instance.
        /// </summary>
        public static readonly BindableProperty MouseActionProperty =
            BindableProperty.Create( nameof(MouseAction), typeof(MouseInteractionType?), typeof(ElementBehavior), null, BindingMode.OneWay, null, OnMouseActionChanged, null, null, null);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ElementBehavior), null, BindingMode.OneWay, null, null, null, null, null);


        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ElementBehavior), null, BindingMode.OneWay, null, null, null,null, null);

        private static void OnMouseActionChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // Read once here; OnMouseActionChanged does nothing, so a MouseAction assigned after
            // attaching adds no effect.
            if (MouseAction != null)
            {
                bindable.Effects.Add(new InteractionEffect { MouseAction = (MouseInteractionType)MouseAction });
            }
        }

        public MouseInteractionType? MouseAction
        {
            get { return (MouseInteractionType?)GetValue(MouseActionProperty); }
            set
            {
                SetValue(MouseActionProperty, value);
            }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty);}
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty);}
            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        private static void OnObserveMouseOverChanged(BindableObject bindable, object oldValue, object newValue)
        {
            View view = bindable as View;
            // The type check keeps repeated true values from stacking a second MouseOverEffect;
            // when the target is not a View, view is null and no effect is added to or removed
            // from anything.
            if (GetObserveMouseOver(bindable))
            {
                var effect = view?.Effects.FirstOrDefault(x => x is MouseOverEffect);
                if (effect != null) return;

                var mouseOverEffects = new MouseOverEffect(bindable);
                mouseOverEffects.MouseOver += MouseOverEffect_MouseOver;
                view?.Effects.Add(mouseOverEffects);
            }
            else
            {
                var effect = view?.Effects.FirstOrDefault(x => x is MouseOverEffect);
                if (effect != null)
                {
                    view?.Effects.Remove(effect);
                }
            }
        }

        public static bool GetObserveMouseOver(BindableObject view)
        {
            return (bool)view.GetValue(ObserveMouseOverProperty);
        }

        public static void SetObserveMouseOver(BindableObject view, bool value)
        {
            view.SetValue(ObserveMouseOverProperty, value);
        }
        public static bool GetIsMouseOver(BindableObject view)
        {
            return (bool)view.GetValue(IsMouseOverProperty);
        }

        /// <summary>
        /// The property is stored first, then the layout side effects run; for a non-layout view
        /// only the value is stored.
        /// </summary>
        public static void SetIsMouseOver(BindableObject view, bool value)
        {
            view.SetValue(IsMouseOverProperty, value);
            if (view is Layout)
            {
                var layout = view as Layout;
                string viewName = GetHideOnMouseLeave(view);

                // Example: with HideOnMouseLeave set to "Actions", a true value makes the child
                // named Actions visible and false hides it; a name with no match is skipped.
                if (viewName != null)
                {
                    var element = layout.FindByName<View>(viewName);

                    if (element != null)
                    {
                        element.IsVisible = value;

                        // When shown, a child that is itself a layout is laid out again and each
                        // of its direct SKCanvasView children is invalidated so it repaints;
                        // canvases nested deeper are not touched.
                        if (value)
                        {
                            var container = element as Layout;

                            if (container != null)
                            {
                                container.ForceLayout();
                                foreach (var child in container.Children)
                                {
                                    var canvas = child as SKCanvasView;

                                    if (canvas != null)
                                        canvas.InvalidateSurface();
                                }
                            }
                        }
                    }
                }

                string adjustViewName = GetAdjustOnMouseEnterLeave(view);

                // Unlike the name above, a blank or whitespace-only name is skipped here as well
                // as null.
                if (!string.IsNullOrWhiteSpace(adjustViewName))
                {
                    var adjustElement = layout.FindByName<View>(adjustViewName);

                    if (adjustElement != null)
                    {
                        if (value)
                        {
                            adjustElement.HorizontalOptions = LayoutOptions.Start;
                        }
                        else
                        {
                            adjustElement.HorizontalOptions = LayoutOptions.Center;
                        }
                    }
                }
            }
        }

        public static string GetHideOnMouseLeave(BindableObject view)
        {
            return (string)view.GetValue(HideOnMouseLeaveProperty);
        }

        public static void SetHideOnMouseLeave(BindableObject view, string value)
        {
            view.SetValue(HideOnMouseLeaveProperty, value);
        }

        public static string GetAdjustOnMouseEnterLeave(BindableObject view)
        {
            return (string)view.GetValue(AdjustOnMouseEnterLeaveProperty);
        }

        public static void SetAdjustOnMouseEnterLeave(BindableObject view, string value)
        {
            view.SetValue(AdjustOnMouseEnterLeaveProperty, value);
        }


        /// <summary>
        /// Handler attached to each MouseOverEffect; it forwards the effect's boolean to
        /// SetIsMouseOver so the layout side effects run, and ignores senders that are not
        /// BindableObjects.
        /// </summary>
        private static void MouseOverEffect_MouseOver(object sender, EventArgs<bool> e)
        {
            var bindable = sender as BindableObject;

            if (bindable != null)
            {
                SetIsMouseOver(bindable, e.Value);
            }
        }
    }
}
