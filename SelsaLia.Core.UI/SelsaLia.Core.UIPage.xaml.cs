/*
 * Drives the floating dictation pill window from native window events: moves, mouse enter and
 * leave, clicks and focus loss. At a left or right screen edge the pill shrinks to a mic-only
 * micro width when the pointer leaves and grows back to macro width when it returns. Each move
 * records the window and screen frames and sets the edge flags, which choose the snap indicator
 * and whether the menu or login tray opens above or below the pill. The flags TrayIsOpen,
 * TrayWasOpen, MouseCanLeave and CanLoseFocus let the click, mouse-leave and focus handlers work
 * together, so a click that closes the tray does not reopen it. A help submenu runs as a separate
 * modal window tracked by its id. The constructor also registers the pill's voice commands and
 * tries to sign the last user in.
 */
using System;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Generic;

using Autofac;
using log4net;
using log4net.Appender;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SelsaLia.Contracts;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Layouts;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Core.DictationTarget;
using ApplicationInterfaceLib.Core;
using ApplicationControl.Core;
using ApplicationControl.Core.NotificationDisplay;

using IWindowManager = SelsaLia.Core.UI.NativeWindow.IWindowManager;
using DesktopDictation.DictationTarget;
using System.Diagnostics;
using System.Linq.Expressions;

namespace SelsaLia.Core.UI
{
    using Device = Xamarin.Forms.Device;

    public partial class SelsaLia_Core_UIPage : ContentPage
    {
        /// <summary>
        /// One logger for the whole class, named after the declaring type found through reflection.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Read by the mouse-leave handler: while true, leaving the pill neither hides the arrow
        /// nor shrinks it to micro width. Mouse release clears it.
        /// </summary>
        private bool UserIsDragging = false;
        /// <summary>
        /// Set on mouse down when that press closed an open tray, so the delayed click handler does
        /// not open the tray again. Mouse release clears it.
        /// </summary>
        private bool TrayWasOpen = false;
        /// <summary>
        /// When false, the next mouse-leave event only resets it to true and does nothing else.
        /// Mouse down sets it false when it closes the tray. CloseTray sets it true when the tray
        /// sits below the pill.
        /// </summary>
        private bool MouseCanLeave = false;
        /// <summary>
        /// Tracks hover so CloseTray can decide whether the down arrow stays visible.
        /// </summary>
        private bool _mouseIsOverPill = false;

        /// <summary>
        /// Cancels the delayed close of the help submenu. It is replaced each time the submenu
        /// opens and cancelled when the pointer enters one of the submenu's buttons.
        /// </summary>
        private CancellationTokenSource submenuTokenSource;
        /// <summary>
        /// Window id of the open help submenu, or null when none is open. It is passed to the
        /// window manager to close that window.
        /// </summary>
        private string helpSubMenuWindowId = null;
        /// <summary>
        /// A new source is made on each click. A later mouse down with the tray closed cancels the
        /// pending 100 ms wait of that click.
        /// </summary>
        private CancellationTokenSource pillClickCancellationTokenSource;

        INativeWindow _window;
        IWindowManager _windowManager;
        TrayHelpMenuPageViewModel _trayHelpMenuPageVm;

        /// <summary>
        /// Both frames come from the last move event. They stay null until the first move, and
        /// until then PositionTray puts the tray below the pill.
        /// </summary>
        Contracts.UI.IFrame _windowPosition;
        Contracts.UI.IFrame _screenDimensions;

        IApplicationTextFieldMonitor _textFieldMonitor;

        private readonly IAdvancedModeIndicator _advancedModeIndicator;
        private readonly INotificationDisplay _notificationDisplay;
        private readonly UserSessionDetails _userSessionDetails;
        private readonly FieldManagerGeneric _fieldManagerGeneric;
        private readonly IDataProtection _dataProtection;
        /// <summary>
        /// Captured when the tray opens. It later sets the help submenu's advanced flag and its
        /// height.
        /// </summary>
        private bool _menuAdvancedMode;

        /// <summary>
        /// Static, so one flag is shared by every instance of this page. It is set when the mic is
        /// clicked while signed in.
        /// </summary>
        public static bool MicIsClicked { get; set; }

        /// <summary>
        /// The edge flags are stored in the main view model. The setters for top, right and left
        /// also copy the value to the target bar's view model; NearBottom does not.
        /// </summary>
        public bool NearTop
        {
            get => ViewModel.NearTop;
            private set
            {
                ViewModel.NearTop = value;
                (targetBar.Content as TargetBar).ViewModel.NearTop = value;
            }
        }

        public bool NearRight
        {
            get => ViewModel.NearRight;
            private set
            {
                ViewModel.NearRight = value;
                (targetBar.Content as TargetBar).ViewModel.NearRight = value;
            }
        }
        public bool NearBottom
        {
            get => ViewModel.NearBottom;
            private set => ViewModel.NearBottom = value;
        }

        public bool NearLeft
        {
            get => ViewModel.NearLeft;
            private set
            {
                ViewModel.NearLeft = value;
                (targetBar.Content as TargetBar).ViewModel.NearLeft = value;
            }
        }

