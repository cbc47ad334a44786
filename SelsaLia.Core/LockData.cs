namespace SelsaLia.Core
{
    /// <summary>
    /// Why an item (word, command, command group, button mapping) cannot be changed by this user:
    /// the lock icon to show next to it and the banner text shown when it is opened. An empty icon
    /// path means the item is not locked.
    /// </summary>
    public class LockData
    {
        public string LockIconPath { get; set; }

        public string Banner { get; set; }
    }
}
