/*
 * Routes mouse clicks and drags on an element's native view to the shared InteractionEffect
 * instances attached to that element. Whenever the element gets a positive size, a MouseClickView
 * covering it is added on top of the native view, replacing any earlier one. That view tells
 * single clicks from double clicks with a timer: a single click is reported only if no second
 * click arrives within the system double-click interval. Each gesture goes to the first shared
 * effect whose MouseAction matches it, and dragging over an element with a Drag effect moves the
 * window.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using Point = System.Drawing.Point;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.InteractionEffect), "InteractionEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    public class InteractionEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var element = Element as VisualElement;
            if ((Control ?? Container) != null && element != null)
            {
                element.SizeChanged += VisualElement_SizeChanged;
            }
        }

        protected override void OnDetached()
        {
            if (Element is VisualElement element)
            {
                element.SizeChanged -= VisualElement_SizeChanged;
            }
            // Also removes the overlay, so the native view stops catching mouse events through it.
            RemoveMouseClickView();
        }


        void VisualElement_SizeChanged(object sender, System.EventArgs e)
        {
            var element = Element as View;
            var section = Control ?? Container;
            // Before layout the element's size is not positive, so no overlay is built until it
            // is.
            if (element.Width > 0 && element.Height > 0)
            {
                // Removing every old overlay first leaves exactly one MouseClickView per native
                // view after each resize, sized to the new bounds.
                RemoveMouseClickView();
                var clickView = new MouseClickView(new CGRect(0, 0, element.Width, element.Height));
                clickView.SetInteractionEffect(element);
                // Added last, so it sits above the existing subviews and receives their mouse
                // events.
                section.AddSubview(clickView);
            }
        }

        void RemoveMouseClickView()
        {
            var section = Control ?? Container;
            foreach (var subview in section.Subviews)
            {
                if (subview is MouseClickView)
                {
                    subview.RemoveFromSuperview();
                }
            }
        }

        /// <summary>
        /// Subview that captures left and right mouse events and turns them into shared interaction
        /// callbacks. The callbacks go to the element passed through SetInteractionEffect.
        /// </summary>
        private class MouseClickView : NSView {

            public MouseClickView(NSCoder coder) { 
            }

            public MouseClickView(CGRect frameRect) : base(frameRect) { 
            }

            /// <summary>
            /// Pending single-click timers. A second click invalidates the matching timer so the
            /// single-click action does not also fire.
            /// </summary>
            NSTimer _doubleClickTimer;
            NSTimer _rightDoubleClickTimer;
            VisualElement _element;
            public void SetInteractionEffect(VisualElement element)
            {
                _element = element;
            }

            public override bool AcceptsFirstMouse(NSEvent theEvent)
            {
                // Returning true lets the click that activates an inactive window also act on this
                // view.
                return true;
            }

            public override void MouseDragged(NSEvent theEvent)
            {

                base.MouseDragged(theEvent);

                var effect = _element.Effects.FirstOrDefault(x => x is Core.UI.InteractionEffect &&
                (x as Core.UI.InteractionEffect).MouseAction == MouseInteractionType.Drag) as Core.UI.InteractionEffect;

                if (effect != null)
                {
                    // The shared effect only acts as a switch here; the window itself follows the
                    // mouse.
                    Window.PerformWindowDrag(theEvent);
                }
            }

            public override void MouseDown(NSEvent theEvent)
            {
                base.MouseDown(theEvent);
                // During a double click, macOS sends MouseDown with ClickCount 1 and then 2. The
                // first schedules onClick after DoubleClickInterval. The second arrives sooner,
                // invalidates that timer and fires onDoubleClick, so only the double click is
                // reported. A third click (ClickCount 3) reports another double click.
                if (theEvent.ClickCount > 1)
                {
                    _doubleClickTimer?.Invalidate();
                    onDoubleClick(theEvent);
                }
                else if (theEvent.ClickCount == 1)
                {
                    // Single clicks are reported only after the double-click interval has passed,
                    // so they lag by that delay.
                    _doubleClickTimer = NSTimer.CreateScheduledTimer(NSEvent.DoubleClickInterval, (obj) =>
                    {
                        onClick(theEvent);
                    });
                }


            }

            void onClick(NSEvent theEvent)
            {
                System.Console.WriteLine("Left Click"+theEvent.ClickCount.ToString());
                // Only the first effect whose MouseAction is LeftClick is notified. Further
                // effects with the same action get nothing.
                var effect = _element.Effects.FirstOrDefault(x => x is Core.UI.InteractionEffect &&
                (x as Core.UI.InteractionEffect).MouseAction == MouseInteractionType.LeftClick) as Core.UI.InteractionEffect;

                if (effect != null)
                {
                    effect.OnInteraction(_element, MouseInteractionType.LeftClick, new Core.UI.InteractionEffect.InteractionEventArgs());
                }
            }

            void onDoubleClick(NSEvent theEvent)
            {
                System.Console.WriteLine("Left Click"+theEvent.ClickCount.ToString());
                var effect = _element.Effects.FirstOrDefault(x => x is Core.UI.InteractionEffect &&
                (x as Core.UI.InteractionEffect).MouseAction == MouseInteractionType.LeftDoubleClick) as Core.UI.InteractionEffect;

                if (effect != null)
                {
                    effect.OnInteraction(_element, MouseInteractionType.LeftDoubleClick, new Core.UI.InteractionEffect.InteractionEventArgs());
                }
            }

            /// <summary>
            /// Uses the same timer scheme as MouseDown, with its own timer so that left and right
            /// clicks never cancel each other.
            /// </summary>
            public override void RightMouseDown(NSEvent theEvent)
            {
                base.RightMouseDown(theEvent);
                if (theEvent.ClickCount > 1)
                {
                    _rightDoubleClickTimer?.Invalidate();
                    onRightDoubleClick(theEvent);
                }
                else if (theEvent.ClickCount == 1)
                {
                    _rightDoubleClickTimer = NSTimer.CreateScheduledTimer(NSEvent.DoubleClickInterval, (obj) =>
                    {
                        onRightClick(theEvent);
                    });
                }
            }

            void onRightClick(NSEvent theEvent)
            {
                System.Console.WriteLine("Right Click"+theEvent.ClickCount.ToString());
                var effect = _element.Effects.FirstOrDefault(x => x is Core.UI.InteractionEffect &&
                (x as Core.UI.InteractionEffect).MouseAction == MouseInteractionType.RightClick) as Core.UI.InteractionEffect;

                if (effect != null)
                {
                    effect.OnInteraction(_element, MouseInteractionType.RightClick, new Core.UI.InteractionEffect.InteractionEventArgs());
                }
            }

            void onRightDoubleClick(NSEvent theEvent)
            {
                System.Console.WriteLine("Right Double Click"+theEvent.ClickCount.ToString());
                var effect = _element.Effects.FirstOrDefault(x => x is Core.UI.InteractionEffect &&
                (x as Core.UI.InteractionEffect).MouseAction == MouseInteractionType.RightDoubleClick) as Core.UI.InteractionEffect;

                if (effect != null)
                {
                    effect.OnInteraction(_element, MouseInteractionType.RightDoubleClick, new Core.UI.InteractionEffect.InteractionEventArgs());
                }
            }
        }
    }
}
