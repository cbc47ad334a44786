namespace SelsaLia.Core.UI
{
    /// <summary>
    /// The mouse action an InteractionEffect and its ElementBehavior answer to.
    /// </summary>
    public enum MouseInteractionType
    {
        LeftClick,
        LeftDoubleClick,
        RightClick,
        RightDoubleClick,
        Move,
        Drag
    }
}
