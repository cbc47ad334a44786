/*
 * Wizard step for training capture that relays its view model's navigation requests through
 * PerformAction and registers spoken back, skip and cancel commands. Unlike the other setup steps,
 * it offers skip in place of a next phrase.
 */
using System;
using System.ComponentModel;
using ApplicationControl.Core;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Core.UI.ViewModel.InitialSetup;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SelsaLia.Core.DictationTarget.DelayedCommandOrchestrator;

namespace SelsaLia.Core.UI.Pages.InitialSetup
{
    public partial class TrainingCapturePage : ContentView, IWizardPage, IHelp
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public HelpTopicIds HelpTopicID => HelpTopicIds.TrainingCapture;

        private TrainingCaptureViewModel ViewModel => BindingContext as TrainingCaptureViewModel;
        private FieldManagerGeneric _fieldManagerGeneric;

        public TrainingCapturePage(FieldManagerGeneric fieldManagerGeneric)
        {
            _fieldManagerGeneric = fieldManagerGeneric;
            InitializeComponent();
        }

        public void EnableVoiceCommands()
        {
            // Starts with the same RemoveAll call that DisableVoiceCommands makes, then adds this
            // step's three phrases.
            _fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);

            // Each phrase runs its view-model command with a null parameter, and the command is
            // looked up from BindingContext when the phrase is spoken.
            _fieldManagerGeneric.Add(new FieldCommand("(back)", o => ViewModel.BackCommand.Execute(null)));
            _fieldManagerGeneric.Add(new FieldCommand("(skip)", o => ViewModel.SkipCommand.Execute(null)));
            _fieldManagerGeneric.Add(new FieldCommand("(cancel | close window)", o => ViewModel.CancelCommand.Execute(null)));
        }

        public void DisableVoiceCommands()
        {
            _fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Nothing is hooked up when the binding context is cleared or is another view-model
            // type.
            if (ViewModel != null)
            {
                ViewModel.PerformAction += (sender, e) => PerformAction?.Invoke(sender, e);
            }
        }
    }
}
