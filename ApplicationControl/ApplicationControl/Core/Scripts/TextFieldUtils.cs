using ApplicationInterfaceLib.Core;
using FDScriptingContract.Interactions;

namespace ApplicationControl.Core.Scripts
{
    /// <summary>
    /// Provides utility methods for text fields
    /// Those methods are exposed to the script runner environment
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TextFieldUtils : ITextFieldUtils
    {
        /// <summary>
        /// Scripts reach this application's text only through this field. A null app fails on the
        /// first call.
        /// </summary>
        private readonly IApplicationTextField _app;

        public TextFieldUtils(IApplicationTextField app)
        {
            _app = app;
        }

        public string GetAllText()
        {
            return _app.GetAllText();
        }
    }
}
