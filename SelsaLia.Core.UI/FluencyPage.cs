/*
 * Base content page giving subclasses empty overridable hooks for activation, deactivation and
 * closing.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI
{
    public class FluencyPage : ContentPage
    {
        public virtual void OnActivated()
        {
        }

        public virtual void OnDeActivated()
        {
        }

        public virtual void OnClose()
        {
        }
    }
}
