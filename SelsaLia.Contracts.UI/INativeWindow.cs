/*
 * Contract for a platform window: it raises pointer, focus-loss and launch events, exposes window
 * and screen frames, and offers commands to close, minimize, snap to screen edges, show edge
 * indicators, and save or restore position.
 */
using System;

namespace SelsaLia.Contracts.UI
{
    public interface INativeWindow
    {
        event EventHandler MouseEnter;
        event EventHandler MouseLeave;

        /// <summary>
        /// The launch event uses WindowMovedEventArgs, so its arguments can carry window and screen
        /// frames.
        /// </summary>
        event EventHandler<WindowMovedEventArgs> ApplicationDidFinishLaunching;

        event EventHandler WindowLoseFocus;

        bool IsKeyWindow { get; }
        bool IsActiveApplication { get; }
        WindowFrame WindowFrame { get; }
        WindowFrame ScreenFrame { get; }
        WindowFrame VisibleScreenFrame { get; }

        void MakeKeyWindow();
        void Close();
        void QuitApplication();
        void Minimize();
        void AdjustAboveDock();
        void SnapLeft();
        void SnapTop();
        void SnapRight();
        void SnapBottom();
        void RemoveIndicator();
        void DisplayTopIndicator();
        void DisplayRightIndicator();
        void DisplayTopRightIndicator();
        void DisplayBottomIndicator();
        void DisplayBottomRightIndicator();
        void DisplayLeftIndicator();
        void DisplayBottomLeftIndicator();
        void DisplayTopLeftIndicator();
        void SetToggleable(bool flag);
        void SavePositionInfo();
        void LoadLastKnownPosition(bool animate);
    }
}
