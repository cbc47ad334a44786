/*
 * Callback signature receiving the updated list of scripted application handlers.
 */
using System.Collections.Generic;

namespace SelsaLia.Core.ApplicationHandlers
{
    public delegate void ApplicationHandlersChangedDelegate(List<ScriptedApplicationHandler> appHandlers);

}
