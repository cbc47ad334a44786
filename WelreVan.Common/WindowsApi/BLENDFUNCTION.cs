namespace WelreVan.Common.WindowsApi
{
    /// <summary>
    /// How a layered window is blended with what lies under it, in the layout the Windows API uses.
    /// </summary>
    public struct BLENDFUNCTION
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
