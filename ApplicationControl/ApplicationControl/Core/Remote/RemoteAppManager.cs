/*
 * Keeps one connector channel per process id and passes the channels' events on to this manager's
 * subscribers. GetInstance resolves a window to a process id, then checks ApplicationCitrix,
 * ApplicationTerminalServices, ApplicationVMWareBridged and LocalConnectorFactory in that order.
 * It creates and registers the first channel that matches and wires its events into this instance;
 * for ApplicationCitrix it also opens a RemoteSSO channel. InitializeRunningProcesses runs the
 * same registration in the background for processes already running in the current session. The
 * channel maps are static and shared by all instances behind one lock, and a channel leaves them
 * when it raises ChannelDisconnected.
 */
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.ButtonMapping;
using ApplicationControl.Core.NotificationDisplay;
using Configuration.Core;
using DesktopDictation.DictationTarget;
using log4net;
using WelreVan.VCC.Channels;
using Newtonsoft.Json;
using RemoteClient;
using RemoteContract;
using ResourceManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ApplicationControl.Core.Remote
{
    public class RemoteAppManager
    {
        /// <summary>
        /// Most of these events are raised again with this manager as sender, from lambdas attached
        /// in GetInstance. Subscribers therefore see the manager, not the channel, for those
        /// events.
        /// </summary>
        public event EventHandler ActiveWindowChanged;
        public event ApplicationRemoteService.ConnectedToServerEventHandler ConnectedToServer;
        public event EventHandler<SSOUserUpdatedArgs> SSOUserUpdated;
        public event EventHandler<ScriptFieldAddedArgs> ScriptFieldAdded;
        public event EventHandler<ScriptFieldRemovedArgs> ScriptFieldRemoved;
        public virtual event ApplicationRemoteService.TargetApplicationStateUpdatedEventHandler TargetApplicationStateUpdated;
        public virtual event ApplicationRemoteService.TargetApplicationStateUpdated2EventHandler TargetApplicationStateUpdated2;
        public event EventHandler EmrApplicationClosed;
        public event EventHandler<ExecuteBuiltInCommandArgs> ExecuteBuiltInCommand;
        public event EventHandler<SetTargetWindowArgs> SetTargetWindow;
        public event EventHandler<HeardWordArgs> HeardWord;
        public event EventHandler<SetMicrophoneArgs> SetMicrophone;
        public event EventHandler<AddCapdAlertJsonArgs> AddCapdAlertJson;
        public event EventHandler<RemoveCapdAlertArgs> RemoveCapdAlert;
        public event EventHandler ShowCapd;
        public event EventHandler HideCapd;
        public event EventHandler<SpeakTextArgs> SpeakText;
        public event EventHandler InterruptAnySpeechPlayback;
        public event EventHandler<SetCompletedStateArgs> SetCompletedState;
        public event EventHandler CloseConversation;
        public event EventHandler RecallConversation;
        public event EventHandler StartNewConversation;
        public event EventHandler<ShowListArgs> ShowList;
        public event EventHandler<ShowSentMessageArgs> ShowSentMessage;
        public event EventHandler ShowWaitingMessage;
        public event EventHandler<ShowReceivedMessageArgs> ShowReceivedMessage;
        public event EventHandler<AcknowledgeActionDoneArgs> AcknowledgeActionDone;
        public event EventHandler<ShowPatientArgs> ShowPatient;
        public event EventHandler<ShowSuggestionsArgs> ShowSuggestions;
        public event EventHandler<CommandExecutionFailedArgs> CommandExecutionFailed;
        public event EventHandler<BuiltInCommandExecutionFailedArgs> BuiltInCommandExecutionFailed;
        public event EventHandler<ScriptCompleteArgs> ScriptComplete;
        public event EventHandler<ScriptErrorArgs> ScriptException;
        public event EventHandler<AssistantScriptExceptionArgs> AssistantException;

        private readonly DesktopDictation.DictationTarget.IAppWindowFactory _appWindowFactory;
        private readonly IEnvironmentExt _environment;
        private readonly IActivityLogCollector _activityLogCollector;
        /// <summary>
        /// Sender of the last SSOUserUpdated that carried a user. It is recorded only while
        /// SSOUserUpdated has subscribers, and remoteApp_ChannelDisconnected compares against it to
        /// decide whether to send a logoff.
        /// </summary>
        private object _lastLogonSender;
        /// <summary>
        /// User from the most recent SetLogin call. remoteApp_SSOUserUpdated sends it back to a
        /// RemoteSSO channel that reports no user.
        /// </summary>
        private string _loggedInUser;

        /// <summary>
        /// Optional hook for an extra channel kind. While it is null, every `?.IsRemoteApp(...) ==
        /// true` test is false, so that kind is skipped in detection and in process id lookup.
        /// </summary>
        public static IFDConnectTestFactory LocalConnectorFactory;

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// These maps are static and shared by every RemoteAppManager instance. They are used from
        /// the InitializeRunningProcesses background task as well as from callers, so each access
        /// holds _mapsLock.
        /// </summary>
        private static readonly Dictionary<uint, ApplicationRemoteService> _remoteApps = new Dictionary<uint, ApplicationRemoteService>();
        private static readonly Dictionary<uint, DesktopDictation.DictationTarget.RemoteSSO> _ssoChannels = new Dictionary<uint, DesktopDictation.DictationTarget.RemoteSSO>();
        private static readonly HashSet<IntPtr> _remoteWindows = new HashSet<IntPtr>();
        private static readonly object _mapsLock = new object();

        /// <summary>
        /// Every instance subscribes to the static ApplicationVMWareBridged.RecheckSessionWindow
        /// event. The maps are static, but a channel's events reach only the instance whose
        /// GetInstance registered it.
        /// </summary>
        public RemoteAppManager(IAppWindowFactory appWindowFactory, IEnvironmentExt environment, IActivityLogCollector activityLogCollector)
        {
            _appWindowFactory = appWindowFactory;
            _environment = environment;
            _activityLogCollector = activityLogCollector;
            ApplicationVMWareBridged.RecheckSessionWindow += RemoteApp_ActiveWindowChanged;
        }
        /// <summary>
        /// Shorthand for the two-argument overload with isHostedTS false, so only the type checks
        /// decide the channel kind.
        /// </summary>
        public IApplicationTextField GetInstance(IAppWindow appWin)
        {
            return GetInstance(appWin, false);
        }
        /// <summary>
        /// Returns the text-field interface of the channel for the window's process, creating and
        /// registering the channel on first use. It returns null when no channel kind matches or
        /// when creation throws. Passing isHostedTS true forces ApplicationTerminalServices unless
        /// the ApplicationCitrix check matches first.
        /// </summary>
        public IApplicationTextField GetInstance(IAppWindow appWin, bool isHostedTS)
        {
            var procId = getProcessId(appWin);
            ApplicationRemoteService remoteApp;
            // The lookup and the registration are one step under the maps' lock, so the startup
            // scan and the focus tracker cannot both register the same process.
            lock (_mapsLock)
            {
                // getRemoteApp takes _mapsLock again. The lock is a Monitor, which can be
                // re-entered on the same thread, so this does not deadlock.
                remoteApp = getRemoteApp(procId);

                if (remoteApp == null)
                {
                    // Only the first branch that matches creates a channel. A window that more
                    // than one check would accept gets the earlier kind.
                    try
                    {
                        if (ApplicationCitrix.isRemoteApp(appWin))
                        {
                            remoteApp = new ApplicationCitrix(procId, appWin.GetTopWindowHandle(), _environment);
                        }
                        else if (isHostedTS || ApplicationTerminalServices.isRemoteApp(appWin))
                        {
                            remoteApp = new ApplicationTerminalServices(procId, appWin.GetTopWindowHandle(), _environment);
                        }
                        else if (ApplicationVMWareBridged.isRemoteApp(appWin))
                        {
                            remoteApp = new ApplicationVMWareBridged(procId, appWin.GetTopWindowHandle(), _environment);
                        }
                        else if(LocalConnectorFactory?.IsRemoteApp(appWin) == true)
                        {
                            remoteApp = new ApplicationFDConnectTest(procId, appWin.GetTopWindowHandle(), _environment, LocalConnectorFactory.CreateChannel());
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed construction is only logged. remoteApp stays null, nothing is
                        // registered, and the method returns null, so a later call tries again.
                        _log.Error($"{e.GetType()} creating RemoteApp for ProcId {procId} ({appWin}): {e.Message}");
                    }

                    if (remoteApp != null)
                    {
                        _log.Info($"Channel[{procId}] Adding ApplicationRemoteService {getProcessName(appWin)}");
                        // Dictionary.Add throws on a duplicate key. It is reached only when
                        // getRemoteApp returned null for this procId, so each process has at most one
                        // channel.
                        _remoteApps.Add(procId, remoteApp);
                        _remoteWindows.Add(remoteApp.WinHandle);
                        // These handlers are instance methods and lambdas of this manager, so the
                        // channel keeps this instance reachable for as long as the channel lives.
                        remoteApp.ConnectedToServer += remoteApp_ConnectedToServer;
                        remoteApp.ActiveWindowChanged += RemoteApp_ActiveWindowChanged;
                        remoteApp.ScriptFieldAdded += RemoteApp_ScriptFieldAdded;
                        remoteApp.ScriptFieldRemoved += RemoteApp_ScriptFieldRemoved;
                        remoteApp.SSOUserUpdated += remoteApp_SSOUserUpdated;
                        remoteApp.EmrApplicationClosed += RemoteApp_EmrApplicationClosed;
                        remoteApp.TargetApplicationStateUpdated += remoteApp_TargetApplicationStateUpdated;
                        remoteApp.TargetApplicationStateUpdated2 += remoteApp_TargetApplicationStateUpdated2;
                        remoteApp.ChannelDisconnected += remoteApp_ChannelDisconnected;
                        remoteApp.ShowNotification += RemoteApp_ShowNotification;
                        remoteApp.ShowLocalizedNotification += RemoteApp_ShowLocalizedNotification;
                        remoteApp.AddRAL += RemoteApp_AddRal;
                        // The lambdas drop the channel sender and raise the manager's event with
                        // `this`. Because they are anonymous they cannot be detached later.
                        remoteApp.ExecuteBuiltInCommand += (s, args) => ExecuteBuiltInCommand?.Invoke(this, args);
                        remoteApp.SetTargetWindow += (s, args) => SetTargetWindow?.Invoke(this, args);
                        remoteApp.HeardWord += (s, args) => HeardWord?.Invoke(this, args);
                        remoteApp.SetMicrophone += (s, args) => SetMicrophone?.Invoke(this, args);
                        remoteApp.AddCapdAlertJson += (s, args) => AddCapdAlertJson?.Invoke(this, args);
                        remoteApp.RemoveCapdAlert += (s, args) => RemoveCapdAlert?.Invoke(this, args);
                        remoteApp.ShowCapd += (s, args) => ShowCapd?.Invoke(this, args);
                        remoteApp.HideCapd += (s, args) => HideCapd?.Invoke(this, args);
                        remoteApp.SpeakText += (s, args) => SpeakText?.Invoke(this, args);
                        remoteApp.InterruptAnySpeechPlayback += (s, args) => InterruptAnySpeechPlayback?.Invoke(this, args);
                        remoteApp.SetCompletedState += (s, args) => SetCompletedState?.Invoke(this, args);
                        remoteApp.CloseConversation += (s, args) => CloseConversation?.Invoke(this, args);
                        remoteApp.RecallConversation += (s, args) => RecallConversation?.Invoke(this, args);
                        remoteApp.StartNewConversation += (s, args) => StartNewConversation?.Invoke(this, args);
                        remoteApp.ShowList += (s, args) => ShowList?.Invoke(this, args);
                        remoteApp.ShowSentMessage += (s, args) => ShowSentMessage?.Invoke(this, args);
                        remoteApp.ShowWaitingMessage += (s, args) => ShowWaitingMessage?.Invoke(this, args);
                        remoteApp.ShowReceivedMessage += (s, args) => ShowReceivedMessage?.Invoke(this, args);
                        remoteApp.AcknowledgeActionDone += (s, args) => AcknowledgeActionDone?.Invoke(this, args);
                        remoteApp.ShowPatient += (s, args) => ShowPatient?.Invoke(this, args);
                        remoteApp.ShowSuggestions += (s, args) => ShowSuggestions?.Invoke(this, args);
                        // This one is different: it writes straight to the injected activity log
                        // collector instead of re-raising an event.
                        remoteApp.WriteToActivityLog += RemoteApp_WriteToActivityLog;
                        remoteApp.CommandExeuctionFailed += (s, args) => CommandExecutionFailed?.Invoke(this, args);
                        remoteApp.BuiltInCommandExeuctionFailed += (s, args) => BuiltInCommandExecutionFailed?.Invoke(this, args);
                        remoteApp.ScriptComplete += (s, args) => ScriptComplete?.Invoke(this, args);
                        remoteApp.ScriptException += (s, args) => ScriptException?.Invoke(this, args);
                        remoteApp.AssistantException += (s, args) => AssistantException?.Invoke(this, args);
                    }
                }
                else if (!_remoteWindows.Contains(appWin.GetTopWindowHandle()))
                {
                    _remoteWindows.Remove(remoteApp.WinHandle);
                    _remoteWindows.Add(appWin.GetTopWindowHandle());
                    remoteApp.WinHandle = appWin.GetTopWindowHandle();
                }
            }

            // Everything below runs outside the lock, so calls into the channel do not block other
            // threads that use the maps.
            IApplicationTextField instance = null;

            if (remoteApp != null)
            {
                instance = remoteApp.GetInstance();
                if (remoteApp.FDConnectVersion > new Version(11, 0, 0, 0))
                {
                    remoteApp.GetScripting()?.SetBuiltinCommandIds(BuiltInCommandIds.Get());
                }

                // SSO channels exist only for ApplicationCitrix processes, with at most one per
                // process id.
                if (remoteApp is ApplicationCitrix)
                {
                    RemoteSSO remoteSSO = null;
                    lock (_mapsLock)
                    {
                        if (!_ssoChannels.TryGetValue(procId, out remoteSSO))
                        {
                            remoteSSO = new RemoteSSO(procId);
                            // A RemoteSSO whose StartSSOControl returns false is dropped and not
                            // cached. The next GetInstance for the process builds a new one and
                            // tries again.
                            if (remoteSSO.StartSSOControl())
                            {
                                _log.Info($"Channel[{procId}] Adding RemoteSSO {getProcessName(appWin)}");
                                remoteSSO.SSOUserUpdated += remoteApp_SSOUserUpdated;
                                remoteSSO.ChannelDisconnected += remoteApp_ChannelDisconnected;
                                _ssoChannels.Add(procId, remoteSSO);
                            }
                            else
                            {
                                remoteSSO = null;
                            }
                        }
                    }

                    if (remoteSSO != null)
                    {
                        // Called on every GetInstance for an ApplicationCitrix process, including
                        // when the SSO channel already existed. It runs outside the lock.
                        remoteSSO.RequestSSOUser();
                    }
                }
            }

            return instance;
        }
        /// <summary>
        /// A window whose top-level handle is already registered counts as remote without running
        /// the type checks. Otherwise the same checks as GetInstance decide, so this can be true
        /// before any channel exists.
        /// </summary>
        public static bool IsRemoteApp(IAppWindow appWin)
        {
            bool isKnownWindow;
            lock (_mapsLock)
            {
                isKnownWindow = _remoteWindows.Contains(appWin.GetTopWindowHandle());
            }
            return isKnownWindow ||
                    ApplicationCitrix.isRemoteApp(appWin) ||
                    ApplicationTerminalServices.isRemoteApp(appWin) ||
                    ApplicationVMWareBridged.isRemoteApp(appWin) ||
                    LocalConnectorFactory?.IsRemoteApp(appWin) == true;
        }
        /// <summary>
        /// Does nothing when the window's process has no channel.
        /// </summary>
        public void SaveCorrectionApp(IAppWindow appWin)
        {
            GetRemoteApp(appWin)?.SaveCorrectionApp();
        }
        /// <summary>
        /// Skips channels that are missing or report a version below 10.0.6101. Exceptions from the
        /// channel are logged and not rethrown.
        /// </summary>
        public void ClearCorrectionApp(IAppWindow appWin)
        {
            var remoteApp = GetRemoteApp(appWin);
            if (remoteApp == null)
            {
                return;
            }

            if (remoteApp.FDConnectVersion < new Version(10, 0, 6101))
            {
                return;
            }

            try
            {
                remoteApp?.ClearCorrectionApp();
            }
            catch (Exception ex)
            {
                _log.Error($"RemoteApp[{remoteApp.ProcId}] exception", ex);
            }
        }
        /// <summary>
        /// Sends the same JSON to every registered channel. It iterates over a snapshot, so
        /// channels added or dropped during the loop do not break it, and one channel throwing does
        /// not stop the rest.
        /// </summary>
        public void SetScriptedApplicationHandlers(string scriptedAppHandlersJson)
        {
            foreach (var remoteApp in Snapshot(_remoteApps.Values))
            {
                try
                {
                    remoteApp.SetScriptedApplicationHandlers(scriptedAppHandlersJson);
                }
                catch (Exception ex)
                {
                    _log.Error("RemoteApp[" + remoteApp.ProcId + "] exception", ex);
                }
            }
        }
        /// <summary>
        /// Does nothing without a channel for the window's process. Channel exceptions are logged,
        /// not passed to the caller.
        /// </summary>
        public void ProcessScriptResult(IAppWindow appWin, string fieldId, string resultDetailJson)
        {
            var procId = getProcessId(appWin);
            var remoteApp = getRemoteApp(procId);

            if (remoteApp != null)
            {
                try
                {
                    remoteApp.ProcessScriptResult(fieldId, resultDetailJson);
                }
                catch (Exception ex)
                {
                    _log.Error("RemoteApp[" + procId + "] exception", ex);
                }
            }
        }
        /// <summary>
        /// Returns at once; the scan runs on the thread pool. It registers channels through
        /// GetInstance, so any GetInstance call from a caller at the same time competes only for
        /// _mapsLock.
        /// </summary>
        public void InitializeRunningProcesses()
        {
            _log.Info("initializing");
            Task.Run(() =>
            {
                try
                {
                    var sessionId = Process.GetCurrentProcess().SessionId;
                    // GetProcesses runs once, but this query is lazy. Each of the three loops
                    // below filters the same array again by name.
                    var processes = Process.GetProcesses().Where(p => p.SessionId == sessionId);
                    foreach (var process in processes.Where(p => ApplicationCitrix.isRemoteApp(p.ProcessName)))
                    {
                        // An exception in any of these three loops ends the first try, so the
                        // remaining loops are skipped. The tasklist step below still runs.
                        GetInstance(_appWindowFactory.CreateAppWindow(process.MainWindowHandle));
                    }
                    foreach (var process in processes.Where(p => p.ProcessName == "mstsc"))
                    {
                        GetInstance(_appWindowFactory.CreateAppWindow(process.MainWindowHandle));
                    }
                    foreach (var process in processes.Where(p => p.ProcessName == "vmware-remotemks"))
                    {
                        // These processes are looked up by process id with an empty second
                        // argument rather than by main window handle.
                        GetInstance(_appWindowFactory.CreateAppWindow((uint)process.Id, String.Empty));
                    }
                }
                catch (Exception e)
                {
                    _log.Info("InitializeRunningProcesses failed: " + e.Message);
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    try
                    {
                        // Intentionally limit the search scope to processes that
                        // * are named 'iexplore.exe'
                        // * own the vdtsmmodal.dll binary module
                        // * do not need details for this process like separate listing of the
                        //   operating resources consumed by each process, the session that owns
                        //   each process, or the fact whether process runs elevated
                        // * reporting in a .csv format for simpler parsing
                        // * ignore any Window title text
                        var tasklist = new Process
                        {
                            StartInfo = new ProcessStartInfo
                            {
                                FileName = "tasklist.exe",
                                Arguments = "/FI \"IMAGENAME eq iexplore.exe\" /FI \"MODULES eq vdtsmmodal.dll\" /FO csv",
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                CreateNoWindow = true,
                            },
                        };
                        // Output is read line by line until the stream ends, so the background
                        // task waits for tasklist to finish writing.
                        tasklist.Start();
                        while (!tasklist.StandardOutput.EndOfStream)
                        {
                            var line = tasklist.StandardOutput.ReadLine();
                            if (line.StartsWith("\"iexplore.exe\""))
                            {
                                var parts = line.Split(new char[] { ',' });
                                if (parts.Length > 1)
                                {
                                    // The CSV fields are quoted. For a line like
                                    // "iexplore.exe","4321",..., parts[1] is "4321" with its
                                    // quotes, and Substring(1, Length - 2) strips one character
                                    // from each end to get 4321.
                                    var proc = Process.GetProcessById(Int32.Parse(parts[1].Substring(1, parts[1].Length - 2)));
                                    // True forces ApplicationTerminalServices for these processes
                                    // unless the ApplicationCitrix check matches first.
                                    GetInstance(_appWindowFactory.CreateAppWindow(proc.MainWindowHandle), true);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error("IE->vdtmmodal Exception", e);
                    }
                }
            }).ContinueWith(t =>
            {
                // Runs whether the task succeeded or faulted. Both try blocks already catch their
                // own exceptions.
                _log.Info("InitializeRunningProcesses Complete");
            });
        }
        /// <summary>
        /// The user is stored first, so SSO updates arriving later can be answered with it. Each
        /// SSO channel has StartSSOControl called again and gets the user only if that returns
        /// true. Every application channel gets LoggedInUser set.
        /// </summary>
        public void SetLogin(string user)
        {
            _loggedInUser = user;
            foreach (var remoteSSO in Snapshot(_ssoChannels.Values))
            {
                if (remoteSSO.StartSSOControl())
                {
                    remoteSSO.SendDDUser(user);
                }
            }
            foreach (var remoteApp in Snapshot(_remoteApps.Values))
            {
                remoteApp.LoggedInUser = user;
            }
        }
        /// <summary>
        /// Static and without side effects. It returns null when the window's process has no
        /// registered channel.
        /// </summary>
        public static ApplicationRemoteService GetRemoteApp(IAppWindow appWin)
        {
            return getRemoteApp(getProcessId(appWin));
        }
        public static string GetStatusJsonString(IAppWindow appWin, bool includeTimestamps)
        {
            var status = GetStatusProps(appWin, includeTimestamps);
            return Newtonsoft.Json.JsonConvert.SerializeObject(status);
        }
        /// <summary>
        /// Without a channel the result holds only NoRemoteAppForProcess = true. With one,
        /// timestamps are added only when includeTimestamps is set, and only for values that have
        /// been set, so the keys present vary.
        /// </summary>
        public static Dictionary<string, object> GetStatusProps(IAppWindow appWin, bool includeTimestamps)
        {
            var remoteApp = GetRemoteApp(appWin);
            var status = new Dictionary<string, object>();
            if (remoteApp != null)
            {
                status.Add("Type", remoteApp.GetType().ToString());
                status.Add("DriverLoadedStatus", remoteApp.DriverLoaded.Status);
                status.Add("ConnectionEstablishedStatus", remoteApp.ConnectionEstablished.Status);
                if (includeTimestamps)
                {
                    if (remoteApp.DriverLoaded.LastSet.HasValue)
                    {
                        var driverLoadedLastSetMillisecUtc = GetTotalMilliseconds(remoteApp.DriverLoaded.LastSet.Value);
                        status.Add("DriverLoadedLastSetMillisecUtc", driverLoadedLastSetMillisecUtc);
                    }
                
                    if (remoteApp.DriverLoaded.LastUnset.HasValue)
                    {
                        var driverLoadedLastUnsetMillisecUtc = GetTotalMilliseconds(remoteApp.DriverLoaded.LastUnset.Value);
                        status.Add("DriverLoadedLastUnsetMillisecUtc", driverLoadedLastUnsetMillisecUtc);
                    }
                
                    if (remoteApp.ConnectionEstablished.LastSet.HasValue)
                    {
                        var connectionEstablishedLastSetMillisecUtc = GetTotalMilliseconds(remoteApp.ConnectionEstablished.LastSet.Value);
                        status.Add("ConnectionEstablishedLastSetMillisecUtc", connectionEstablishedLastSetMillisecUtc);
                    }
                
                    if (remoteApp.ConnectionEstablished.LastUnset.HasValue)
                    {
                        var connectionEstablishedLastUnsetMillisecUtc = GetTotalMilliseconds(remoteApp.ConnectionEstablished.LastUnset.Value);
                        status.Add("ConnectionEstablishedLastUnsetMillisecUtc", connectionEstablishedLastUnsetMillisecUtc);
                    }
                }
            }
            else
            {
                status.Add("NoRemoteAppForProcess", true);
            }
            return status;
        }
        /// <summary>
        /// The window's process must already have a channel, because the result of GetRemoteApp is
        /// used without a null check. The same holds for GetUser32 and GetScripting.
        /// </summary>
        public FDScriptingContract.Interactions.IAutoItEx GetAutoItEx(IAppWindow appWin)
        {
            return GetRemoteApp(appWin).GetAutoItEx();
        }
        public IUser32Proxy GetUser32(IAppWindow appWin)
        {
            return GetRemoteApp(appWin).GetUser32();
        }
        public IRemoteScripting GetScripting(IAppWindow appWin)
        {
            return GetRemoteApp(appWin).GetScripting();
        }
        /// <summary>
        /// Returns null when the window's process has no channel.
        /// </summary>
        public IWindowTargeting GetWindowTargeting(IAppWindow appWin)
        {
            return GetRemoteApp(appWin)?.GetWindowTargeting();
        }
        /// <summary>
        /// Returns false both when there is no channel and when the channel throws.
        /// </summary>
        internal bool IsMonitoringEmr(IAppWindow appWin)
        {
            var procId = getProcessId(appWin);
            var remoteApp = getRemoteApp(procId);

            if (remoteApp != null)
            {
                try
                {
                    return remoteApp.IsMonitoringEmr();
                }
                catch (Exception ex)
                {
                    _log.Error("RemoteApp[" + procId + "] exception", ex);
                }
            }

            return false;
        }
        internal void SetProcessNameToScanForWindowMessageSupport(IAppWindow appWin, string processName)
        {
            var procId = getProcessId(appWin);
            var remoteApp = getRemoteApp(procId);
            if (remoteApp != null)
            {
                try
                {
                    remoteApp.SetProcessNameToScanForWindowMessageSupport(processName);
                }
                catch (Exception ex)
                {
                    _log.Error("RemoteApp[" + procId + "] exception", ex);
                }
            }
        }

        /// <summary>
        /// Tries the sources in order and uses the first non-zero id: LocalConnectorFactory (only
        /// if it claims the window), then ApplicationVMWareBridged, then the window's own process.
        /// Zero means the source had no answer.
        /// </summary>
        private static uint getProcessId(IAppWindow appWin)
        {
            uint procId = 0;
            if (LocalConnectorFactory?.IsRemoteApp(appWin) == true)
            {
                procId = LocalConnectorFactory.GetProcessId(appWin);
            }
            if (procId == 0)
            {
                procId = ApplicationVMWareBridged.GetProcessId(appWin);
            }
            if (procId == 0)
            {
                procId = appWin.GetProcessId();
            }
            return procId;
        }

        /// <summary>
        /// Must agree with getProcessId on which windows belong to LocalConnectorFactory; it is
        /// used only in log messages.
        /// </summary>
        private static string getProcessName(IAppWindow appWin)
        {
            if (LocalConnectorFactory?.IsRemoteApp(appWin) == true)
            {
                return LocalConnectorFactory.GetProcessName();
            }
            return appWin.GetProcessName();
        }

        private void remoteApp_ConnectedToServer(string sessionInfo, Version connectorVersion)
        {
            ConnectedToServer?.Invoke(sessionInfo, connectorVersion);
        }
        /// <summary>
        /// If a RemoteSSO channel reports no user while a login is stored, the stored user is sent
        /// back to it before the event is passed on. The event is forwarded with the original
        /// sender.
        /// </summary>
        private void remoteApp_SSOUserUpdated(object sender, SSOUserUpdatedArgs e)
        {
            if (sender is DesktopDictation.DictationTarget.RemoteSSO && e.NoUser && !String.IsNullOrEmpty(_loggedInUser))
            {
                (sender as DesktopDictation.DictationTarget.RemoteSSO).SendDDUser(_loggedInUser);
            }
            if (SSOUserUpdated != null)
            {
                SSOUserUpdated(sender, e);

                // Only updates that carry a user move _lastLogonSender. A no-user update leaves
                // the previous sender in place.
                if (!e.NoUser)
                {
                    _lastLogonSender = sender;
                }
            }
        }
        private void remoteApp_TargetApplicationStateUpdated(string json)
        {
            TargetApplicationStateUpdated?.Invoke(json);
        }
        private void remoteApp_TargetApplicationStateUpdated2(FDScriptingContract.ApplicationState.TargetApplicationState appState)
        {
            TargetApplicationStateUpdated2?.Invoke(appState);
        }
        /// <summary>
        /// If the channel that last reported a logged-in user drops, subscribers get a made-up
        /// logoff with an empty user and the ConnectionLost origin before the channel is removed.
        /// </summary>
        private void remoteApp_ChannelDisconnected(object sender, EventArgs e)
        {
            if (sender.Equals(_lastLogonSender) && SSOUserUpdated != null)
            {
                _log.Info($"Last SSO logon sender disconnected, doing ChannelDisconnected SSO logoff");
                var args = SSOSettingsFactory.CreateArgs("", SSOApplication.ChannelDisconnected, LoginOrigin.ConnectionLost);
                SSOUserUpdated(sender, args);
            }

            // Application channels are removed from both maps and closed. Their handlers stay
            // attached, since the lambdas cannot be detached.
            if (sender is ApplicationRemoteService)
            {
                var remoteApp = (ApplicationRemoteService)sender;
                lock (_mapsLock)
                {
                    _remoteApps.Remove(remoteApp.ProcId);
                    _remoteWindows.Remove(remoteApp.WinHandle);
                }
                remoteApp.Close();
            }
            else if (sender is DesktopDictation.DictationTarget.RemoteSSO)
            {
                // SSO channels are removed from the map and detached from both handlers, so a
                // later GetInstance can create a fresh one for the same process.
                var remoteSSO = (DesktopDictation.DictationTarget.RemoteSSO)sender;
                lock (_mapsLock)
                {
                    _ssoChannels.Remove(remoteSSO.ProcId);
                }
                remoteSSO.SSOUserUpdated -= remoteApp_SSOUserUpdated;
                remoteSSO.ChannelDisconnected -= remoteApp_ChannelDisconnected;
            }
        }
        private void RemoteApp_ScriptFieldRemoved(object sender, ScriptFieldRemovedArgs e)
        {
            ScriptFieldRemoved?.Invoke(sender, e);
        }
        private void RemoteApp_ScriptFieldAdded(object sender, ScriptFieldAddedArgs e)
        {
            ScriptFieldAdded?.Invoke(sender, e);
        }
        /// <summary>
        /// A null sender, which the static RecheckSessionWindow event may supply, is replaced with
        /// this manager.
        /// </summary>
        private void RemoteApp_ActiveWindowChanged(object sender, EventArgs e)
        {
            ActiveWindowChanged?.Invoke(sender ?? this, e);
        }
        private void RemoteApp_EmrApplicationClosed(object sender, EventArgs e)
        {
            EmrApplicationClosed?.Invoke(sender, e);
        }
        private void RemoteApp_ShowNotification(object sender, ShowNotificationArgs args)
        {
            var config = new ShowMessageNotification(1111, args.Title, args.Message, args.Level)
            {
                IsDelayed = args.IsDelayed
            };
            Notification.ShowMessage(config);
        }
        /// <summary>
        /// Each key is formatted only when present; a missing key gives a null title or message.
        /// The result goes through RemoteApp_ShowNotification with this manager as sender.
        /// </summary>
        private void RemoteApp_ShowLocalizedNotification(object sender, ShowLocalizedNotificationArgs e)
        {
            var title = null == e.TitleKey ? null : Localization.GetFormat(e.TitleKey, e.TitleArgs);
            var message = null == e.MessageKey ? null : Localization.GetFormat(e.MessageKey, e.MessageArgs);
            RemoteApp_ShowNotification(this, new ShowNotificationArgs(title, message, e.Level, e.IsDelayed));
        }
        private void RemoteApp_AddRal(object sender, AddRALArgs args)
        {
            OfflineResultAnnotationLog.Singleton.AddEventLog(args.Id, args.Value);
        }
        private void RemoteApp_WriteToActivityLog(object sender, WriteToActivityLogArgs args)
        {
            _activityLogCollector.AppendLine(args.LocalizationKey, args.Param1, args.Param2, args.Param3, args.Param4);
        }

        /// <summary>
        /// Milliseconds since the Unix epoch in UTC, after the value is converted to universal
        /// time. A time one second after the epoch gives 1000.0.
        /// </summary>
        private static double GetTotalMilliseconds(DateTime date)
        {
            return date.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
        /// <summary>
        /// Takes the lock itself, so callers that do not hold _mapsLock can use it. It returns null
        /// for an unknown id, including 0.
        /// </summary>
        private static ApplicationRemoteService getRemoteApp(uint procId)
        {
            ApplicationRemoteService remoteApp;
            lock (_mapsLock)
            {
                if (_remoteApps.TryGetValue(procId, out remoteApp))
                {
                    return remoteApp;
                }
            }
            return null;
        }
        /// <summary>
        /// Loops over the maps take a copy under the lock, so a channel added or dropped meanwhile
        /// does not break them.
        /// </summary>
        private static List<T> Snapshot<T>(IEnumerable<T> values)
        {
            lock (_mapsLock)
            {
                return values.ToList();
            }
        }
    }
}
