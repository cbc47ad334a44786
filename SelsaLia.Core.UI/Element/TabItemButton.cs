namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// Tab header button; its platform renderer draws the StandardButton gradient, hover overlay and
    /// aligned caption. Whether the tab is selected is kept by TabItemBehavior.IsSelected.
    /// </summary>
    public class TabItemButton : StandardButton
    {
    }
}
