using System;
using WelreVan.Common;

namespace SelsaLia.Core.UI
{
    /// <summary>
    /// One step of a wizard; it asks the wizard to move on through PerformAction and has its
    /// voice commands only while it is the current step.
    /// </summary>
    public interface IWizardPage : IHelp
    {
        event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        void EnableVoiceCommands();

        void DisableVoiceCommands();
    }
}
