/*
 * Visual kinds of popup: error, warning, and dark or light informational styles.
 */
namespace WelreVan.Common.Wpf.Controls
{
    public enum PopupType
    {
        Error,
        Warning,
        InfoDark,
        InfoLight,
    }
}
