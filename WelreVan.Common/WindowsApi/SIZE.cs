namespace WelreVan.Common.WindowsApi
{
    /// <summary>
    /// A width and height, in the layout the Windows API uses.
    /// </summary>
    public struct SIZE
    {
        public int cx;
        public int cy;
    }
}
