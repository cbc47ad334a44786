/*
 * Builds an executor for one macro action, given the variable values and data sets it may use.
 */
using ApplicationInterfaceLib.Core.DataSets;
using ApplicationInterfaceLib.Core.Macros;
using System.Collections.Generic;

namespace ApplicationControl.Core.Macros
{
    public interface IMacroActionExecutorFactory
    {
        IMacroActionExecutor Create(IMacroAction macroAction, Dictionary<string, string> variables, List<DataSet> dataSets);
    }
}
