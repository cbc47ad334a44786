/*
 * Wraps one service channel to a remote process. The constructor creates typed proxies for
 * application control, update, configuration, scripting and window targeting, and registers an
 * event listener whose sink is exposed through Events. Open and Close manage the channel under one
 * lock. A channel disconnect is logged and raised again as this namespace's own
 * ChannelDisconnected event. GetInstance asks the remote side for its current application,
 * refreshes the cached text-field proxy, and packs that proxy with any single sign-on data into a
 * RemoteInstanceData.
 */
using ApplicationInterfaceLib.Core;
using WelreVan.VCC.Channels.Runtime;
using WelreVan.VCC.Service;
using RemoteContract;
using System;
using System.Linq;
using System.Reflection;
using LoginOrigin = ApplicationInterfaceLib.Core.LoginOrigin;
using SSOSettings = ApplicationInterfaceLib.Core.SSOSettings;

namespace DesktopDictation.RemoteClient
{
    public class RemoteApplicationControl
    {
        #region members
        /// <summary>
        /// Every proxy and the event listener are bound to this channel. It is set once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly IServiceChannel _service = null;
        public IApplicationControl ApplicationControl { get; internal set;} = null;
        public RemoteUpdate.IUpdateControl UpdateServer { get; internal set; } = null;
        public DesktopDictation.RemoteContract.IConfigSystem ConfigSystem { get; internal set; } = null;
        public IRemoteScripting RemoteScripting { get; internal set; } = null;
        public IWindowTargeting WindowTargeting { get; internal set; } = null;
        /// <summary>
        /// Process id given by the caller. It appears only in the disconnect log line, where it
        /// tells channels apart.
        /// </summary>
        private readonly uint ProcId;

        private readonly global::RemoteClient.EventListener _events = null;
        /// <summary>
        /// Never null after construction, because the constructor always creates the listener that
        /// owns this sink. Subscribers attach here rather than to the listener.
        /// </summary>
        public global::RemoteClient.EventSink Events
        {
            get
            {
                return _events._eventSink;
            }
        }

        /// <summary>
        /// Uses this namespace's ChannelDisconnectedEventArgs, not the same-named channel runtime
        /// type. Types in the enclosing namespace are found before those imported by the using
        /// directives.
        /// </summary>
        public event EventHandler<ChannelDisconnectedEventArgs> ChannelDisconnected;

        /// <summary>
        /// Cached text-field proxy, written only by SetApplication and handed out by GetInstance.
        /// It stays null until an application of that interface type is reported.
        /// </summary>
        private IApplicationTextField _activeApp = null;

        protected static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public bool IsOpen
        {
            get
            {
                return _service.ChannelOpened;
            }
        }

        /// <summary>
        /// Shared by Open and Close, so the IsOpen check and the following open or close call run
        /// as one step with respect to each other.
        /// </summary>
        private readonly object openCloseLock = new object();

        #endregion

        #region interface

        /// <summary>
        /// Subscribes to disconnects first, then creates the proxies and registers the listener.
        /// The channel is not opened here, so callers must call Open separately.
        /// </summary>
        public RemoteApplicationControl(uint procId, IServiceChannel serviceChannel)
        {
            ProcId = procId;
            _service = serviceChannel;
            _service.ChannelDisconnected += HostFactory_ChannelDisconnected;

            ApplicationControl = _service.CreateProxy<IApplicationControl>();
            UpdateServer = _service.CreateProxy<RemoteUpdate.IUpdateControl>();
            ConfigSystem = _service.CreateProxy<DesktopDictation.RemoteContract.IConfigSystem>();
            RemoteScripting = _service.CreateProxy<IRemoteScripting>();
            WindowTargeting = _service.CreateProxy<IWindowTargeting>();
            _events = new global::RemoteClient.EventListener();
            _service.AddService(_events);
        }