        /// <summary>
        /// Set by PositionTray. It picks grid row 0 (above) or row 2 (below) for the tray and
        /// arrow, and the offsets of the help submenu.
        /// </summary>
        public bool TrayIsAbove
        {
            get => ViewModel.TrayIsAbove;
            private set => ViewModel.TrayIsAbove = value;

        }

        public bool TrayIsOpen { get; private set; } = false;

        public bool IsLoggedIn => AuthViewModel.IsLoggedIn();

        public string WindowIdentifier { get; }

        /// <summary>
        /// Adds the visible tray's requested height to the body's laid-out height, checking the
        /// login tray first. For example, a body of 60 with a menu tray of 120 gives 180. It
        /// returns 0 when neither tray is visible.
        /// </summary>
        public float PillWindowHeightWithTray
        {
            get
            {
                if (loginTray.IsVisible)
                    return (float)(pillPrimaryContent.Height + loginTray.HeightRequest);

                if (menuTray.IsVisible)
                    return (float)(pillPrimaryContent.Height + menuTray.HeightRequest);

                return 0;
            }
        }

        /// <summary>
        /// Uses requested sizes only, so it holds before layout. For example, a body request of 60
        /// plus an arrow of 20 gives 80.
        /// </summary>
        public float PillWindowHeightWithNoTray =>
            (float)(pillPrimaryContent.HeightRequest + downArrow.HeightRequest);

        public float PillBodyHeight => (float)pillPrimaryContent.HeightRequest;

        /// <summary>
        /// The mic button's requested width plus its left margin counted twice, once for each side.
        /// For example, 40 + 2 × 5 = 50. This width is also the macOS threshold for the left and
        /// right edge checks.
        /// </summary>
        public float MicroModeWidth => (float)(micButton.WidthRequest + micButton.Margin.Left * 2);

        public float MacroModeWidth => (float)pillPrimaryContent.WidthRequest;

        /// <summary>
        /// Unlike MicroModeWidth, this is the laid-out width, which Xamarin.Forms reports as -1
        /// before the first layout.
        /// </summary>
        public float MicButtonWidth => (float)micButton.Width;

        /// <summary>
        /// True while the pill is shrunk to mic-only width. Only the mouse-leave handler enters
        /// this state, and only at a left or right edge.
        /// </summary>
        private bool IsMicro { get; set; }
        /// <summary>
        /// True while the body row and pill height include the target bar's extra 15 units. It
        /// keeps TargetSet from adding or removing that height twice.
        /// </summary>
        private bool TargetWindowIsSet { get; set; }

        // Used to cancel the lose focus method, if user clicks on different
        // PillTray buttons that take user away from the pill
        private bool CanLoseFocus { get; set; }

        /// <summary>
        /// Null if the binding context is not a MainViewModel, which would make every property that
        /// reads ViewModel throw.
        /// </summary>
        public MainViewModel ViewModel => BindingContext as MainViewModel;
        public AuthViewModel AuthViewModel => this.ViewModel.AuthViewModel;

        /// <summary>
        /// The pill's services come from the container. Its voice commands stay active as long as
        /// the pill exists, so its field manager is built here with no activity condition. The
        /// last user is signed in again once the page is built.
        /// </summary>
        public SelsaLia_Core_UIPage(INativeWindow window, IWindowManager windowManager, MainViewModel mainViewModel, TargetBar targetBarView,
            TrayHelpMenuPageViewModel trayHelpMenuPageVm, IApplicationTextFieldMonitor textFieldMonitor, IAdvancedModeIndicator advancedModeIndicator,
            INotificationDisplay notificationDisplay, UserSessionDetails userSessionDetails, ApplicationControl.Core.Recording.IRecordingControl recordingControl,
            DictationResultManager dictationResultManager, LoginManager loginManager, IDataProtection dataProtection)
        {
            _window = window;
            _windowManager = windowManager;
            _trayHelpMenuPageVm = trayHelpMenuPageVm;
            _textFieldMonitor = textFieldMonitor;
            _advancedModeIndicator = advancedModeIndicator;
            _notificationDisplay = notificationDisplay;
            _userSessionDetails = userSessionDetails;
            // The field manager is built here with normal priority. mapVoiceCommands fills it
            // before the constructor ends.
            _fieldManagerGeneric = new FieldManagerGeneric(recordingControl, dictationResultManager, FieldCommand.Priority.Normal);
            _dataProtection = dataProtection;
            // A new id is made for each page. The help submenu passes it as its Parent window.
            WindowIdentifier = Guid.NewGuid().ToString();

            // Set before InitializeComponent, so the bindings the XAML creates start out with the
            // main view model.
            BindingContext = mainViewModel;
            InitializeComponent();

            // Every later cast of targetBar.Content to TargetBar depends on this assignment.
            targetBar.Content = targetBarView;
            targetBarView.ViewModel.ClearTargetRequested += HandleClearTarget;
            _textFieldMonitor.TargetSet += ApplicationMonitor_TargetSet;

            _window.MouseEnter += HandleMouseEnter;
            _window.MouseLeave += HandleMouseLeaveAsync;
            // Finishing the launch runs the move handler, so the edge flags, indicator and tray
            // placement are worked out for the starting position.
            _window.ApplicationDidFinishLaunching += HandleWindowMoved;
            _window.WindowLoseFocus += HandleWindowLoseFocusAsync;

            // Commands are mapped before the sign-in attempt and use the session details as they
            // are at that moment: group, impersonation and SSO source.
            mapVoiceCommands();
            // The result is discarded; AutoLogin already logs any exception.
            AutoLogin(loginManager, userSessionDetails, dataProtection);
        }


