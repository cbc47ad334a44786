/*
 * Builds the scripting pieces: a custom user window, script utilities bound to dictated text,
 * variables, data sets, that window and an AppDomain, and a ScriptRunner pairing a script with
 * those utilities. Because of these parameters, the window is created first, then the utilities,
 * then the runner.
 */
using System.Collections.Generic;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.DataSets;
using FDScriptingContract;
using System;
using FDScriptingContract.Interactions;

namespace ApplicationControl.Core.Scripts
{
    public interface IScriptingFactory
    {
        ICustomUserWindow CreateCustomUserWindow();

        ScriptRunner CreateScriptRunner(
            IScript script,
            FDScriptingContract.Interactions.IScriptUtils scriptUtils);

        FDScriptingContract.Interactions.IScriptUtils CreateScriptUtils(
            string dictatedText,
            Dictionary<string, string> variables,
            List<DataSet> dataSets,
            ICustomUserWindow customUserWindow,
            AppDomain appDomain);
    }
}
