/*
 * Modal page for editing one button mapping, opened over a parent window and closed by its view
 * model or by voice. When a MappingViewModel becomes the binding context, the page subscribes to
 * its remote HID notification, focuses key capture for local HID buttons, and routes the
 * recording-control events from both key-entry controls to the view model's enable and disable
 * methods. Remote HID consumers reported by the view model are handed to the key map control.
 */
using System.Collections.Generic;
using System.Linq;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Element.Mapping;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Core.UI.ViewModel.Mapping;
using Xamarin.Forms;
using ApplicationControl.Core.Recording;
using ApplicationControl.Core;
using SelsaLia.Core.RecognizerMonitoring;
using Xamarin.Forms.Xaml;
using Configuration.Core;

namespace SelsaLia.Core.UI.Pages.Mapping
{
    public partial class MappingPage : ContentPage, IVoiceActivated
	{
        /// <summary>
        /// Per instance, unlike the static identifiers of the other pages, and null until Show
        /// runs; the cancel command and OnClose both close the window by this value.
        /// </summary>
        private string windowIdentifier = null;
        private readonly IWindowManager windowManager;

        public MappingViewModel ViewModel { get => BindingContext as MappingViewModel; }

        public List<FieldCommand> VoiceCommands
        {
            get
            {
                var vm = BindingContext as MappingViewModel;
                return new FieldCommand[]
                {
                    new FieldCommand("(save | safe | ok)", o =>
                        {
                            vm.SaveCommand.Execute(null);
                        }),
                    new FieldCommand("(cancel | close window)", o =>
                        {
                            this.windowManager.CloseWindow(windowIdentifier);
                        }),
                }.ToList();
            }
        }

        public MappingPage (IWindowManager windowManager)
		{
			InitializeComponent ();
            this.windowManager = windowManager;
		}

        public void Show(string parentWindowIdentifier)
        {
            windowIdentifier = windowManager.OpenModal(this, new WindowFrame { Width = this.WidthRequest, Height = this.HeightRequest }, parentWindowIdentifier);
            // Each call to Show adds another close handler to the same view model.
            this.ViewModel.OnClose += () =>
            {
                this.windowManager.CloseWindow(this.windowIdentifier);
            };
        }
        public SelsaLia.Core.DictationTarget.FieldManagerGeneric GetFieldManagerGeneric(ApplicationControl.Core.Recording.IRecordingControl recordingControl, SelsaLia.Core.DictationTarget.DictationResultManager dictationResultManager)
        {
            return new SelsaLia.Core.DictationTarget.FieldManagerGeneric(recordingControl, dictationResultManager, () => this.IsVisible && this.IsEnabled);
        }


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var bindingContext = BindingContext;
            var viewModel = bindingContext as MappingViewModel;
            if (viewModel != null)
            {
                // Subscribed by method, so binding the same model twice delivers each consumer
                // twice.
                viewModel.RemoteHidAvailable += Vm_RemoteHidAvailable;
                // Only local HID buttons get keyboard focus in the capture entry; other trigger
                // types leave focus where it is.
                if (viewModel.TriggerDeviceType == ButtonMapping.TriggerDeviceType.LocalHIDButton)
                    TheKeyMapTextBox.TheKeyCaptureEntry.Focus();

                // Every binding context change to a MappingViewModel adds these handlers again,
                // and the old ones keep their captured model, so each control event then reaches
                // every model bound so far.
                TheKeyMapTextBox.EnableRecordingAndMappings += (s, a) =>
                {
                    viewModel.EnableRecordingAndMappings();
                };
                TheKeyMapTextBox.DisableRecordingAndMappings += (s, a) =>
                {
                    viewModel.DisableRecordingAndMappings();
                };
                txtKeyStrokes.EnableRecordingAndMappings += (s, a) =>
                {
                    viewModel.EnableRecordingAndMappings();
                };
                txtKeyStrokes.DisableRecordingAndMappings += (s, a) =>
                {
                    viewModel.DisableRecordingAndMappings();
                };
            }

        }

        void Vm_RemoteHidAvailable(VirtualChannelAudioConsumer consumer)
        {
            TheKeyMapTextBox.SubscribeToRemoteHID(consumer);
        }
    }
}