        /// <summary>
        /// A public entry point for code outside the page; it goes through the same open and close
        /// paths as the tray's own controls.
        /// </summary>
        public void RaiseToggleTray() => ToggleTray(this, EventArgs.Empty);

        /// <summary>
        /// The command runs only if it exists and CanExecute returns true; a null command counts as
        /// not executable.
        /// </summary>
        private void _audioMonitor_ShowDeviceConfigurationWindow(object sender, EventArgs e)
        {
            if (ViewModel.OpenMicSetup?.CanExecute(null) ?? false)
                ViewModel.OpenMicSetup?.Execute(null);
        }

        /// <summary>
        /// Raises a "Window" change, then re-renders the target bar and body gradient for the
        /// current mode's width.
        /// </summary>
        private void RefreshWindow()
        {
            OnPropertyChanged("Window");
            if (IsMicro)
            {
                (targetBar.Content as TargetBar).RenderForWidth(MicroModeWidth);
                pillPrimaryContent.RenderGradient();
            }
            else
            {
                (targetBar.Content as TargetBar).RenderForWidth(MacroModeWidth);
                pillPrimaryContent.RenderMacroGradient();
            }
        }

        /// <summary>
        /// Also sets the audio meter to the micro width, so the meter fits the narrowed pill.
        /// </summary>
        private void ResizeWindowForMicro()
        {
            OnPropertyChanged("ResizeWindowForMicro");
            audioLevelMeter.ControlWidth = (int)MicroModeWidth;
            (targetBar.Content as TargetBar).RenderForWidth(MicroModeWidth);
        }

        /// <summary>
        /// The reverse of ResizeWindowForMicro: it widens the target bar and meter, then raises the
        /// change named after this method.
        /// </summary>
        private void ResizeWindowForMacro()
        {
            (targetBar.Content as TargetBar).RenderForWidth(MacroModeWidth);
            audioLevelMeter.ControlWidth = (int)MacroModeWidth;
            OnPropertyChanged("ResizeWindowForMacro");
        }

        /// <summary>
        /// A signed-in user gets the menu tray and a signed-out user gets the login tray. Row
        /// heights are adjusted after the tray becomes visible, because AdjustGridRowForTray sizes
        /// the row from whichever tray is visible. Gradients are drawn last.
        /// </summary>
        private void OpenTray(object sender, EventArgs e)
        {
            // Read once per opening, so the help submenu built later matches the mode that held
            // when the tray opened.
            _menuAdvancedMode = _advancedModeIndicator.IsAdvancedModeEvent();
            _log.Info($"Tray is opening in advanced mode: {_menuAdvancedMode}");

            downArrow.IsVisible = false;
            TrayIsOpen = true;

            if (IsLoggedIn)
                menuTray.IsVisible = true;
            else
                loginTray.IsVisible = true;

            RefreshWindow();
            AdjustGridRowForTray();

            if (IsLoggedIn)
                menuTray.RenderGradient();
            else
                loginTray.RenderGradient();
        }

        /// <summary>
        /// TrayIsOpen is cleared first. The AdjustGridRowForTray call inside PositionTray then
        /// falls back to the arrow's height even though a tray is still visible at that point.
        /// </summary>
        private void CloseTray(object sender, EventArgs e)
        {
            TrayIsOpen = false;
            RefreshWindow();

            PositionTray();
            menuTray.IsVisible = false;
            loginTray.IsVisible = false;
            // The arrow reappears only if the pointer is still over the pill; otherwise it stays
            // hidden, as after a mouse leave.
            downArrow.IsVisible = _mouseIsOverPill;
            if (_mouseIsOverPill)
                downArrow.RenderGradient();
            
            // Any open help submenu is closed along with the tray, and its id is cleared so later
            // checks see none open.
            if (!string.IsNullOrEmpty(helpSubMenuWindowId))
            {
                _windowManager.CloseWindow(helpSubMenuWindowId);
                helpSubMenuWindowId = null;
            }

            // Only a tray below the pill re-arms mouse leave here; a tray above leaves
            // MouseCanLeave unchanged.
            if (!TrayIsAbove)
                MouseCanLeave = true;
        }

        private void ToggleTray(object sender, EventArgs e)
        {
            if (TrayIsOpen)
                CloseTray(sender, e);
            else
                OpenTray(sender, e);
        }

        private void Minimize(object sender, EventArgs e)
        {
            _window.Minimize();
        }

        /// <summary>
        /// The arrow's translation is reset before the tray is placed.
        /// </summary>
        private void PositionTray()
        {
            downArrow.TranslationX = 0;
            downArrow.TranslationY = 0;

            // The tray goes above when the window's bottom is within 350 of the screen's top. With
            // a screen top of 0, a bottom of 300 puts it above and a bottom of 400 puts it below.
            if (_windowPosition != null && _screenDimensions != null &&
                _windowPosition.Bottom <= _screenDimensions.Top + 350)
            {
                TrayIsAbove = true;
                MoveTrayAbove();
            }
            else
            {
                TrayIsAbove = false;
                MoveTrayBelow();
            }
        }

