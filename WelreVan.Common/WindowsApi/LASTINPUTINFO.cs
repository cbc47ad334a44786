namespace WelreVan.Common.WindowsApi
{
    /// <summary>
    /// The tick count of the last input event, in the layout the Windows API uses.
    /// </summary>
    public struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }
}
