using ApplicationControl.Core.Scripts;

namespace SelsaLia.Core.ApplicationHandlers
{
    /// <summary>
    /// A scripted application handler as the field and app managers keep it; name, window title,
    /// script and comparison come from ScriptedApplicationHandlerBase.
    /// </summary>
    public class ScriptedApplicationHandler : ScriptedApplicationHandlerBase
    {
    }
}
