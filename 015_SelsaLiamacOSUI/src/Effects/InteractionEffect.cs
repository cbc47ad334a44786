/*
 * Turns mouse clicks, double clicks and drags on an element into calls on the shared
 * InteractionEffect instances attached to it. On attach the effect listens for size changes; each
 * change to a positive size replaces a MouseClickView overlay covering the element, and that
 * overlay receives the mouse events. A single click is held back by a timer for the system
 * double-click interval; a second click within that interval cancels the timer and reports a
 * double click instead. For each gesture, the overlay looks for an effect whose MouseAction
 * matches and calls its OnInteraction.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;
using Xamarin.Forms.Platform.MacOS;
using Effect = Xamarin.Forms.Effect;
using ObjCRuntime;
using View = Xamarin.Forms.View;
using Xamarin.Forms;

namespace SelsaLia.macOS.UI.Effects
{
    public class InteractionEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var visualElement = Element as VisualElement;
            // Size tracking is set up only when a native view exists to host the overlay.
            if ((Control ?? Container) != null)
            {
                if (visualElement != null)
                {
                    visualElement.SizeChanged += VisualElement_SizeChanged;
                }
            }
        }

        protected override void OnDetached()
        {
            if (Element is VisualElement visualElement)
            {
                visualElement.SizeChanged -= VisualElement_SizeChanged;
            }
            RemoveMouseClickView();
        }

        void VisualElement_SizeChanged(object sender, EventArgs e)
        {
            View view = Element as View;
            var control = Control ?? Container;
            // A zero width or height, as before the first layout, would give an overlay that
            // cannot be hit, so none is added.
            if (view.Width > 0 && view.Height > 0 )
            {
                // Removing first keeps a single overlay. Resizing from 100x40 to 200x40 drops the
                // 100x40 view and adds a 200x40 one at origin 0,0.
                RemoveMouseClickView();
                var mouseView = new MouseClickView(new CGRect(0, 0, view.Width, view.Height));
                mouseView.SetInteractionEffect(view);
                control.AddSubview(mouseView);
            }
        }

        void RemoveMouseClickView()
        {
            var control = Control ?? Container;
            // Only overlays of the nested MouseClickView type are removed; other subviews of the
            // control stay.
            foreach (var subView in control.Subviews)
            {
                if (subView is MouseClickView)
                {
                    subView.RemoveFromSuperview();
                }
            }
        }

        class MouseClickView : NSView
        {
            /// <summary>
            /// These hold the pending single-click timer for each button, so that a following
            /// double click can cancel it.
            /// </summary>
            NSTimer _doubleClickTimer;
            NSTimer _rightDoubleClickTimer;
            Xamarin.Forms.VisualElement _element;

            public MouseClickView(NSCoder coder)
            {

            }

            public MouseClickView(CGRect frameRect) : base(frameRect)
            {

            }

            /// <summary>
            /// Must be called before the view receives events, because every handler reads the
            /// element's effects through this field.
            /// </summary>
            public void SetInteractionEffect(Xamarin.Forms.VisualElement element)
            {
                _element = element;
            }

            /// <summary>
            /// Returning true lets the first click on an inactive window reach the overlay instead
            /// of only activating the window.
            /// </summary>
            public override bool AcceptsFirstMouse(NSEvent theEvent)
            {
                return true;
            }

            public override void MouseDragged(NSEvent theEvent)
            {
                base.MouseDragged(theEvent);
                // A drag moves the whole window only when a Move interaction is attached.
                var moveEffect = _element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.InteractionEffect && ((SelsaLia.Core.UI.InteractionEffect)x).MouseAction == SelsaLia.Core.UI.MouseInteractionType.Move);
                if (moveEffect != null)
                {
                    //If the effect is there, kick off the move
                    Window.PerformWindowDrag(theEvent);
                }
            }

            public override void MouseDown(NSEvent theEvent)
            {
                base.MouseDown(theEvent);
                // ClickCount grows for rapid presses. The first press schedules onClick after the
                // double-click interval; a second press within it cancels that timer and fires
                // onDoubleClick, so a double click produces no single click.
                if (theEvent.ClickCount > 1)
                {
                    _doubleClickTimer?.Invalidate();
                    onDoubleClick(theEvent);
                }
                else if (theEvent.ClickCount == 1)
                {
                    _doubleClickTimer = NSTimer.CreateScheduledTimer(NSEvent.DoubleClickInterval, (NSTimer obj) =>
                    {
                        onClick(theEvent);
                    });
                }
            }

            void onClick(NSEvent theEvent)
            {
                Console.WriteLine("Left Click" + theEvent.ClickCount.ToString());

                // Only the first effect with a matching action is invoked; any others with the
                // same action are ignored.
                var interactionEffect = _element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.InteractionEffect && ((SelsaLia.Core.UI.InteractionEffect)x).MouseAction == SelsaLia.Core.UI.MouseInteractionType.LeftClick);

                if (interactionEffect != null)
                {
                    ((SelsaLia.Core.UI.InteractionEffect)interactionEffect).OnInteraction(_element, SelsaLia.Core.UI.MouseInteractionType.LeftClick, new SelsaLia.Core.UI.InteractionEffect.InteractionEventArgs());
                }
            }

            void onDoubleClick(NSEvent theEvent)
            {
                Console.WriteLine("Left Click" + theEvent.ClickCount.ToString());

                var interactionEffect = _element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.InteractionEffect && ((SelsaLia.Core.UI.InteractionEffect)x).MouseAction == SelsaLia.Core.UI.MouseInteractionType.LeftDoubleClick);

                if (interactionEffect != null)
                {
                    ((SelsaLia.Core.UI.InteractionEffect)interactionEffect).OnInteraction(_element, SelsaLia.Core.UI.MouseInteractionType.LeftDoubleClick, new SelsaLia.Core.UI.InteractionEffect.InteractionEventArgs());
                }
            }

            /// <summary>
            /// Mirrors MouseDown for the right button. It uses its own timer, so left and right
            /// clicks do not cancel each other.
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
                    _rightDoubleClickTimer = NSTimer.CreateScheduledTimer(NSEvent.DoubleClickInterval, (NSTimer obj) =>
                    {
                        onRightClick(theEvent);
                    });
                }
            }

            void onRightClick(NSEvent theEvent)
            {
                Console.WriteLine("Right Click" + theEvent.ClickCount.ToString());

                var interactionEffect = _element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.InteractionEffect && ((SelsaLia.Core.UI.InteractionEffect)x).MouseAction == SelsaLia.Core.UI.MouseInteractionType.RightClick);

                if (interactionEffect != null)
                {
                    ((SelsaLia.Core.UI.InteractionEffect)interactionEffect).OnInteraction(_element, SelsaLia.Core.UI.MouseInteractionType.RightClick, new SelsaLia.Core.UI.InteractionEffect.InteractionEventArgs());
                }
            }

            void onRightDoubleClick(NSEvent theEvent)
            {
                Console.WriteLine("Right Double Click" + theEvent.ClickCount.ToString());

                var interactionEffect = _element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.InteractionEffect && ((SelsaLia.Core.UI.InteractionEffect)x).MouseAction == SelsaLia.Core.UI.MouseInteractionType.RightDoubleClick);

                if (interactionEffect != null)
                {
                    ((SelsaLia.Core.UI.InteractionEffect)interactionEffect).OnInteraction(_element, SelsaLia.Core.UI.MouseInteractionType.RightDoubleClick, new SelsaLia.Core.UI.InteractionEffect.InteractionEventArgs());
                }
            }
        }
    }
}
