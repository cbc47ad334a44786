/*
 * Applies account rules from a document-model XML string to an IUserSettings; the second method
 * adds a flag for user-settings priority.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("E2D71218-53F6-4E8F-9D3D-926EF8D8A180")]
    public interface IInteractiveTools : IRefObject, IDisposable
    {
        /// <summary>
        /// Fixed DispIds keep late-bound callers on the same methods even if the declarations are
        /// reordered.
        /// </summary>
        [DispId(1)]
        void SetAccountRules(IUserSettings iUserSettings, string documentModelXml);
        
        [DispId(2)]
        void SetAccountRulesWithUserSettingsPriority(IUserSettings iUserSettings, string documentModelXml, bool userSettingsPriority);
    }
}
