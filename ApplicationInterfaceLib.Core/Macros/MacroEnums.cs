namespace ApplicationInterfaceLib.Core.Macros
{
    /// <summary>
    /// The window point mouse coordinates are measured from; the alternative names of one point
    /// share its value.
    /// </summary>
    public enum CoordinatesOrigin
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        TopCenter,
        CenterTop = TopCenter,
        BottomCenter,
        CenterBottom = BottomCenter,
        LeftMiddle,
        CenterLeft = LeftMiddle,
        MiddleLeft = LeftMiddle,
        RightMiddle,
        CenterRight = RightMiddle,
        MiddleRight = RightMiddle,
        WindowCenter,
        Center = WindowCenter,
        MiddleCenter = WindowCenter,
    }

    /// <summary>
    /// Aliases share values: Left is LeftClick (0), Double is DoubleClick (1) and Right is
    /// RightClick (2).
    /// </summary>
    public enum MouseActionType
    {
        LeftClick,
        Left = LeftClick,
        DoubleClick,
        Double = DoubleClick,
        RightClick,
        Right = RightClick,
        MousedownMouseup,
        Move,
    }

    /// <summary>
    /// Simple is another name for TimeInMilliseconds, value 0, which is also the default.
    /// </summary>
    public enum DelayType
    {
        TimeInMilliseconds,
        Simple = TimeInMilliseconds,
        UntilWindowOpen,
    }

    /// <summary>
    /// SetFocus and Activate are one value, 0, so ActionWindow's default of Activate is also
    /// SetFocus.
    /// </summary>
    public enum WindowActionType
    {
        Activate,
        SetFocus = Activate,
        Maximize,
        Minimize,
        Restore,
        Close,
        GetList,
    }
}