        /// <summary>
        /// Row heights are set before the children move, so the row they land in already has the
        /// right size.
        /// </summary>
        private void MoveTrayAbove()
        {
            AdjustGridRowForTray();
            Grid.SetRow(downArrow, 0);
            Grid.SetRow(loginTray, 0);
            Grid.SetRow(menuTray, 0);
        }

        private void MoveTrayBelow()
        {
            AdjustGridRowForTray();
            Grid.SetRow(downArrow, 2);
            Grid.SetRow(loginTray, 2);
            Grid.SetRow(menuTray, 2);
        }

        /// <summary>
        /// The row on the unused side is collapsed to 0. The used row takes the open tray's
        /// requested height, or the arrow's height when the tray is closed.
        /// </summary>
        private void AdjustGridRowForTray()
        {
            if (TrayIsAbove)
            {
                bottomTrayRow.Height = new GridLength(0);

                if (TrayIsOpen && menuTray.IsVisible)
                    topTrayRow.Height = new GridLength(menuTray.HeightRequest);
                else if (TrayIsOpen && loginTray.IsVisible)
                    topTrayRow.Height = new GridLength(loginTray.HeightRequest);
                else
                    topTrayRow.Height = new GridLength(downArrow.HeightRequest);
         }
            else
            {
                topTrayRow.Height = new GridLength(0);

                if (TrayIsOpen && menuTray.IsVisible)
                    bottomTrayRow.Height = new GridLength(menuTray.HeightRequest);
                else if (TrayIsOpen && loginTray.IsVisible)
                    bottomTrayRow.Height = new GridLength(loginTray.HeightRequest);
                else
                    bottomTrayRow.Height = new GridLength(downArrow.HeightRequest);
            }
        }

        /// <summary>
        /// Corners are checked before single edges, so top plus right shows the top-right
        /// indicator. Pairs that are not corners fall through to the first single edge in order:
        /// top and bottom together show the top indicator, and left and right together show the
        /// right one.
        /// </summary>
        private void UpdateWindowIndicator()
        {
            if (!NearTop && !NearLeft && !NearRight && !NearBottom)
            {
                _window.RemoveIndicator();
            }
            else if (NearTop && NearRight)
            {
                _window.DisplayTopRightIndicator();
            }
            else if (NearRight && NearBottom)
            {
                _window.DisplayBottomRightIndicator();
            }
            else if (NearLeft && NearBottom)
            {
                _window.DisplayBottomLeftIndicator();
            }
            else if (NearLeft && NearTop)
            {
                _window.DisplayTopLeftIndicator();
            }
            else if (NearTop)
            {
                _window.DisplayTopIndicator();
            }
            else if (NearRight)
            {
                _window.DisplayRightIndicator();
            }
            else if (NearBottom)
            {
                _window.DisplayBottomIndicator();
            }
            else if (NearLeft)
            {
                _window.DisplayLeftIndicator();
            }
        }


