// Stand-in for the Fleck WebSocket server library, written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    sealed class WebSocketConnectionInfo : IWebSocketConnectionInfo
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int ClientPort { get; set; }
        public string Path { get; set; } = "";
    }

    sealed class WebSocketConnection : IWebSocketConnection
    {
        const string HandshakeGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        const int MaxHeaderBytes = 16 * 1024;

        readonly TcpClient _client;
        readonly Action<IWebSocketConnection> _config;
        readonly Action<WebSocketConnection> _ended;
        readonly WebSocketConnectionInfo _info = new WebSocketConnectionInfo();
        readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        WebSocket _socket;
        Task _open = Task.CompletedTask;
        int _closeRequested;
        int _closed;

        public WebSocketConnection(TcpClient client, Action<IWebSocketConnection> config, Action<WebSocketConnection> ended)
        {
            _client = client;
            _config = config;
            _ended = ended;
            _info.ClientPort = (client.Client.RemoteEndPoint as IPEndPoint)?.Port ?? 0;
        }

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<string> OnMessage { get; set; } = _ => { };
        public IWebSocketConnectionInfo ConnectionInfo => _info;

        /// <summary>Handshake, then OnOpen (on its own pool thread, so it may wait for replies) and the receive loop.</summary>
        public async Task Run()
        {
            bool opened = false;
            try
            {
                var stream = _client.GetStream();
                if (!await Handshake(stream).ConfigureAwait(false)) return;
                _socket = WebSocket.CreateFromStream(stream, new WebSocketCreationOptions
                {
                    IsServer = true,
                    KeepAliveInterval = TimeSpan.Zero,
                });
                Invoke(() => _config(this));
                opened = true;
                _open = Task.Run(() => Invoke(OnOpen));
                if (Volatile.Read(ref _closeRequested) == 1) _ = CloseSocket();
                await ReceiveLoop().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IOException || ex is WebSocketException || ex is SocketException || ex is ObjectDisposedException || ex is OperationCanceledException)
            {
                // the client went away
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Fleck stand-in: connection {_info.Id}: {ex}");
            }
            finally
            {
                End(opened);
            }
        }

        async Task<bool> Handshake(NetworkStream stream)
        {
            // Read the request head one byte at a time, so nothing after it is taken from the stream.
            var head = new List<byte>(1024);
            var one = new byte[1];
            while (!(head.Count >= 4 && head[head.Count - 4] == '\r' && head[head.Count - 3] == '\n' && head[head.Count - 2] == '\r' && head[head.Count - 1] == '\n'))
            {
                if (head.Count >= MaxHeaderBytes) return false;
                if (await stream.ReadAsync(one, 0, 1).ConfigureAwait(false) == 0) return false;
                head.Add(one[0]);
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
            string[] requestLine = lines[0].Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0) headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            headers.TryGetValue("Upgrade", out string upgrade);
            headers.TryGetValue("Sec-WebSocket-Key", out string key);
            headers.TryGetValue("Sec-WebSocket-Version", out string version);
            // Only Sec-WebSocket-Version 13 passes in this stub; Fleck also accepts some older
            // handshake versions.
            if (requestLine.Length < 3 || requestLine[0] != "GET"
                || !string.Equals(upgrade, "websocket", StringComparison.OrdinalIgnoreCase)
                || string.IsNullOrEmpty(key) || version != "13")
            {
                await Write(stream, "HTTP/1.1 400 Bad Request\r\nSec-WebSocket-Version: 13\r\nContent-Length: 0\r\nConnection: close\r\n\r\n").ConfigureAwait(false);
                return false;
            }
            _info.Path = requestLine[1];
            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + HandshakeGuid)));
            await Write(stream, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n").ConfigureAwait(false);
            return true;
        }

        static Task Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }

        async Task ReceiveLoop()
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            while (_socket.State == WebSocketState.Open || _socket.State == WebSocketState.CloseSent)
            {
                var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    if (_socket.State == WebSocketState.CloseReceived)
                    {
                        await _sendLock.WaitAsync().ConfigureAwait(false);
                        try { await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false); }
                        finally { _sendLock.Release(); }
                    }
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage) continue;
                if (result.MessageType == WebSocketMessageType.Text)
                {
                    string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                    Invoke(() => OnMessage(text));
                }
                message.SetLength(0); // binary messages are not used by the callers and are dropped
            }
        }

        public async Task Send(string message)
        {
            if (message == null || _socket == null || Volatile.Read(ref _closed) == 1) return;
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_socket.State != WebSocketState.Open) return;
                await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
                Abort();
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref _closeRequested, 1) == 1) return;
            if (_socket != null) _ = CloseSocket();
            else if (Volatile.Read(ref _closed) == 0) _ = Task.Delay(5000).ContinueWith(_ => Abort()); // still in the handshake
        }

        async Task CloseSocket()
        {
            try
            {
                await _sendLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    if (_socket.State == WebSocketState.Open)
                        await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                }
                finally { _sendLock.Release(); }
            }
            catch (Exception)
            {
                Abort();
                return;
            }
            // Give the client a moment to answer the close; then drop the TCP connection.
            await Task.Delay(2000).ConfigureAwait(false);
            Abort();
        }

        void Abort()
        {
            try { _socket?.Abort(); } catch { }
            try { _client.Dispose(); } catch { }
        }

        void End(bool opened)
        {
            if (Interlocked.Exchange(ref _closed, 1) == 1) return;
            Abort();
            _ended(this);
            // OnClose always follows OnOpen, even when the client leaves while OnOpen is still running.
            if (opened) _open.ContinueWith(_ => Invoke(OnClose), TaskScheduler.Default);
        }

        void Invoke(Action handler)
        {
            try
            {
                handler?.Invoke();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Fleck stand-in: handler of connection {_info.Id} failed: {ex}");
            }
        }
    }
}
