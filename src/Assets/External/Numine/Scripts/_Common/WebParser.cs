/*
 * Keeps one handler per command name: On registers it, and OnMessage, reached from the socket or
 * from EmulMessageReceived, reads Cmd and calls it, logging unknown commands. Emit sends to the
 * emulated server in LobbyManager while Global's IS_EMUL_SERVER is set, else to the socket when
 * open, and otherwise drops the message with a warning. Open builds the socket and subscribes
 * without connecting it.
 */
using System;
using System.Collections.Generic;
using Best.WebSockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

// {"Cmd","data","Error"} 메시지를 Cmd의 handler에 pAck<T>로 넘기고, Emit은 {"Cmd","Data"}를 보낸다.
public class WebParser
{
    public WebSocket m_webSocket;

    Dictionary<string, Action<string>> m_mapHandler = new Dictionary<string, Action<string>>();

    public void Open(string url)
    {
        m_webSocket = new WebSocket(new Uri(url));
        m_webSocket.OnMessage += (ws, message) => OnMessage(message);
    }

    public void On<T>(string evt, Action<pAck<T>> cb)
    {
        // Registering the same evt again replaces the earlier handler.
        m_mapHandler[evt] = (string message) =>
        {
            JObject json = JObject.Parse(message);
            string szError = (string)json["Error"];
            JToken data = json["data"];

            pAck<T> ack = new pAck<T>();
            // Success means Error is absent, null or empty; data is parsed either way, and missing
            // or null data gives default(T), such as null for a class.
            ack.bSuccess = string.IsNullOrEmpty(szError);
            ack.szError = szError;
            ack.Data = data == null || data.Type == JTokenType.Null ? default(T) : data.ToObject<T>();
            cb(ack);
        };
    }

    public void Emit(string evt, object pkt)
    {
        string message = JsonConvert.SerializeObject(new { Cmd = evt, Data = pkt });

        if (MonoSingleton<Global>.instance.IS_EMUL_SERVER)
        {
            MonoSingleton<LobbyManager>.instance.m_Admin.m_EmulServer.Parse(message);
            return;
        }

        if (m_webSocket != null && m_webSocket.IsOpen)
            m_webSocket.Send(message);
        else
            Debug.LogWarningFormat("# Emit fail (not connected) : {0}", evt);
    }

    public void EmulMessageReceived(string message)
    {
        OnMessage(message);
    }

    void OnMessage(string message)
    {
        string szCmd = (string)JObject.Parse(message)["Cmd"];
        Action<string> handler;
        if (szCmd != null && m_mapHandler.TryGetValue(szCmd, out handler))
            handler(message);
        else
            Debug.LogWarningFormat("# No handler : {0}", szCmd);
    }
}
