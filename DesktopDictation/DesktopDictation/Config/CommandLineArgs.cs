/*
 * Parses a command line into a map from CmdLineAction to its value list and exposes flags derived
 * from that map. Text before the first "--" is dropped, and the rest is split on "--". The first
 * word of each piece is matched case-insensitively against CmdLineAction; unknown actions are
 * printed and skipped. ToList and ToString turn the map back into text, and ToString hides signin
 * values by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Configuration.Core;

namespace DesktopDictation.Config
{
    /// <summary>
    /// Defines command line argument formatting and behavior
    /// </summary>
    public class CommandLineArgs
    {
        /// <summary>
        /// Public switch ORed into DisableAutoLogin, so code can turn autologin off without the
        /// flag appearing on the command line.
        /// </summary>
        public bool inherentlyDisableAutologin = false;
        public readonly Dictionary<CmdLineAction, IList<string>> CommandLineArguments = new Dictionary<CmdLineAction, IList<string>> ();

        /// <summary>
        /// Joins the elements with single spaces, so the original quoting is lost and an element
        /// containing spaces splits into separate values.
        /// </summary>
        public CommandLineArgs(string[] argArray) : this(string.Join(" ", argArray))
        { }

        public CommandLineArgs (string argStr)
        {
            if (!argStr.Contains ("--"))
                return;

            argStr = argStr.Substring (argStr.IndexOf ("--")); // ignore anything before the first -- since commandline will include exe name and we can't guarantee quotes around it

            // Because the text is split on "--", any value that itself contains "--" starts a new
            // argument. Example: app.exe --signin user pass --nosplash gives signin with [user,
            // pass] and NoSplash with no values.
            var args = argStr
                .Split (new [] { "--" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Trim()); // we need to trim each final entry here, since we removed purely via spaces

            if (!args.Any ())
                return;

            foreach (var arg in args)
            {
                var firstSpace = arg.IndexOf (' ');
                string actionStr = (firstSpace >= 0 ? arg.Substring (0, firstSpace) : arg);
                string valuesStr = (firstSpace >= 0 ? arg.Substring (firstSpace + 1) : string.Empty);

                CmdLineAction action;
                if (!Enum.TryParse (actionStr, true, out action))
                {
                    Console.WriteLine (actionStr + " is not a valid argument");
                    continue;
                }

                List<string> values = new List<string> ();
                if (!string.IsNullOrEmpty (valuesStr))
                {
                    // json string should be the only action with spaces deliniating different args
                    if (action == CmdLineAction.AppSettingsJson)
                    {
                        values = new List<string> { valuesStr };
                    }
                    else
                    {
                        // Split with no arguments splits on every whitespace character, so two
                        // spaces in a row yield an empty string value.
                        values = valuesStr.Split().ToList(); // default is to split on any whitespace - reference method overload and send an arg if we need to change this
                    }
                }

                // Add throws ArgumentException when the same action appears twice.
                CommandLineArguments.Add (action, values);
            }
        }

        /// <summary>
        /// Produces action names without the "--" prefix, each followed by its values, for example
        /// [signin, user, pass].
        /// </summary>
        public List<string> ToList ()
        {
            List<string> args = new List<string> ();
            foreach (var keyValuePair in CommandLineArguments)
            {
                args.Add (keyValuePair.Key.ToString ());

                foreach (var arg in keyValuePair.Value)
                {
                    args.Add (arg);
                }
            }

            return args;
        }

        public bool HideUIOnStartup => CommandLineArguments.ContainsKey (CmdLineAction.HideUIOnStartup);
        public bool DisableAutoLogin => CommandLineArguments.ContainsKey (CmdLineAction.DisableAutoLogin) || inherentlyDisableAutologin;
        public bool FDLaunch => CommandLineArguments.ContainsKey (CmdLineAction.FDLaunch);
        /// <summary>
        /// HideUIOnStartup or FDLaunch also imply NoSplash.
        /// </summary>
        public bool NoSplash => CommandLineArguments.ContainsKey (CmdLineAction.NoSplash) || HideUIOnStartup || FDLaunch;
        public bool ShowPillAfterLogin => CommandLineArguments.ContainsKey (CmdLineAction.ShowPillAfterLogin);
        /// <summary>
        /// Falls back to "{}" when the action is missing or has no value, which gives an empty JSON
        /// object.
        /// </summary>
        public string AppSettingsJson => CommandLineArguments.ContainsKey (CmdLineAction.AppSettingsJson) && CommandLineArguments[CmdLineAction.AppSettingsJson].Count > 0 ? CommandLineArguments[CmdLineAction.AppSettingsJson][0] : "{}";
        public string Time2FileName => CommandLineArguments.ContainsKey(CmdLineAction.Time2FileName) ? CommandLineArguments[CmdLineAction.Time2FileName][0] : String.Empty;
        public bool RunningInPortableMode => CommandLineArguments.ContainsKey(CmdLineAction.RunningInPortableMode);
        public bool SkipSettingsDownload => CommandLineArguments.ContainsKey(CmdLineAction.SkipSettingsDownload);
        public bool ActionQuit => CommandLineArguments.ContainsKey (CmdLineAction.quit);
        /// <summary>
        /// True only when no recognized action was parsed; unknown actions don't count.
        /// </summary>
        public bool ActionNone => CommandLineArguments.Count == 0;
        public bool SSOUser => CommandLineArguments.ContainsKey(CmdLineAction.ssouser);
        
        /// <summary>
        /// Any of these six actions, including quit, counts as a connect action.
        /// </summary>
        public bool ActionConnect => CommandLineArguments.ContainsKey (CmdLineAction.ssogui) ||
                                     CommandLineArguments.ContainsKey (CmdLineAction.signin) ||
                                     CommandLineArguments.ContainsKey (CmdLineAction.signout) ||
                                     CommandLineArguments.ContainsKey (CmdLineAction.quit) ||
                                     CommandLineArguments.ContainsKey (CmdLineAction.nogui) ||
                                     CommandLineArguments.ContainsKey (CmdLineAction.ssouser);

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// With scrubbing, signin with exactly two values prints the first value and hides the
        /// second, for example " --signin user &lt;password&gt;". Any other count prints only
        /// numbered placeholders. Other actions print all their values.
        /// </summary>
        public string ToString(bool scrubPassword)
        {
            var sb = new StringBuilder();
            foreach (var nameValue in CommandLineArguments)
            {
                sb.Append(string.Format(" --{0}", nameValue.Key));
                if(scrubPassword && nameValue.Key == CmdLineAction.signin)
                {
                    if(nameValue.Value.Count == 2)
                    {
                        // the first parameter is username
                        sb.Append(" " + nameValue.Value.First());
                        sb.Append(" <password>");
                    }
                    else
                    {
                        for (int i = 0; i < nameValue.Value.Count; i++)
                        {
                            sb.Append(string.Format(" <unknownParameter{0}>", i));
                        }
                    }
                }
                else
                {
                    foreach (var val in nameValue.Value.ToArray())
                    {
                        sb.Append(" " + val);
                    }
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// ArgumentException with the fixed message "Invalid Operation" and the given parameter name.
    /// </summary>
    public class InteractiveArgumentException : ArgumentException
    {
        public InteractiveArgumentException(string paramName):base("Invalid Operation", paramName)
        {
            
        }
    }
}
