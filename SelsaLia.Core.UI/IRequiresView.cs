using SelsaLia.Core.UI.UserControls.Controls.BaseClasses;

namespace SelsaLia.Core.UI
{
    /// <summary>
    /// A view model that needs the window showing it.
    /// </summary>
    public interface IRequiresView
    {
        void SetView(FluencyForm fluencyForm);
    }
}
