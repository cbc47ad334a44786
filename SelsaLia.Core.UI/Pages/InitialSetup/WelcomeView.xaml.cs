/*
 * Opening wizard view that relays its view model's navigation requests through PerformAction and
 * registers spoken commands to begin and to cancel. It registers no back phrase.
 */
using System;
using System.ComponentModel;
using SelsaLia.Core.DictationTarget;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SelsaLia.Core.DictationTarget.DelayedCommandOrchestrator;
using SelsaLia.Core.UI.ViewModel.InitialSetup;

namespace SelsaLia.Core.UI.Pages.InitialSetup
{
    public partial class WelcomeView : ContentView, IWizardPage, IHelp
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public HelpTopicIds HelpTopicID => HelpTopicIds.WelcomePage;

        private WelcomeViewModel ViewModel => BindingContext as WelcomeViewModel;
        private readonly FieldManagerGeneric fieldManagerGeneric;

        public WelcomeView(FieldManagerGeneric fieldManagerGeneric)
        {
            InitializeComponent();
            this.fieldManagerGeneric = fieldManagerGeneric;
        }

        public void EnableVoiceCommands()
        {
            fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);
            // Begin or next runs BeginCommand with a null parameter, and the command is read from
            // BindingContext when the phrase is spoken.
            fieldManagerGeneric.Add(new FieldCommand("(begin | next)", o => ViewModel.BeginCommand.Execute(null)));
            fieldManagerGeneric.Add(new FieldCommand("(cancel | close window)", o => ViewModel.CancelCommand.Execute(null)));
        }

        public void DisableVoiceCommands()
        {
            // Makes the same RemoveAll call that opens EnableVoiceCommands.
            fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Forwarding is attached only when the binding context is a WelcomeViewModel.
            if (ViewModel != null)
            {
                ViewModel.PerformAction += (sender, e) => PerformAction?.Invoke(sender, e);
            }
        }
    }
}
