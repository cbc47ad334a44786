using System.Runtime.InteropServices;

namespace FDScriptingContract.Interactions
{
    /// <summary>
    /// Implement Image Searching related Windows API and styling to match the structure of ScriptUtils
    /// </summary>
    [ComVisible(true)]
    public interface IImageSearching
    {
        /// <summary>
        /// The default window title is the literal "[ACTIVE]". Callers that omit it depend on that
        /// exact string.
        /// </summary>
        Models.BoundingRectangleWrapper FindImageInWindow(string imagePath, string title = "[ACTIVE]");
        Models.BoundingRectangleWrapper FindImageOnPrimaryScreen(string imagePath);
        Models.BoundingRectangleWrapper FindImageOnAllScreens(string imagePath);
        /// <summary>
        /// The region is given as origin plus size, not as two corners.
        /// </summary>
        Models.BoundingRectangleWrapper FindImageInRegion(string imagePath, int x, int y, int width, int height);
    }
}
