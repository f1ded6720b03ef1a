// Stand-in for Best.WebSockets (the Best HTTP WebSocket asset) over System.Net.WebSockets.ClientWebSocket.
// Its events are raised on the frame loop's thread, as Best raises them on Unity's main thread.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Best.WebSockets
{
    public enum WebSocketStates : byte { Connecting, Open, Closing, Closed, Unknown }
    public enum WebSocketStatusCodes : ushort { NormalClosure = 1000, GoingAway = 1001, ProtocolError = 1002, ClosedAbnormally = 1006 }

    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, WebSocketStatusCodes code, string message);

    public class WebSocket
    {
        readonly Uri m_uri;
        readonly ClientWebSocket m_socket = new ClientWebSocket();
        Task m_sending = Task.CompletedTask;     // each send waits for the one before it: messages leave in order
        bool m_closedRaised;

        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketClosedDelegate OnClosed;

        public WebSocketStates State { get; private set; } = WebSocketStates.Unknown;
        public bool IsOpen => State == WebSocketStates.Open;

        public WebSocket(Uri uri) { m_uri = uri; }

        public void Open()
        {
            State = WebSocketStates.Connecting;
            Task.Run(async () =>
            {
                try { await m_socket.ConnectAsync(m_uri, CancellationToken.None); }
                catch (Exception e) { Engine.Post(() => RaiseClosed(WebSocketStatusCodes.ClosedAbnormally, e.Message)); return; }
                Engine.Post(() => { State = WebSocketStates.Open; OnOpen?.Invoke(this); });
                await Receive();
            });
        }

        async Task Receive()
        {
            var buffer = new byte[64 * 1024];
            var sb = new StringBuilder();
            try
            {
                while (m_socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    var r = await m_socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    sb.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
                    if (!r.EndOfMessage) continue;
                    var text = sb.ToString();
                    sb.Clear();
                    Engine.Post(() => OnMessage?.Invoke(this, text));
                }
                // The server's close code is dropped here: an ordinary end always reports
                // NormalClosure with the server's description, while Best passes on the code the
                // server sent.
                Engine.Post(() => RaiseClosed(WebSocketStatusCodes.NormalClosure, m_socket.CloseStatusDescription ?? ""));
            }
            catch (Exception e)
            {
                Engine.Post(() => RaiseClosed(WebSocketStatusCodes.ClosedAbnormally, e.Message));
            }
        }

        void RaiseClosed(WebSocketStatusCodes code, string message)
        {
            if (m_closedRaised) return;
            m_closedRaised = true;
            State = WebSocketStates.Closed;
            OnClosed?.Invoke(this, code, message);
        }

        public void Send(string message)
        {
            if (!IsOpen) return;
            var bytes = Encoding.UTF8.GetBytes(message);
            m_sending = m_sending.ContinueWith(async _ =>
            {
                try { await m_socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None); }
                catch (Exception) { }
            }).Unwrap();
        }

        public void Close()
        {
            if (State == WebSocketStates.Closed) return;
            State = WebSocketStates.Closing;
            Task.Run(async () =>
            {
                try { await m_socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); }
                catch (Exception) { }
                Engine.Post(() => RaiseClosed(WebSocketStatusCodes.NormalClosure, "closed by client"));
            });
        }
    }
}
