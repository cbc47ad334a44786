namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// Where the wrappers find the native speech client.
    /// </summary>
    internal static class CLRPlugin
    {
        // name of the native library every wrapper imports from
        public const string cResourceLocation = "AnyModalCaptureCLR";
    }
}
