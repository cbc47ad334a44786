// Stand-in for the Fleck WebSocket server library, written from its callers.
using System;
using System.Threading.Tasks;

namespace Fleck
{
    /// <summary>
    /// One accepted WebSocket client. The handlers are set in the callback given to
    /// <see cref="WebSocketServer.Start"/>; they run on pool threads, never on the caller's thread.
    /// </summary>
    public interface IWebSocketConnection
    {
        /// <summary>Runs once, after the handshake has been answered.</summary>
        Action OnOpen { get; set; }

        /// <summary>Runs once, when the connection ends for any reason (close from either side, error, server disposed).</summary>
        Action OnClose { get; set; }

        /// <summary>Runs for each complete text message, in the order received.</summary>
        Action<string> OnMessage { get; set; }

        IWebSocketConnectionInfo ConnectionInfo { get; }

        /// <summary>Queues a text message; sends are serialised. Does nothing once the connection has ended.</summary>
        Task Send(string message);

        /// <summary>Starts a normal close handshake and returns at once; <see cref="OnClose"/> follows.</summary>
        void Close();
    }

    /// <summary>What is known about a connection from its TCP endpoint and its opening request.</summary>
    public interface IWebSocketConnectionInfo
    {
        /// <summary>Unique per connection.</summary>
        Guid Id { get; }

        /// <summary>The client's TCP port.</summary>
        int ClientPort { get; }

        /// <summary>The request target exactly as sent, path and query, e.g. "/?pid=12&amp;version=1.0".</summary>
        string Path { get; }
    }
}
