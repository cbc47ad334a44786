/*
 * Replays a recorded mouse click, double click or move at a point relative to the focused
 * application's top window. The recorded X, Y and window size are scaled by the system DPI values,
 * then shifted according to the anchor origin so the point keeps its distance from that edge or
 * center when the window size has changed, and finally converted to screen coordinates. The header
 * and the play step each compute the point afresh from the current window.
 */
using ApplicationControl.Core.ActivityLog;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace ApplicationControl.Core.Macros
{
    public class ActionMouseExecutor : ActionBaseExecutor
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ActionMouse _mouseAction;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly IMouse _mouse;
        private readonly IScreen _screen;

        /// <summary>
        /// Passes true for the main-thread flag, so a sequence runs mouse steps on the main UI
        /// thread. This class uses the monitor given here rather than the one handed to Play.
        /// </summary>
        public ActionMouseExecutor(ActionMouse mouseAction, IApplicationTextFieldMonitor textFieldMonitor, IMouse mouse, IScreen screen, IActivityLogCollector activityLog, Dictionary<string, string> variables) : base(mouseAction, activityLog, variables, true)
        {
            _mouseAction = mouseAction;
            _textFieldMonitor = textFieldMonitor;
            _mouse = mouse;
            _screen = screen;
        }

        protected override void DoAddHeader()
        {
            var screenCoordinates = GetScreenCoordinates(_textFieldMonitor.FocusAppWin.GetTopAppWindow());
            _activityLog.AppendLine("ActivityLog.Log.Action.Mouse");
            _activityLog.AppendLine(null, $"{_mouseAction.Type}");
            _activityLog.AppendLine("ActivityLog.Log.MouseCoords", screenCoordinates.X.ToString(), screenCoordinates.Y.ToString());
        }

        protected override void DoPlay()
        {
            Point screenCoordinates = GetScreenCoordinates(_textFieldMonitor.FocusAppWin.GetTopAppWindow());
            switch (_mouseAction.Type)
            {
                case MouseActionType.Left:
                    _mouse.Click("left", screenCoordinates.X, screenCoordinates.Y, 1, -1);
                    break;
                case MouseActionType.Right:
                    _mouse.Click("right", screenCoordinates.X, screenCoordinates.Y, 1, -1);
                    break;
                case MouseActionType.Double:
                    // A double click is a left click with a count of 2.
                    _mouse.Click("left", screenCoordinates.X, screenCoordinates.Y, 2, -1);
                    break;
                case MouseActionType.Move:
                    _mouse.Move(screenCoordinates.X, screenCoordinates.Y, -1);
                    break;
                default:
                    // An unknown type throws before the completion line, so the failure reaches
                    // the caller of Play.
                    throw new Exception($"ActionMouse::DoPlay - cannot execute {_mouseAction.Type}");
            }

            _activityLog.AppendLine("ActivityLog.Log.CompleteHeader");
            _activityLog.AppendLine();
        }

        private Point GetScreenCoordinates(IAppWindow appWindow)
        {
            // Recorded values are multiplied by SystemDpiX and SystemDpiY and truncated to int;
            // for example X 100 with SystemDpiX 1.5 starts the point at 150.
            Point position = new Point((int)(_mouseAction.X * _screen.SystemDpiX), (int)(_mouseAction.Y * _screen.SystemDpiY));
            Point originalPosition = position;

            // Holds the current window's dimensions from GetDimensions; only Width and Height are
            // used.
            Rectangle screenSize = appWindow.GetDimensions();
            int originalWidth = (int)(_mouseAction.OriginalWindowWidth * _screen.SystemDpiX);
            int originalHeight = (int)(_mouseAction.OriginalWindowHeight * _screen.SystemDpiY);
            // Centers are half the scaled sizes; for example, originalWidth 800 gives
            // originalCenterX 400.
            int originalCenterX = (int)Math.Ceiling((double)(originalWidth / 2));
            int actualCenterX = (int)Math.Ceiling((double)(screenSize.Width / 2));
            int originalCenterY = (int)Math.Ceiling((double)(originalHeight / 2));
            int actualCenterY = (int)Math.Ceiling((double)(screenSize.Height / 2));

            // Right and bottom anchors keep the distance to that edge: originalWidth 800, window
            // width 1000 and X 700 give 1000 - (800 - 700) = 900. Center anchors keep the offset
            // from the center instead: centers 400 and 500 with X 300 give 500 - (400 - 300) =
            // 400. Any origin not matched below leaves the scaled point unchanged.
            if (_mouseAction.Origin == CoordinatesOrigin.TopRight)
            {
                int newX = screenSize.Width - (originalWidth - position.X);
                position = new Point(newX, position.Y);
            }
            else if (_mouseAction.Origin == CoordinatesOrigin.BottomLeft)
            {
                int newY = screenSize.Height - (originalHeight - position.Y);
                position = new Point(position.X, newY);
            }
            else if (_mouseAction.Origin == CoordinatesOrigin.BottomRight)
            {
                int newX = screenSize.Width - (originalWidth - position.X);
                int newY = screenSize.Height - (originalHeight - position.Y);
                position = new Point(newX, newY);
            }
            else if (_mouseAction.Origin == CoordinatesOrigin.CenterTop)
            {
                int newX = actualCenterX - (originalCenterX - position.X);
                position = new Point(newX, position.Y);
            }
            else if (_mouseAction.Origin == CoordinatesOrigin.CenterBottom)
            {
                int newX = actualCenterX - (originalCenterX - position.X);
                int newY = screenSize.Height - (originalHeight - position.Y);
                position = new Point(newX, newY);
            }
            else if (_mouseAction.Origin == CoordinatesOrigin.CenterLeft)
            {
                int newY = actualCenterY - (originalCenterY - position.Y);
                position = new Point(position.X, newY);
            }
            else if (_mouseAction.Origin == CoordinatesOrigin.CenterRight)
            {
                // CenterRight anchors X to the right edge and Y to the vertical center.
                int newX = screenSize.Width - (originalWidth - position.X);
                int newY = actualCenterY - (originalCenterY - position.Y);
                position = new Point(newX, newY);
            }
            else if (_mouseAction.Origin == CoordinatesOrigin.Center)
            {
                int newX = actualCenterX - (originalCenterX - position.X);
                int newY = actualCenterY - (originalCenterY - position.Y);
                position = new Point(newX, newY);
            }

            _log.Info($"ActionMouse::GetScreenCoordinates Origin={_mouseAction.Origin}, Original: W={originalWidth} H={originalHeight} X={originalPosition.X} Y={originalPosition.Y}, Current: W={screenSize.Width} H={screenSize.Height} X={position.X} Y={position.Y}");
            // The anchored point is relative to the window; the screen service converts it to
            // screen coordinates using that window.
            position = _screen.ConvertToScreenCoordinates(appWindow, position);
            return position;
        }
    }
}
