namespace WelreVan.Common.WindowsApi
{
    /// <summary>
    /// A scroll bar's range, page and position, in the layout the Windows API uses; fMask says
    /// which fields are read or set.
    /// </summary>
    public struct SCROLLINFO
    {
        public uint cbSize;
        public uint fMask;
        public int nMin;
        public int nMax;
        public uint nPage;
        public int nPos;
        public int nTrackPos;
    }
}