        /// <summary>
        /// Any exception, including a failed cast of the login manager, is logged and turns into a
        /// false result, so the constructor never fails because of sign-in.
        /// </summary>
        private bool AutoLogin(LoginManager loginManager, UserSessionDetails sessionDetails, IDataProtection dataProtection)
        {
            try
            {
                return SelsaLia.Core.Profiles.AutoLogin.TryAutoLogin((ImpersonatorLogin)loginManager, sessionDetails, dataProtection);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        private void HandleWindowMoved(object sender, WindowMovedEventArgs args)
        {
            // All flags are cleared first and rebuilt from the new position. Their setters also
            // update the target bar.
            NearTop = NearRight = NearBottom = NearLeft = false;
            _windowPosition = args.WindowPosition;
            _screenDimensions = args.ScreenDimensions;

            // Any open tray is closed before the window's new place is measured.
            CloseTray(sender, args);
            // With a threshold of 20, a window whose right edge is at 1900 on a screen whose right
            // edge is 1920 counts as near right (1900 >= 1920 - 20).
            float indicatorThreshold = 20;
            float indicatorBoxWidth = 20;

            // Snap right
            if (_windowPosition.Right >= _screenDimensions.Right - indicatorThreshold)
            {
                // On macOS the edge counts only if the space the visible frame leaves on the right
                // is less than the micro width. The flag was cleared above, so |= works like a
                // plain assignment here.
                if (Device.RuntimePlatform == Device.macOS)
                    NearRight |= _window.ScreenFrame.Right - _window.VisibleScreenFrame.Right < MicroModeWidth;
                else
                    NearRight = true;
            }

            // Snap left
            if (_windowPosition.Left <= _screenDimensions.Left + indicatorThreshold)
            {
                // On macOS the left edge also needs the visible frame's left to lie within one
                // micro width of the screen's left.
                if (Device.RuntimePlatform == Device.macOS)
                {
                    if (_window.VisibleScreenFrame.Left < _screenDimensions.Left + MicroModeWidth)
                        NearLeft = true;
                }
                else
                {
                    NearLeft = true;
                }
            }

            // Snap to top for UWP
            if (Device.RuntimePlatform == Device.UWP)
            {
                // On UWP the top and bottom edges use a wider band of 100 instead of 20.
                if (_windowPosition.Top <= _screenDimensions.Top + 100)
                    NearTop = true;
            }

            // Snap to bottom for UWP
            if (Device.RuntimePlatform == Device.UWP)
            {
                if (_windowPosition.Bottom >= _screenDimensions.Bottom - 100)
                    NearBottom = true;
            }

            // Snap to bottom for Mac
            if (Device.RuntimePlatform == Device.macOS && _windowPosition.Top <= _screenDimensions.Top + indicatorThreshold)
            {
                // On macOS, a window top within 20 of the screen top sets NearBottom, but only
                // when the gap between the visible frame's top and the screen frame's top is
                // smaller than the pill body's height.
                if (_window.VisibleScreenFrame.Top - _window.ScreenFrame.Top < PillBodyHeight)
                    NearBottom = true;
            }

            // Snap to top for Mac
            if (Device.RuntimePlatform == Device.macOS && _windowPosition.Bottom >= _screenDimensions.Bottom - indicatorBoxWidth - indicatorThreshold)
            {
                // On macOS, a window bottom within 40 of the screen bottom (box width 20 plus
                // threshold 20) sets NearTop.
                NearTop = true;
            }

            // The indicator and width are refreshed before the tray is placed. Placing the tray
            // reads the frames stored at the top of this method.
            UpdateWindowIndicator();
            RefreshWindow();
           
            PositionTray();

            // Both gradients are redrawn last, after the layout has changed.
            downArrow.RenderGradient();
            pillPrimaryContent.RenderGradient();
        }

        /// <summary>
        /// The minimize button fades in every time. The arrow appears and micro mode is left only
        /// while the tray is closed.
        /// </summary>
        private void HandleMouseEnter(object sender, EventArgs args)
        {
            _mouseIsOverPill = true;
            MouseCanLeave = true;

            // Fade the minimize button In
            minimizeButton.FadeTo(1.0f, 300);

            if (!TrayIsOpen)
            {
                // Toggling is turned off while the pill resizes and turned back on at the end.
                _window.SetToggleable(false);
                downArrow.TranslationX = 0;
                downArrow.TranslationY = 0;
                downArrow.IsVisible = true;
                downArrow.RenderGradient();
                // Only a pill at a left or right edge can be in micro mode. Growing it back to
                // macro width also makes it draggable again.
                if (NearLeft || NearRight)
                {
                    if (IsMicro)
                    {
                        IsMicro = false;
                        pillPrimaryContent.RenderMacroGradient();
                        ResizeWindowForMacro();
                        pillPrimaryContent.RenderGradient();
                        ViewModel.Draggable = true;
                    }
                }
                _window.SetToggleable(true);
            }
        }

        /// <summary>
        /// Mirrors HandleMouseEnter. The arrow is hidden and, at a left or right edge, the pill
        /// shrinks to micro width and stops being draggable.
        /// </summary>
        private void HandleMouseLeaveAsync(object sender, EventArgs args)
        {
            // One leave event is swallowed after a press that closed the tray, so the pill keeps
            // its state through that press.
            if (!MouseCanLeave)
            {
                MouseCanLeave = true;
                return;
            }

            // Fade the minimize button out
            minimizeButton.FadeTo(0.0f, 300);

            _mouseIsOverPill = false;
            if (!UserIsDragging && !TrayIsOpen)
            {
                _window.SetToggleable(false);
                // Sends the arrow to the back of the grid's drawing order before hiding it.
                masterGrid.LowerChild(downArrow);
                downArrow.TranslationX = 0;
                downArrow.TranslationY = 0;
                downArrow.IsVisible = false;
                if (NearLeft || NearRight)
                {
                    if (!IsMicro)
                    {
                        ViewModel.Draggable = false;
                        IsMicro = true;
                        ResizeWindowForMicro();
                        pillPrimaryContent.RenderGradient();
                    }
                }
                _window.SetToggleable(true);
            }
        }

        /// <summary>
        /// A press on an open tray closes it and marks TrayWasOpen, so the click handler that
        /// follows does not reopen it. A press on a closed tray cancels the previous click's
        /// pending open.
        /// </summary>
        private void HandleMouseClickDown(object sender, EventArgs args)
        {
            if (TrayIsOpen)
            {
                MouseCanLeave = false;
                TrayWasOpen = true;

                CloseTray(sender, EventArgs.Empty);
            }
            else
            {
                pillClickCancellationTokenSource?.Cancel();
                TrayWasOpen = false;
            }
        }

        /// <summary>
        /// Runs when the mouse is released after a drag, and snaps the window to each edge flagged
        /// by the last move.
        /// </summary>
        private void HandleMouseClickUp(object sender, EventArgs args)
        {
            UserIsDragging = false;
            TrayWasOpen = false;

            if (NearTop)
            {
                _window.SnapTop();
            }

            // A bottom snap wins over the dock adjustment. On macOS the window is raised above the
            // dock only when the visible frame starts at least one pill height above the screen
            // frame and above the window's top.
            if (NearBottom)
            {
                _window.SnapBottom();
            }
            // Adjust to above dock/taskbar
            else if (Device.RuntimePlatform == Device.macOS
                     && _window.VisibleScreenFrame.Top - _window.ScreenFrame.Top >= PillBodyHeight
                     && _window.VisibleScreenFrame.Top > _window.WindowFrame.Top)
            {
                _window.AdjustAboveDock();
            }

            if (NearLeft)
            {
                _window.SnapLeft();
            }
            if (NearRight)
            {
                _window.SnapRight();
            }

        }

        
        /// <summary>
        /// The tray opens after a 100 ms delay on a background task and then runs on the UI thread.
        /// This gives the matching mouse-down and mouse-up handlers time to set TrayWasOpen first.
        /// </summary>
        private void HandleMouseClick(object sender, EventArgs args)
        {
            pillClickCancellationTokenSource = new CancellationTokenSource();

            Task.Run(async () =>
            {
                await Task.Delay(100, pillClickCancellationTokenSource.Token);

                UiThreadUtil.Invoke(() =>
                {
                    // Nothing opens right after a press closed the tray, or while the pill is in
                    // micro mode. In advanced mode a signed-out user gets the advanced login
                    // instead of the tray.
                    if (!TrayWasOpen && !IsMicro)
                    {
                        if (_advancedModeIndicator.IsAdvancedModeEvent() &&
                            !ViewModel.AuthViewModel.IsLoggedIn())
                        {
                            ViewModel.OpenAdvancedLogin.Execute(null);
                        }
                        else if (!IsMicro)
                        {
                            TrayWasOpen = false;
                            OpenTray(this, EventArgs.Empty);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Losing focus closes the tray only while CanLoseFocus is true. The mouse-leave handler
        /// then runs so the arrow hides and an edge pill can shrink.
        /// </summary>
        private void HandleWindowLoseFocusAsync(object sender, EventArgs args)
        {
            if (TrayIsOpen && CanLoseFocus)
            {
                CloseTray(sender, args);
                HandleMouseLeaveAsync(sender, args);
            }
        }

        private void HandleLogin(object sender, EventArgs args)
        {
            if (AuthViewModel.IsLoggedIn())
                return;

            string password = passwordEntry.Text;
            // The password box is cleared before the login attempt, so it is empty whether or not
            // the login succeeds.
            passwordEntry.Text = "";

            if (AuthViewModel.Login(usernameEntry.Text, password))
                CloseTray(this, EventArgs.Empty);
        }

        /// <summary>
        /// The voice sign-out command also uses this path.
        /// </summary>
        private void HandleLogout(object sender, EventArgs args)
        {
            // Nothing happens unless the window manager reports that all its windows closed.
            // Otherwise the position is saved, the stored auto-login data is erased and the user
            // is signed out.
            if (!_windowManager.CloseAll())
                return;

            _window.SavePositionInfo();

            SelsaLia.Core.Profiles.AutoLogin.EraseAutoLoginInformation(_dataProtection);
            AuthViewModel.Logout();
            CloseTray(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the shared static flag and closes the tray.
        /// </summary>
        private void HandleMicClickedLoggedIn(object sender, EventArgs args)
        {
            MicIsClicked = true;
            CloseTray(sender, args);
            return;
        }

        private void HandleMicClickedLoggedOut(object sender, EventArgs args)
        {
            // CanLoseFocus stays false while the notification is shown and the tray opens, so a
            // focus loss in that span does not close the tray.
            CanLoseFocus = false;

            _notificationDisplay.ShowMessage(new ShowMessageNotification(0, string.Empty, ViewModel.DisplayText, NotificationLevel.Green));

            OpenTray(sender, args);
            CanLoseFocus = true;
        }

        /// <summary>
        /// Opens the help submenu as a modal child window placed next to the tray. Any submenu
        /// already open is closed first.
        /// </summary>
        private void HandlehelpButtonEntered(object sender, EventArgs args)
        {
            CanLoseFocus = false;
            // close the sub-menu if is open for any reason
            if (!string.IsNullOrWhiteSpace(helpSubMenuWindowId))
            {
                _windowManager.CloseWindow(helpSubMenuWindowId);
                helpSubMenuWindowId = null;
            }

            _trayHelpMenuPageVm.IsLoggedIn = AuthViewModel.IsLoggedIn();
            _trayHelpMenuPageVm.IsAdvancedMode = _menuAdvancedMode;
            var helpMenu = new TrayHelpMenuPage(_trayHelpMenuPageVm);

            // Cancelling the old token stops a pending delayed close from an earlier exit, before
            // a new token replaces it.
            if (submenuTokenSource != null)
            {
                submenuTokenSource.Cancel();
            }
            submenuTokenSource = new CancellationTokenSource();

            // Close window when Tray Button clicked
            ((StackLayout)helpMenu.Content).Children.Where(child => child.GetType() == typeof(TrayButton))
                .ToList()
                .ForEach(tb =>
                {
                    (tb as TrayButton).MouseEntered += (a, b) =>
                    {
                        submenuTokenSource.Cancel();
                    };
                    (tb as TrayButton).Clicked += (a, b) =>
                    {
                        _windowManager.CloseWindow(helpSubMenuWindowId);
                        // Close The Main Tray too
                        CloseTray(null, EventArgs.Empty);
                    };
                });

            // Don't fit, hide behind pillTray menu
            float xOffset;
            // Near the right screen edge (within 100), the 100-wide menu is shifted left by 100
            // less the menu tray's margin. Otherwise it sits right of the login tray; for example,
            // a width of 200 and a margin of 10 give 210.
            if (_window.WindowFrame.Right >= _window.ScreenFrame.Right - 100)
            {
                xOffset = -100f + (float)menuTray.Margin.Left;
            }
            else
            {
                xOffset = (float)(loginTray.WidthRequest + loginTray.Margin.Left);
            }
            
            // With neither tray visible, the offset is 0 and the height 100.
            float yOffset = 0;
            float menuHeight = 100; // sane default
            if (menuTray.IsVisible)
            {
                // The vertical offsets are larger when the tray is above. The menu tray version is
                // 90 tall in advanced mode and 65 otherwise; the login version is 50.
                yOffset = TrayIsAbove ? 60 : 35;  //relative to window, not tray
                menuHeight = _menuAdvancedMode ? 90f : 65f;
            }
            else if (loginTray.IsVisible)
            {
                yOffset = TrayIsAbove ? 35 : 10; // from the window edge instead of the tray
                menuHeight = 50f;
            }


            var menuOptions = new ModalWindowOptions()
            {
                Movable = false,
                XOffsetFromWindow = xOffset,
                YOffsetFromWindow = yOffset,
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                CustomShape = false,
                Opaque = true,
                Parent = WindowIdentifier
            };

            // When the submenu loses key status it closes. If the whole app also lost activity,
            // the tray closes and the pill goes through the mouse-leave path.
            menuOptions.OnKeyWindowForfeit += (sender1, e1) =>
            {
                _windowManager.CloseWindow(helpSubMenuWindowId);
                if (!_window.IsActiveApplication)
                {
                    CloseTray(sender1, e1);
                    //Quickly go to mouse leave handler to hide the down arrow and return window to macro size
                    HandleMouseLeaveAsync(sender1, e1);
                }
            };
            
            // The id is kept so later handlers can close this window. The width of 100 matches the
            // -100 shift used near the right edge.
            helpSubMenuWindowId = _windowManager.ShowModalWindow(helpMenu, 
                new SelsaLia.Contracts.UI.WindowFrame() { 
                    Width = 100,
                    Height = menuHeight
                },
                menuOptions);
            // Focus loss may close the tray again once the submenu is shown.
            CanLoseFocus = true;
        }

        /// <summary>
        /// Closes the submenu one second after the pointer leaves the help button, unless the token
        /// was cancelled in the meantime by re-entering the button or entering a submenu button.
        /// </summary>
        private void HandlehelpButtonExited(object sender, EventArgs args)
        {
            var submenuToken = submenuTokenSource.Token;
            // The continuation runs even when the delay is cancelled, so it checks the token
            // itself before closing.
            Task.Delay(1000, submenuToken)
           .ContinueWith(
               task =>
               {
                    // Stay as long as token not triggered and mouse hasn't hovered again.
                    if (!submenuToken.IsCancellationRequested)
                    {
                       _windowManager.CloseWindow(helpSubMenuWindowId);
                    }
               });
        }
        /// <summary>
        /// A non-null window means a target is set: the body grows by 15. A null window clears it
        /// and takes the 15 back. Everything runs on the UI thread.
        /// </summary>
        private void ApplicationMonitor_TargetSet(IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow tarAppWindow, string targetDescription)
        {
            double targetBarHeight = 15;
            UiThreadUtil.Invoke(() =>
            {
                if (tarAppWindow != null)
                {
                    // Adding height only when no target was set keeps the body from growing twice.
                    // For example, a body row of 60 becomes 75 and returns to 60 when the target
                    // clears.
                    if (!TargetWindowIsSet)
                    {
                        bodyRow.Height = new GridLength(bodyRow.Height.Value + targetBarHeight);
                        pillPrimaryContent.HeightRequest += targetBarHeight;
                        TargetWindowIsSet = true;
                    }

                    if (IsMicro)
                    {
                        (targetBar.Content as TargetBar).RenderForWidth(MicroModeWidth);
                        ResizeWindowForMicro();
                    }
                    else
                    {
                        (targetBar.Content as TargetBar).RenderForWidth(MacroModeWidth);
                        ResizeWindowForMacro();
                    }
                }
                else
                {
                    // Height is taken back only if it was added, so clearing twice leaves the body
                    // unchanged.
                    if (TargetWindowIsSet)
                    {
                        bodyRow.Height = new GridLength(bodyRow.Height.Value - targetBarHeight);
                        pillPrimaryContent.HeightRequest -= targetBarHeight;
                    }

                    if (IsMicro)
                    {
                        (targetBar.Content as TargetBar).RenderForWidth(MicroModeWidth);
                        ResizeWindowForMicro();
                    }
                    else
                    {
                        (targetBar.Content as TargetBar).RenderForWidth(MacroModeWidth);
                        ResizeWindowForMacro();
                    }
                    
                    TargetWindowIsSet = false;
                }

                RefreshWindow();
            });
        }

        /// <summary>
        /// Called from the target bar's clear request. It clears the monitor's target window on the
        /// UI thread and refreshes the pill.
        /// </summary>
        private void HandleClearTarget()
        {
            UiThreadUtil.Invoke(() =>
            {
                _textFieldMonitor.ClearTargetWindow();
                RefreshWindow();
            });
        }


        /// <summary>
        /// Rebuilds the pill's voice commands. Each phrase pattern maps to a view model command, a
        /// help action or the sign-out handler.
        /// </summary>
        private void mapVoiceCommands()
        {
            // Existing commands are removed first, so calling this again does not register
            // duplicates.
            _fieldManagerGeneric.RemoveAll(true, false);

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "(close | exit) target [dictation] (mode | bar)",
                "stop using [the] target",
            }, (_) =>
            {
                _log.Info("Clearing target via voice command");
                (targetBar.Content as TargetBar).ViewModel.ClearTarget.Execute(null);
            }));
            _fieldManagerGeneric.Add(new FieldCommand(
                "[open | show] dictionary", (o) =>
                {
                    _log.Info("Opening Dictionary Window via voice command");
                    this.ViewModel.ShowDictionaryCommand.Execute(null);
                }));

            _fieldManagerGeneric.Add(new FieldCommand("(add | create) [a] new word", (o) =>
            {
                // The dictation control is resolved from the global container when the phrase is
                // spoken, not when the command is registered.
                AppContainer.Container.Resolve<WindowsDictationControl>().ShowAddWordDialog(null);
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "[open | show] abbreviations",
                "(add | create) [a] new abbreviation"
            }, (_) =>
            {
                _log.Info("Opening Abbreviations Window via voice command");
                this.ViewModel.OpenAbbreviations.Execute(null);
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new List<string>()
            {
                "[open | show | choose | select] [medical] specialty",
                "(choose | select) a [new] [medical] specialty"
            }, (_) =>
            {
                _log.Info("Opening Medical Specialty Window via voice command");
                this.ViewModel.ShowMedicalSpecialtyCommand.Execute(null);
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new List<string>()
            {
                "[open | show | manage] device (button | buttons) [mapping | mappings]"
            }, (_) =>
            {
                _log.Info("Opening Mappings Window via voice command");
                this.ViewModel.OpenMappingsCommand.Execute(null);
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "[open | show] (command | commands) [manager]",
                "(add | create) [a] new command"
            }, (_) =>
            {
                _log.Info("Opening Commands Window via voice command");
                this.ViewModel.ShowCommandsCommand.Execute(null);
            }));

            // Group sessions get no microphone command.
            if (!_userSessionDetails.IsGroup) //group cant have mic settings
            {
                _log.Info("Adding 'open microphone' voice command");
                _fieldManagerGeneric.Add(new FieldCommand(new string[]
                {
                    "[open | show] microphone (setup | settings)",
                    "(set up | change) [my] microphone",
                    "microphone (setup | settings)"
                 }, (_) =>
                 {
                     _log.Info("Opening Microphone Setup Window via voice command");
                     this.ViewModel.OpenMicSetup.Execute(null);
                 }));
            }

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "[open | show] profile training",
                "(open | show) enrollment",
                "train my profile"
            }, (_) =>
            {
                _log.Info("Opening Profile Training Window via voice command");
                this.ViewModel.ShowProfileTrainingCommand.Execute(null);
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "(open | adjust | show | manage) formatting [options | settings]"
            }, (_) =>
            {
                _log.Info("Opening Formatting Window via voice command");
                this.ViewModel.ShowFormattingCommand.Execute(null);
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "(open | show) [application | online] help"
            }, (_) =>
            {
                _log.Info("Opening Help Window via voice command");
                HelpProvider.ShowHelp();
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "(open | show) activity log"
            }, (_) =>
            {
                _log.Info("Opening Activity Log Window via voice command");
                _trayHelpMenuPageVm.OpenActivityLog.Execute(null);
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "(open | show) [submit] feedback",
                "(send | submit| leave) feedback"
            }, (_) =>
            {
                _log.Info("Opening Feedback Window via voice command");
                _trayHelpMenuPageVm.OpenFeedback.Execute(null);
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "(open | show) about",
                "about selsalia"
            }, (_) =>
            {
                _trayHelpMenuPageVm.OpenAbout.Execute(null);
            }));

            _fieldManagerGeneric.Add(new FieldCommand(new string[]
            {
                "(sign | log) (out | off) (of | from) selsalia"
            }, (_) =>
            {
                _log.Info("Logging out via voice command");
                // The sign-out button is passed as the sender. The window manager must still close
                // all windows before sign-out proceeds.
                HandleLogout(signOutButton, EventArgs.Empty);
            }));

            // Impersonated sessions get no settings command.
            if (!_userSessionDetails.IsImpersonation)
            {
                _log.Info("Adding 'open settings' voice command");
                _fieldManagerGeneric.Add(new FieldCommand(new string[]
                {
                    "(open | adjust | show | manage) settings"
                }, (_) =>
                {
                    _log.Info("Opening Settings via voice command");
                    this.ViewModel.OpenSettings.Execute(null);
                }));
            }

            // Change password is offered only to non-impersonated sessions whose SSO source app is
            // Invalid.
            if (!_userSessionDetails.IsImpersonation && _userSessionDetails.SsoSourceApp == SSOApplication.Invalid)
            {
                _log.Info("Adding 'open change password' voice command");
                _fieldManagerGeneric.Add(new FieldCommand(new string[]
                {
                    "[open | show] change [my] password"
                }, (_) =>
                {
                    _log.Info("Opening Change Password via voice command");
                    this.ViewModel.OpenChangePassword.Execute(null);
                }));
            }
        }
    }
}
