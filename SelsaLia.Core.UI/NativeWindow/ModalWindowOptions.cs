/*
 * Holds the settings a window manager uses to show a modal window, and offers two factory presets.
 * Each preset getter builds a fresh instance, so a caller may change its copy before passing it
 * on, as the pages here do.
 */
using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.NativeWindow
{
    public class ModalWindowOptions
    {
        public bool Movable { get; set; }
        public bool HasShadow { get; set; }
        public bool Resizable { get; set; }
        public bool Minimizable { get; set; }
        public float XOffsetFromWindow { get; set; }
        public float YOffsetFromWindow { get; set; }
        public bool ContentLayoutExpandsUp { get; set; }
        public bool AbsolutePosition { get; set; }
        public Color BackgroundColor { get; set; }
        public bool CustomShape { get; set; }
        public bool Opaque { get; set; }
        public WindowLevel Level { get; set; }
        public bool Activate { get; set; }
        /// <summary>
        /// The only property with a non-default initial value, so any plain new instance, including
        /// the AppModalDialog preset, starts with CanBeKey true.
        /// </summary>
        public bool CanBeKey { get; set; } = true;
        public string Parent { get; set; }
        public bool AppModal { get; set; }

        /// <summary>
        /// These are public delegate fields rather than events, so any holder of the options can
        /// replace or invoke them directly.
        /// </summary>
        public EventHandler OnKeyWindowForfeit;
        public EventHandler OnWindowBecomeKey;

        public static ModalWindowOptions StandardDialog
        {
            get
            {
                return new ModalWindowOptions
                {
                    Movable = true,
                    HasShadow = true,
                    Resizable = false,
                    Minimizable = true,
                    XOffsetFromWindow = 0,
                    YOffsetFromWindow = 0,
                    AbsolutePosition = false,
                    BackgroundColor = Color.Transparent,
                    CustomShape = false,
                    Opaque = true,
                    Level = WindowLevel.Normal,
                    Activate = true,
                    CanBeKey = true
                };
            }
        }

        /// <summary>
        /// Leaves Resizable, Minimizable and Activate false and CanBeKey true, and raises the
        /// window to the TopToAll level with a non-opaque custom shape.
        /// </summary>
        public static ModalWindowOptions AppModalDialog
        {
            get
            {
                return new ModalWindowOptions
                {
                    Movable = true,
                    XOffsetFromWindow = 0,
                    YOffsetFromWindow = 0,
                    HasShadow = true,
                    BackgroundColor = Color.Transparent,
                    CustomShape = true,
                    Opaque = false,
                    Level = WindowLevel.TopToAll,
                    AppModal = true,
                };
            }
        }
    }
}
