// Stand-in for SuperSocket.WebSocket.WebSocketSession (SuperSocket, not served here): one client connection of WebSocketServer.
using System;
using System.Collections.Generic;

namespace SuperSocket.WebSocket
{
    public class WebSocketSession
    {
        private readonly Action<string> send;

        internal WebSocketSession(string sessionID, string origin, Action<string> send)
        {
            SessionID = sessionID;
            Origin = origin;
            this.send = send;
            Items = new Dictionary<object, object>();
        }

        public string SessionID { get; private set; }

        public string Origin { get; private set; }

        /// <summary>Holds the handshake's "Sec-WebSocket-Key".</summary>
        public IDictionary<object, object> Items { get; private set; }

        public void Send(string message)
        {
            send(message);
        }
    }
}
