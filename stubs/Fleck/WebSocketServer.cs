// Stand-in for the Fleck WebSocket server library, written from its callers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    /// <summary>
    /// A plain ws:// server on System.Net: a TcpListener on the address given, the HTTP upgrade
    /// handshake done here, then System.Net.WebSockets.WebSocket for the frames. Any request path
    /// is accepted and handed on in ConnectionInfo.Path. wss:// is not supported.
    /// </summary>
    public class WebSocketServer : IDisposable
    {
        readonly IPAddress _address;
        readonly int _port;
        readonly object _lock = new object();
        readonly HashSet<WebSocketConnection> _connections = new HashSet<WebSocketConnection>();
        TcpListener _listener;
        Action<IWebSocketConnection> _config;
        bool _disposed;

        /// <param name="location">e.g. "ws://127.0.0.1:2020".</param>
        public WebSocketServer(string location)
        {
            var uri = new Uri(location);
            if (uri.Scheme != "ws")
            {
                throw new NotSupportedException($"Only ws:// is supported by this stand-in: {location}");
            }
            _port = uri.Port > 0 ? uri.Port : 80;
            if (uri.Host == "localhost")
            {
                _address = IPAddress.Loopback;
            }
            else if (!IPAddress.TryParse(uri.Host, out _address))
            {
                _address = Dns.GetHostAddresses(uri.Host)[0];
            }
        }

        /// <summary>When true, a failure while accepting makes the server open its listener again instead of stopping.</summary>
        public bool RestartAfterListenError { get; set; }

        /// <summary>
        /// Binds and starts listening; throws (SocketException) when the address cannot be bound,
        /// e.g. the port is taken. <paramref name="config"/> runs for each new connection before
        /// its OnOpen, to set the handlers.
        /// </summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            lock (_lock)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(WebSocketServer));
                if (_listener != null) throw new InvalidOperationException("Server already started.");
                _config = config ?? (_ => { });
                _listener = Listen();
            }
            _ = AcceptLoop();
        }

        TcpListener Listen()
        {
            var listener = new TcpListener(_address, _port);
            listener.Start();
            return listener;
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                TcpListener listener;
                lock (_lock)
                {
                    if (_disposed) return;
                    listener = _listener;
                }
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    lock (_lock)
                    {
                        if (_disposed) return;
                    }
                    Console.Error.WriteLine($"Fleck stand-in: listen error on {_address}:{_port}: {ex.Message}");
                    if (!RestartAfterListenError || !await Restart(listener).ConfigureAwait(false)) return;
                    continue;
                }
                var connection = new WebSocketConnection(client, _config, Forget);
                lock (_lock)
                {
                    if (_disposed)
                    {
                        client.Dispose();
                        return;
                    }
                    _connections.Add(connection);
                }
                _ = connection.Run();
            }
        }

        async Task<bool> Restart(TcpListener failed)
        {
            try { failed.Stop(); } catch { }
            for (int attempt = 0; ; attempt++)
            {
                lock (_lock)
                {
                    if (_disposed) return false;
                    try
                    {
                        _listener = Listen();
                        return true;
                    }
                    catch (Exception ex) when (attempt < 50)
                    {
                        Console.Error.WriteLine($"Fleck stand-in: restart failed: {ex.Message}");
                    }
                    catch
                    {
                        return false;
                    }
                }
                await Task.Delay(200).ConfigureAwait(false);
            }
        }

        void Forget(WebSocketConnection connection)
        {
            lock (_lock)
            {
                _connections.Remove(connection);
            }
        }

        /// <summary>Stops listening and closes the connections still open.</summary>
        public void Dispose()
        {
            List<WebSocketConnection> open;
            lock (_lock)
            {
                if (_disposed) return;
                _disposed = true;
                try { _listener?.Stop(); } catch { }
                open = new List<WebSocketConnection>(_connections);
                _connections.Clear();
            }
            foreach (var connection in open)
            {
                connection.Close();
            }
        }
    }
}