        /// <summary>
        /// Returns null when the remote side reports no current app, and in that case leaves the
        /// cached proxy untouched. Otherwise SetApplication runs first, so the returned data
        /// carries the refreshed proxy. The SSO part stays null when the app's Application string
        /// is null or empty, and null fields copied from the app become empty strings in the
        /// settings.
        /// </summary>
        public RemoteInstanceData GetInstance()
        {
            var app = ApplicationControl.GetCurrentApp();
            if (app == null)
            {
                return null;
            }
            SetApplication(app.ApplicationType);

            SSOUserUpdatedArgs sso = null;
            if (!string.IsNullOrEmpty(app.Application))
            {
                var s = new SSOSettings
                {
                    Application = app.Application ?? string.Empty,
                    InitString = app.InitString ?? string.Empty,
                    Account = app.Account ?? string.Empty,
                    AuthKey = app.AuthKey ?? string.Empty,
                    Name = app.AuthName ?? string.Empty,

                    UppercaseUsername = false,
                    FDUsernameOnly = false
                };
                sso = new SSOUserUpdatedArgs(app.UserId, SSOUserUpdatedArgs.ParseApplication(app.Application), LoginOrigin.DesktopDictationRemote, s, null);
            }

            return new RemoteInstanceData(_activeApp, sso);
        }

        /// <summary>
        /// Opens only when the channel is not already open, so a repeated call does nothing.
        /// </summary>
        public void Open()
        {
            lock (openCloseLock)
            {
                if (!IsOpen)
                {
                    _service.OpenChannel();
                }
            }
        }

        /// <summary>
        /// Returns at once if the channel is already closed. Any exception from CloseChannel is
        /// swallowed, so this method does not throw on that path.
        /// </summary>
        public void Close()
        {
            lock (openCloseLock)
            {
                if (!IsOpen)
                {
                    return;
                }

                try
                {
                    _service.CloseChannel();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Creates a new proxy on every call instead of caching it like the proxies built in the
        /// constructor; the same holds for GetUser32.
        /// </summary>
        public FDScriptingContract.Interactions.IAutoItEx GetAutoItEx()
        {
            return _service.CreateProxy<FDScriptingContract.Interactions.IAutoItEx>();
        }

        public IUser32Proxy GetUser32()
        {
            return _service.CreateProxy<IUser32Proxy>();
        }
        #endregion

        /// <summary>
        /// An empty type clears the cache. Otherwise only the text after the last dot is compared
        /// with the interface name, so both "A.B.IApplicationTextField" and a bare
        /// "IApplicationTextField" create a fresh proxy. Any other type leaves the previous value
        /// in place.
        /// </summary>
        private void SetApplication(string appType)
        {
            if (appType == "")
            {
                _activeApp = null;
                return;
            }
            if (appType.Split('.').Last() == typeof(IApplicationTextField).Name)
            {
                _activeApp = _service.CreateProxy<IApplicationTextField>();
            }
        }

        /// <summary>
        /// Logs the process id with the exception type and message, then wraps the same exception
        /// in this namespace's args type and raises ChannelDisconnected if anyone is subscribed.
        /// </summary>
        private void HostFactory_ChannelDisconnected(object sender, WelreVan.VCC.Channels.Runtime.ChannelDisconnectedEventArgs args)
        {
            log.Info($"Channel[{ProcId}] Disconnected: {args.e.GetType()}: {args.e.Message}");

            ChannelDisconnected?.Invoke(this, new ChannelDisconnectedEventArgs(args.e));
        }
    }

    /// <summary>
    /// Result of GetInstance, read-only from outside. Either member may be null.
    /// </summary>
    public class RemoteInstanceData
    {
        public RemoteInstanceData(IApplicationTextField app, SSOUserUpdatedArgs sso)
        {
            Application = app;
            Sso = sso;
        }

        public IApplicationTextField Application { get; private set; }

        public SSOUserUpdatedArgs Sso { get; private set; }
    }

    public class ChannelDisconnectedEventArgs : EventArgs
    {
        public readonly Exception exception;

        public ChannelDisconnectedEventArgs(Exception ex)
        {
            exception = ex;
        }
    }
}
