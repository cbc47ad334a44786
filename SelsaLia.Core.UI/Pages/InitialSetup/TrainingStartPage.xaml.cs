/*
 * Wizard step that starts training. It relays its view model's navigation requests through
 * PerformAction and registers spoken commands, where either begin or next moves forward. It uses
 * the same help topic as the training capture step.
 */
using System;
using System.ComponentModel;
using ApplicationControl.Core;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.ViewModel.InitialSetup;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SelsaLia.Core.DictationTarget.DelayedCommandOrchestrator;

namespace SelsaLia.Core.UI.Pages.InitialSetup
{
    public partial class TrainingStartPage : ContentView, IWizardPage, IHelp
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public HelpTopicIds HelpTopicID => HelpTopicIds.TrainingCapture;

        private TrainingStartViewModel ViewModel => BindingContext as TrainingStartViewModel;
        private FieldManagerGeneric _fieldManagerGeneric;

        public TrainingStartPage(FieldManagerGeneric fieldManagerGeneric)
        {
            _fieldManagerGeneric = fieldManagerGeneric;
            InitializeComponent();
        }

        public void EnableVoiceCommands()
        {
            // Clears with the same call that DisableVoiceCommands uses before adding this step's
            // phrases.
            _fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);
            // Saying either begin or next runs NextCommand with a null parameter.
            _fieldManagerGeneric.Add(new FieldCommand("(begin | next)", o => ViewModel.NextCommand.Execute(null)));
            _fieldManagerGeneric.Add(new FieldCommand("(back)", o => ViewModel.BackCommand.Execute(null)));
            _fieldManagerGeneric.Add(new FieldCommand("(cancel | close window)", o => ViewModel.CancelCommand.Execute(null)));
        }

        public void DisableVoiceCommands()
        {
            _fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The type check skips the forwarding when the binding context is null or of another
            // type.
            if (ViewModel != null)
            {
                ViewModel.PerformAction += (sender, e) => PerformAction?.Invoke(sender, e);
            }
        }
    }
}
