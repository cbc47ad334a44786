using System;
using System.Collections.Specialized;
using System.Net;
using System.Reflection;
using System.Threading;
using DesktopDictation.Config;
using log4net;

namespace SelsaLia.Core.Config
{
    /// <summary>
    /// Receives the request's query string as HttpListener parsed it; the values are not checked
    /// here.
    /// </summary>
    public delegate void AdminConsoleHttpRequestHandler(NameValueCollection parameters);

    /// <summary>
    /// The local HTTP endpoint the admin console calls to make this client log in as another
    /// speaker. It listens on 127.0.0.1 at the AdminConsoleHttpPort setting and raises
    /// AdminConsoleHttpRequest with the query parameters of each request.
    /// </summary>
    public class HttpServerAdminConsole
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object _lock = new object();
        private HttpListener _listener;

        public event AdminConsoleHttpRequestHandler AdminConsoleHttpRequest;

        /// <summary>
        /// Starts listening unless it already does. Without a port setting nothing is started.
        /// </summary>
        public void Listen()
        {
            lock (_lock)
            {
                // A second Listen while running does nothing, and the port is read only when
                // starting.
                if (_listener != null)
                    return;

                int port = AppSettings.Get(SettingKeys.AdminConsoleHttpPort, 0);
                // Zero or a negative port, including the default 0 when the setting is absent,
                // leaves the listener off; a later Listen reads the setting again.
                if (port <= 0)
                {
                    _log.Warn("no AdminConsoleHttpPort setting, admin console listener not started");
                    return;
                }

                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException e)
                {
                    _log.Error($"admin console listener could not start on port {port}", e);
                    // _listener stays null after a failed start, so a later Listen tries again.
                    return;
                }

                _listener = listener;
                _log.Info($"admin console listening on 127.0.0.1:{port}");
                // The thread gets the listener itself, not the field, so clearing _listener does
                // not change what it serves. As a background thread it does not keep the process
                // alive.
                new Thread(() => Serve(listener)) { IsBackground = true, Name = "AdminConsoleHttp" }.Start();
            }
        }

        public void EnsureListenerIsStopped()
        {
            lock (_lock)
            {
                if (_listener == null)
                    return;

                _log.Info("stopping admin console listener");
                // Closing makes the pending GetContext throw, which ends the serving thread.
                _listener.Close();
                _listener = null;
            }
        }

        private void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Blocks until a request arrives.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // Close ends the wait.
                    return;
                }

                NameValueCollection parameters = context.Request.QueryString;
                _log.Info("admin console request " + context.Request.Url);
                try
                {
                    // The caller gets 200 before the handler runs, so the response never tells
                    // whether the login worked.
                    context.Response.StatusCode = (int)HttpStatusCode.OK;
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    _log.Warn("admin console response failed: " + e.Message);
                }

                try
                {
                    // Runs on the serving thread, so the next request waits for it. Its exceptions
                    // are logged so the loop keeps serving.
                    AdminConsoleHttpRequest?.Invoke(parameters);
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }
        }
    }
}
