/*
 * Wizard page for choosing the account settings directory. While it is shown, it offers spoken
 * next, back and cancel commands, and it passes its view model's navigation requests on to the
 * wizard. A host calls EnableVoiceCommands when the page becomes visible and DisableVoiceCommands
 * when it leaves. Both start with the same RemoveAll call, so repeated enables do not pile up
 * commands. Once a view model is bound, every PerformAction it raises comes back out of this
 * page's own PerformAction event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.ViewModel.InitialSetup;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.InitialSetup
{
    public partial class AccountSettingsPage : ContentView, IWizardPage
    {
        private readonly FieldManagerGeneric fieldManagerGeneric;

        public HelpTopicIds HelpTopicID => HelpTopicIds.SelectingAcctSettingsDirectory;

        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        /// <summary>
        /// Null until an AccountSettingsPageViewModel is set as BindingContext; any other context
        /// type also yields null.
        /// </summary>
        private AccountSettingsPageViewModel ViewModel => BindingContext as AccountSettingsPageViewModel;

        public AccountSettingsPage(FieldManagerGeneric fieldManagerGeneric)
        {
            this.fieldManagerGeneric = fieldManagerGeneric;
            InitializeComponent();
        }

        public void EnableVoiceCommands()
        {
            //clear from any previous pages voice commands
            fieldManagerGeneric.RemoveAll(true, false);
            // Each lambda reads ViewModel when the phrase is spoken, not when it is added, so it
            // acts on whatever view model is bound at that moment.
            fieldManagerGeneric.Add(new FieldCommand("(next)", o => ViewModel.NextCommand.Execute(null)));
            fieldManagerGeneric.Add(new FieldCommand("(back)", o => ViewModel.BackCommand.Execute(null)));
            fieldManagerGeneric.Add(new FieldCommand("(cancel | close window)",
                o => ViewModel.CancelCommand.Execute(null)));
        }

        public void DisableVoiceCommands()
        {
            //remove commands from this page since we are no longer visible
            fieldManagerGeneric.RemoveAll(true, false);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel != null)
            {
                // The original sender and event args are passed through unchanged, so the host
                // sees the view model as sender and shares the same cancel args.
                ViewModel.PerformAction += (sender, e) => PerformAction?.Invoke(sender, e);
            }
        }
    }
}
