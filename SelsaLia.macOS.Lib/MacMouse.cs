using System.Threading;
using AppKit;
using CoreGraphics;
using DesktopDictation.DictationTarget;

namespace SelsaLia.macOS.Lib
{
    /// <summary>
    /// Mouse moves and clicks as CGEvents posted to the system. Coordinates are global screen
    /// points with the origin at the top left of the main screen, as CGEvents take them. Like the
    /// AutoIt calls whose shape IMouse has, the result is 1 on success and 0 for an unknown button.
    /// </summary>
    public class MacMouse : IMouse
    {
        private const int NoCoordinate = -2147483647;
        private const int MoveSteps = 10;

        public int Click(string button = "LEFT", int x = NoCoordinate, int y = NoCoordinate, int numClicks = 1, int speed = -1)
        {
            CGEventType down, up;
            CGMouseButton mouseButton;
            switch ((button ?? "LEFT").ToUpperInvariant())
            {
                case "LEFT":
                case "PRIMARY":
                case "MAIN":
                    down = CGEventType.LeftMouseDown; up = CGEventType.LeftMouseUp; mouseButton = CGMouseButton.Left;
                    break;
                case "RIGHT":
                case "SECONDARY":
                case "MENU":
                    down = CGEventType.RightMouseDown; up = CGEventType.RightMouseUp; mouseButton = CGMouseButton.Right;
                    break;
                case "MIDDLE":
                    down = CGEventType.OtherMouseDown; up = CGEventType.OtherMouseUp; mouseButton = CGMouseButton.Center;
                    break;
                default:
                    return 0;
            }

            if (x != NoCoordinate && y != NoCoordinate)
                Move(x, y, speed);

            var position = CurrentPosition();
            for (int i = 0; i < numClicks; i++)
            {
                CGEvent.Post(new CGEvent(null, down, position, mouseButton), CGEventTapLocation.HID);
                CGEvent.Post(new CGEvent(null, up, position, mouseButton), CGEventTapLocation.HID);
            }
            return 1;
        }

        /// <summary>
        /// With a speed the pointer moves there in steps, speed milliseconds apart; without one
        /// (-1 or 0) it jumps.
        /// </summary>
        public int Move(int x, int y, int speed = -1)
        {
            var start = CurrentPosition();
            int steps = speed > 0 ? MoveSteps : 1;
            for (int i = 1; i <= steps; i++)
            {
                var point = new CGPoint(start.X + (x - start.X) * i / steps, start.Y + (y - start.Y) * i / steps);
                CGEvent.Post(new CGEvent(null, CGEventType.MouseMoved, point, CGMouseButton.Left), CGEventTapLocation.HID);
                if (speed > 0)
                    Thread.Sleep(speed);
            }
            return 1;
        }

        /// <summary>
        /// AppKit gives the pointer with the origin at the bottom left; CGEvents want the top left.
        /// </summary>
        private static CGPoint CurrentPosition()
        {
            var location = NSEvent.CurrentMouseLocation;
            return new CGPoint(location.X, NSScreen.Screens[0].Frame.Height - location.Y);
        }
    }
}
