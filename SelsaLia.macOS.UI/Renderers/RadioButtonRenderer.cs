/*
 * Shows a RadioButton element as an AppKit radio-style NSButton with an empty title and keeps the
 * two in step. A click on the native button writes its On/Off state into the element's IsChecked
 * property. A change to IsChecked, or a new renderer, pushes the element's value back onto the
 * button. The native control is created once and reused across element changes. Dispose unhooks
 * the click handler a single time.
 */
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using System.ComponentModel;
using System;
using AppKit;
using RadioButton = SelsaLia.Core.UI.Element.RadioButton;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.RadioButton), typeof(SelsaLia.macOS.UI.Renderers.RadioButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class RadioButtonRenderer : ViewRenderer<RadioButton, NSButton>
    {
        /// <summary>
        /// Guards Dispose so the Activated handler is removed at most once.
        /// </summary>
        bool _disposed;

        IElementController ElementController => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<RadioButton> e)
        {
            if (e.NewElement != null)
            {
                // The NSButton is built only when no control exists yet, so a later element reuses
                // it.
                if (Control == null)
                {
                    SetNativeControl(new NSButton()
                    {
                        AllowsMixedState = false,
                        Title = string.Empty
                    });
                    // Radio type makes the button show a circular indicator that clicks turn On.
                    Control.SetButtonType(NSButtonType.Radio);
                    Control.Activated += OnControlActivated;
                }

                // The button is set from IsChecked before the base call, so it shows the element's
                // state straight away.
                UpdateState();
            }

            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // "Renderer" fires when the renderer is attached, so the button is resynced then too.
            if (e.PropertyName == "Renderer" ||
                e.PropertyName == RadioButton.IsCheckedProperty.PropertyName)
            {
                UpdateState();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                if (Control != null)
                {
                    Control.Activated -= OnControlActivated;
                }
            }

            base.Dispose(disposing);
        }

        void OnControlActivated(object sender, EventArgs e)
        {
            // SetValueFromRenderer stores the click's state without treating it as a fresh change
            // from the element. The property-change path then sets the same state again.
            ElementController?.SetValueFromRenderer(RadioButton.IsCheckedProperty, Control.State == NSCellStateValue.On);
        }

        void OnElementToggled(object sender, EventArgs e)
        {
            UpdateState();
        }

        void UpdateState()
        {
            // NeedsDisplay plus DisplayIfNeeded forces the new state to draw at once.
            Control.State = Element.IsChecked ? NSCellStateValue.On : NSCellStateValue.Off;
            Control.NeedsDisplay = true;
            Control.DisplayIfNeeded();
        }
    }
}
