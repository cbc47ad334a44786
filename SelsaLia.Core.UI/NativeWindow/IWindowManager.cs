using System;
using SelsaLia.Contracts.UI;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.NativeWindow
{
    /// <summary>
    /// Opens each page in its own native window and looks after it by the identifier that
    /// ShowModalWindow or OpenModal returns.
    /// </summary>
    public interface IWindowManager
    {
        string ShowModalWindow(ContentPage page, WindowFrame frame, ModalWindowOptions options);

        /// <summary>
        /// Opens the page as a sheet on the window with parentIdentifier.
        /// </summary>
        string OpenModal(ContentPage page, WindowFrame frame, string parentIdentifier, Action WindowFocused = null, Action WindowUnFocused = null);

        void CloseModalWindow();

        void CloseWindow(string identifier);

        /// <summary>
        /// Returns false when a page refuses to close.
        /// </summary>
        bool CloseAll();

        void MinimizeWindow(string identifier);

        void MaximizeWindow(ContentPage page, string identifier);

        bool IsWindowMaximized(string identifier);

        bool IsWindowAlive(string identifier);

        void MakeWindowFrontAndKey(string identifier);

        void UpdateWindowPosition(string identifier, WindowFrame frame);

        void FadeInWindow(string identifier, double duration);

        void FadeOutWindow(string identifier, double duration = 1);

        WindowFrame GetWindowFrame(string identifier);

        string GetWindowIdentifier(Page page);

        Point GetScreenCaretPosition();

        Point GetScreenCenterPosition();

        Rectangle GetScreenRect();

        Page RetrieveExistingPageIfNotDisposed(Type pageType);
    }
}
