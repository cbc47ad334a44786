/*
 * Final wizard page. While visible, it maps several spoken phrases to the view model's finish
 * command, and it passes the view model's PerformAction events on through its own event. Enable
 * and disable both begin with the same RemoveAll call before anything is added.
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
    public partial class CompletePage : ContentView, IWizardPage
    {
        private readonly FieldManagerGeneric _fieldManagerGeneric;

        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public HelpTopicIds HelpTopicID => HelpTopicIds.CompleteInitialSetup;
        
        /// <summary>
        /// Null when BindingContext is not a CompleteViewModel, and the spoken command then has
        /// nothing to run.
        /// </summary>
        private CompleteViewModel ViewModel => BindingContext as CompleteViewModel;

        public CompletePage(FieldManagerGeneric fieldManagerGeneric)
        {
            _fieldManagerGeneric = fieldManagerGeneric;
            InitializeComponent();
        }

        public void EnableVoiceCommands()
        {
            //clear from any previous pages voice commands
            _fieldManagerGeneric.RemoveAll(true, false);
            // Finish, done, next and close window all lead to the one finish command, because this
            // page registers no back or separate cancel command.
            _fieldManagerGeneric.Add(new FieldCommand("(finish | done | next | close window)", o => ViewModel.FinishCommand.Execute(null)));
        }

        public void DisableVoiceCommands()
        {
            //remove commands from this page since we are no longer visible
            _fieldManagerGeneric.RemoveAll(true, false);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (ViewModel != null)
            {
                // The sender and args are forwarded unchanged, so a cancel set by the host is seen
                // on the same args object.
                ViewModel.PerformAction += (sender, e) => PerformAction?.Invoke(sender, e);
            }
        }

    }
}
