using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using ApplicationControl.Core.Remote;
using ApplicationInterfaceLib.Core.DataSets;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using log4net;
using SelsaLia.Core.DictationTarget;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// Makes the user's commands (macros) work: each command's grammar is registered as a voice
    /// command, and a recognized command, or one that a mapped button or another requestor asks
    /// for, runs its steps in the focused application when it is available there. The commands
    /// are registered again whenever the user's settings change.
    /// </summary>
    public class MacroManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A field id is this prefix followed by the MacroID. LoadMacros and
        /// FieldCommand_Recognized find a command's field by that id.
        /// </summary>
        private const string FieldIdPrefix = "SelsaLia.Core.Macros.";
        /// <summary>
        /// Every rule starts with this JSGF header. The full rule is the header followed by "public
        /// &lt;command&gt; = (...);".
        /// </summary>
        private const string GrammarHeader = "#JSGF V1.0 ASCII en;grammar FDTemporaryGrammarID;\n";

        private readonly FieldManagerMacros _fieldManager;
        private readonly IMacroActionExecutorFactory _executorFactory;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly ActivityLogCollector _activityLog;
        private readonly IMacroAvailabilityDescription _availabilityDescription;
        private readonly RemoteAppManager _remoteAppManager;
        private readonly object _lock = new object();
        /// <summary>
        /// Maps each field id to its group and command. This map, _groups and _dataSets are read
        /// and replaced only under _lock.
        /// </summary>
        private readonly Dictionary<string, (MacroGroup Group, Macro Macro)> _fields = new Dictionary<string, (MacroGroup, Macro)>();
        private List<MacroGroup> _groups = new List<MacroGroup>();
        private List<DataSet> _dataSets = new List<DataSet>();

        /// <summary>
        /// Raised when a command has run all its steps (or stopped on a failed one).
        /// </summary>
        public event EventHandler MacroCompleted;

        public MacroManager(FieldManagerMacros fieldManager, IMacroActionExecutorFactory executorFactory, IApplicationTextFieldMonitor textFieldMonitor,
            UserSettingsMonitor settingsMonitor, ActivityLogCollector activityLog, IMacroAvailabilityDescription availabilityDescription,
            RemoteAppManager remoteAppManager, IEnumerable<IMacroExecutionRequestor> macroExecutionRequestors, IEnumerable<IActionExecutionRequestor> actionExecutionRequestors)
        {
            _fieldManager = fieldManager;
            _executorFactory = executorFactory;
            _textFieldMonitor = textFieldMonitor;
            _settingsMonitor = settingsMonitor;
            _activityLog = activityLog;
            _availabilityDescription = availabilityDescription;
            _remoteAppManager = remoteAppManager;

            foreach (var requestor in macroExecutionRequestors)
            {
                requestor.ExecuteMacro += Requestor_ExecuteMacro;
            }
            foreach (var requestor in actionExecutionRequestors)
            {
                // A requested action runs without the availability check, and its ToString()
                // serves as the dictated text.
                requestor.ExecuteAction += (action, variables, dataSets) => Play(action, variables, dataSets, action.ToString());
            }

            // Every settings change reloads and re-registers all commands, on whatever thread
            // raises ChangeDetected.
            _settingsMonitor.ChangeDetected += (sender, args) => LoadMacros();
            LoadMacros();
        }

        private void LoadMacros()
        {
            var groups = _settingsMonitor.GetMacros();
            var dataSets = _settingsMonitor.GetDataSets();
            var fields = new Dictionary<string, (MacroGroup, Macro)>();
            // Groups and commands that failed to read, and commands with grammar errors, get no
            // voice field. They still stay in _groups, so Requestor_ExecuteMacro can still find
            // them by name.
            foreach (var group in groups.Where(g => !g.DeserializationFailed))
            {
                foreach (var macro in group.Macros.Where(m => !m.DeserializationFailed && !m.HasGrammarError))
                {
                    // When two commands share a MacroID, the later one overwrites the earlier
                    // one's field.
                    fields[FieldIdPrefix + macro.MacroID] = (group, macro);
                }
            }

            List<string> oldIds;
            // The new map is built outside the lock and swapped in under it. A recognition that
            // arrives meanwhile sees either the old set or the new one, never a mix.
            lock (_lock)
            {
                _groups = groups;
                _dataSets = dataSets;
                oldIds = _fields.Keys.ToList();
                _fields.Clear();
                foreach (var field in fields)
                {
                    _fields.Add(field.Key, field.Value);
                }
            }

            // Every old field is removed before any new one is added, including ids present in
            // both loads. Until the loop below finishes, some commands have no field.
            oldIds.ForEach(id => _fieldManager.Remove(id));
            foreach (var field in fields)
            {
                var rule = GrammarHeader + "public <command> = " + MacroRule(field.Value.Item2) + ";";
                // Parameters are filled from the data sets read together with these groups.
                _fieldManager.Add(new FieldCommand(GrammarBuilder.AddParametersToGrammar(rule, dataSets).ToString(), field.Key, FieldCommand_Recognized));
            }

            _log.Info($"registered {fields.Count} commands of {groups.Count} groups");
        }

        /// <summary>
        /// The action of every command's field: runs the command the recognized field belongs to.
        /// </summary>
        private void FieldCommand_Recognized(object result)
        {
            var args = (ResultFinalizedEventArgs)result;
            (MacroGroup Group, Macro Macro) field;
            lock (_lock)
            {
                // A field that a reload has dropped since it was recognized is ignored.
                if (!_fields.TryGetValue(args.FieldId, out field))
                {
                    return;
                }
            }

            // A spoken command gets no extra variables beyond its own.
            Execute(field.Group, field.Macro, args.DictationText, new Dictionary<string, string>());
        }

        /// <summary>
        /// A command's own grammar when it has one, else its spoken name.
        /// </summary>
        private static string MacroRule(Macro macro)
        {
            // Surrounding whitespace and trailing semicolons are stripped because the rule adds
            // its own ";". For example, the grammar "open file;" becomes "(open file)".
            return string.IsNullOrWhiteSpace(macro.Grammar) ? "(" + macro.SpokenForm + ")" : "(" + macro.Grammar.Trim().TrimEnd(';') + ")";
        }

        private bool Requestor_ExecuteMacro(MacroExecutionDetails details, Dictionary<string, string> variables)
        {
            MacroGroup group;
            Macro macro;
            lock (_lock)
            {
                // Commands are matched by DisplayForm, ignoring case in the current culture. The
                // first group holding a match wins, and within it the first matching command.
                group = _groups.FirstOrDefault(g => g.Macros.Any(m => string.Equals(m.DisplayForm, details.CommandName, StringComparison.CurrentCultureIgnoreCase)));
                // First cannot throw here, because the group was chosen for holding a match.
                macro = group?.Macros.First(m => string.Equals(m.DisplayForm, details.CommandName, StringComparison.CurrentCultureIgnoreCase));
            }

            if (macro == null)
            {
                _log.Warn($"no command named {details.CommandName}");
                return false;
            }

            return Execute(group, macro, details.DictatedText, variables);
        }

        /// <summary>
        /// Runs the command unless it is not available in the focused application. The steps run
        /// off the calling thread; the command's own variables are overridden by the given ones.
        /// </summary>
        private bool Execute(MacroGroup group, Macro macro, string dictatedText, Dictionary<string, string> variables)
        {
            // The name is logged before the availability check, so a skipped command is logged
            // too.
            _activityLog.AppendLine("ActivityLog.Log.Command.NameHeader", macro.DisplayForm);
            if (!IsAvailable(group, macro))
            {
                _log.Info($"command {macro.DisplayForm} is not available here: {_availabilityDescription.DescribeAvailability(group, macro)}");
                _activityLog.AppendLine("ActivityLog.Log.SkippedHeader");
                _activityLog.AppendLine();
                return false;
            }

            // Requested variables override the command's own variables of the same name. For
            // example, if the command has a=1 and the request has a=2, the run gets a=2.
            var allVariables = new Dictionary<string, string>(macro.Variables);
            foreach (var variable in variables)
            {
                allVariables[variable.Key] = variable.Value;
            }

            List<DataSet> dataSets;
            lock (_lock)
            {
                // Only the reference is taken. A reload assigns a new list, so this run keeps the
                // data sets it started with.
                dataSets = _dataSets;
            }

            Play(macro.Action, allVariables, dataSets, dictatedText);
            return true;
        }

        private void Play(IMacroAction action, Dictionary<string, string> variables, List<DataSet> dataSets, string dictatedText)
        {
            var executor = _executorFactory.Create(action, variables, dataSets);
            executor.DictatedText = dictatedText;
            // Completed is forwarded as MacroCompleted on whatever thread the executor raises it.
            executor.Completed += (sender, args) => MacroCompleted?.Invoke(this, EventArgs.Empty);
            // The steps run on the thread pool, and Execute returns true before they run. An
            // exception is logged and written to the activity log, not rethrown.
            Task.Run(() =>
            {
                try
                {
                    executor.Play(_textFieldMonitor);
                }
                catch (Exception e)
                {
                    _log.Error($"command {dictatedText} failed", e);
                    _activityLog.AppendLine("ActivityLog.Log.Error", e.Message);
                }
            });
        }

        /// <summary>
        /// The command's availability, or its group's when it takes the group's, is checked
        /// against the focused window: its title must contain one of the window names, its process
        /// must be one of the applications' and none of the blacklist's.
        /// </summary>
        private bool IsAvailable(MacroGroup group, Macro macro)
        {
            // All three lists and IsAlwaysEnabled come from the same source: the group when
            // AvailabilityFromGroup is set, else the command.
            var windowNames = macro.AvailabilityFromGroup ? group.WindowNames : macro.WindowNames;
            var applications = macro.AvailabilityFromGroup ? group.Applications : macro.Applications;
            var blacklist = macro.AvailabilityFromGroup ? group.ApplicationsBlacklist : macro.ApplicationsBlacklist;
            if (macro.AvailabilityFromGroup ? group.IsAlwaysEnabled : macro.IsAlwaysEnabled)
            {
                return true;
            }

            var window = _textFieldMonitor.FocusAppWin;
            // With no focused window, the title and process are empty. A window-name or
            // application list then never matches, and the blacklist never excludes.
            var title = window?.GetWindowTitle() ?? string.Empty;
            var process = window?.GetProcessName() ?? string.Empty;

            // Only one rule decides, in this order: window names if there are any, else
            // applications, else the blacklist. For example, a command with both window names and
            // a blacklist ignores the blacklist.
            if (windowNames != null && windowNames.Any())
            {
                // Empty names are skipped. An empty name would otherwise match every title.
                return windowNames.Any(n => !string.IsNullOrEmpty(n) && title.IndexOf(n, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }

            bool IsProcessOf(MacroApplication app) =>
                app.ProcessNames != null && app.ProcessNames.Any(p => string.Equals(p, process, StringComparison.OrdinalIgnoreCase));

            if (applications != null && applications.Any())
            {
                return applications.Any(IsProcessOf);
            }

            // A command with none of the three lists is available everywhere.
            return blacklist == null || !blacklist.Any(IsProcessOf);
        }
    }
}
