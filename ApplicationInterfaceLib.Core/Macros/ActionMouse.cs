/*
 * Stores a mouse action as an event type plus coordinates measured from a chosen corner, edge
 * midpoint or centre of the window, together with two window dimensions. TranslateToRelativeCoords
 * turns a client-area cursor point into such coordinates, and Equals matches two actions with a
 * small tolerance on X and Y and exact comparison of everything else.
 */
using System;
using System.Drawing;
using ApplicationControl.Core.Extensions;

namespace ApplicationInterfaceLib.Core.Macros
{
    /// <summary>
    /// encapsulates settings to represent a mouse event action that can be simulated by the agent
    /// </summary>
    public class ActionMouse : ActionBase
    {
        public MouseActionType Type { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public int OriginalWindowWidth { get; set; }
        public int OriginalWindowHeight { get; set; }
        public CoordinatesOrigin Origin { get; set; }

        /// <summary>
        /// Defaults to a left click measured from the top-left corner.
        /// </summary>
        public ActionMouse()
        {
            Type = MouseActionType.LeftClick;
            Origin = CoordinatesOrigin.TopLeft;
        }

        public override IMacroAction CloneDeep()
        {
            return new ActionMouse
            {
                Type = Type,
                X = X,
                Y = Y,
                OriginalWindowWidth = OriginalWindowWidth,
                OriginalWindowHeight = OriginalWindowHeight,
                Origin = Origin,
                ParameterName = ParameterName,
                ParameterValue = ParameterValue
            };
        }

        /// <summary>
        /// Each case measures the distance from the chosen origin, counting inward from the right
        /// or bottom edge and signed from a centre line. With client size 800x600 and cursor (700,
        /// 100): TopRight gives (100, 100), BottomLeft gives (700, 500), and WindowCenter gives
        /// (300, -200).
        /// </summary>
        public static Point TranslateToRelativeCoords(CoordinatesOrigin origin, Size clientSize, Point clientCursorPoint)
        {
            double relativeX, relativeY;
            switch (origin) {
                case CoordinatesOrigin.TopLeft:
                    relativeX = clientCursorPoint.X;
                    relativeY = clientCursorPoint.Y;
                    break;
                case CoordinatesOrigin.TopRight:
                    relativeX = clientSize.Width - clientCursorPoint.X;
                    relativeY = clientCursorPoint.Y;
                    break;
                case CoordinatesOrigin.BottomLeft:
                    relativeX = clientCursorPoint.X;
                    relativeY = clientSize.Height - clientCursorPoint.Y;
                    break;
                case CoordinatesOrigin.BottomRight:
                    relativeX = clientSize.Width - clientCursorPoint.X;
                    relativeY = clientSize.Height - clientCursorPoint.Y;
                    break;
                case CoordinatesOrigin.TopCenter:
                    // Width / 2 is integer division, so for an odd width such as 801 the centre
                    // line is at 400.
                    relativeX = clientCursorPoint.X - clientSize.Width / 2;
                    relativeY = clientCursorPoint.Y;
                    break;
                case CoordinatesOrigin.BottomCenter:
                    relativeX = clientCursorPoint.X - clientSize.Width / 2;
                    relativeY = clientSize.Height - clientCursorPoint.Y;
                    break;
                case CoordinatesOrigin.LeftMiddle:
                    relativeX = clientCursorPoint.X;
                    relativeY = clientCursorPoint.Y - clientSize.Height / 2;
                    break;
                case CoordinatesOrigin.RightMiddle:
                    relativeX = clientSize.Width - clientCursorPoint.X;
                    relativeY = clientCursorPoint.Y - clientSize.Height / 2;
                    break;
                case CoordinatesOrigin.WindowCenter:
                    relativeX = clientCursorPoint.X - clientSize.Width / 2;
                    relativeY = clientCursorPoint.Y - clientSize.Height / 2;
                    break;
                // Any origin value outside the nine listed cases throws.
                default: throw new ArgumentOutOfRangeException(nameof(origin));
            }

            return new Point((int) Math.Ceiling(relativeX), (int) Math.Ceiling(relativeY));
        }

        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionMouse;
            if (action == null)
                return false;

            // Unlike most actions here, equality also covers ParameterName and ParameterValue; X
            // and Y match within 0.01, so 10.005 equals 10.0.
            return action.Type == Type && action.X.IsAboutEqualTo(X, 0.01f) && action.Y.IsAboutEqualTo(Y, 0.01f) && action.OriginalWindowWidth == OriginalWindowWidth && action.OriginalWindowHeight == OriginalWindowHeight &&
                   action.Origin == Origin && action.ParameterName == ParameterName && action.ParameterValue == ParameterValue;
        }
    }
}
