/*
 * Wizard step for choosing a specialty. It relays its view model's navigation requests as
 * PerformAction and registers spoken next, back and cancel commands. Once the page gets a parent,
 * it scrolls the specialty list to the selected entry.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.ViewModel.InitialSetup;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ApplicationControl.Core;
using SelsaLia.Core.UI.ViewModel;
using System.Threading.Tasks;

namespace SelsaLia.Core.UI.Pages.InitialSetup
{
    public partial class SpecialtyPage : ContentView, IWizardPage,  IHelp
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public HelpTopicIds HelpTopicID => HelpTopicIds.Specialty;

        public SpecialtyPageViewModel ViewModel => BindingContext as SpecialtyPageViewModel;
        private readonly FieldManagerGeneric _fieldManagerGeneric;

        public SpecialtyPage(FieldManagerGeneric fieldManagerGeneric)
        {
            _fieldManagerGeneric = fieldManagerGeneric;
            InitializeComponent();
        }

        public void EnableVoiceCommands()
        {
            _fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);

            _fieldManagerGeneric.Add(new FieldCommand("(next)", o => ViewModel.NextCommand.Execute(null)));
            _fieldManagerGeneric.Add(new FieldCommand("(back)", o => ViewModel.BackCommand.Execute(null)));
            _fieldManagerGeneric.Add(new FieldCommand("(cancel | close window)", o => ViewModel.CancelCommand.Execute(null)));
        }

        public void DisableVoiceCommands()
        {
            _fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Runs on the UI thread after a 200 ms wait, so the scroll happens after OnParentSet
            // has already returned.
            UiThreadUtil.Invoke(async () =>
            {
                await Task.Delay(200);
                
                // targetIndex holds the first filtered specialty with IsSpecialtySelected set, or
                // null when none is selected or the filtered list is empty.
                var targetIndex = ViewModel.ViewModel.SpecialtiesFiltered.FirstOrDefault(x => x.IsSpecialtySelected);

                // With no selected specialty, the list keeps its current scroll position.
                if (targetIndex == null)
                {
                    return;
                }

                SpecialtySelector.ScrollTo(targetIndex);
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel != null)
            {
                // Relays the view model's navigation requests, such as next or cancel, to whoever
                // listens on this page's PerformAction.
                ViewModel.PerformAction += (sender, e) => PerformAction?.Invoke(sender, e);
            }
        }
    }
}
