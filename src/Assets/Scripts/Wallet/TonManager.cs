/*
 * Holds one TonConnectClient and re-raises its events as static events, so listeners need no
 * instance. InitTonConnect must run first, because the other calls use m_Client directly; a second
 * call returns early and keeps the first URLs.
 */
using System;
using Newtonsoft.Json;
using TonConnect;
using TonSdk.Core;
using UnityEngine;

// TON Connect로 지갑을 연결하고 전송을 요청한다.
public class TonManager : MonoSingleton<TonManager>
{
    public static event Action<Wallet> onStatusChanged;
    public static event Action<string> onConnectError;
    public static event Action<string> onSendedTransaction;
    public static event Action<string> onSendTransactionError;

    public TonConnectClient m_Client { get; private set; }
    Wallet m_Wallet;

    public void InitTonConnect(string manifestUrl, string redirectionUrl)
    {
        if (m_Client != null)
            return;

        m_Client = new TonConnectClient(manifestUrl, redirectionUrl);
        m_Client.StatusChanged += json =>
        {
            // A null status is passed on as a null wallet; otherwise the account's address string
            // is wrapped as an Address.
            m_Wallet = json == null ? null : JsonConvert.DeserializeObject<Wallet>(json);
            if (m_Wallet != null && m_Wallet.account != null)
                m_Wallet.address = new Address(m_Wallet.account.address);
            onStatusChanged?.Invoke(m_Wallet);
        };
        m_Client.ConnectError += error => onConnectError?.Invoke(error);
        m_Client.TransactionSent += boc => onSendedTransaction?.Invoke(boc);
        m_Client.TransactionError += error => onSendTransactionError?.Invoke(error);
    }

    public bool IsTonConnected()
    {
        // Gives false before InitTonConnect instead of failing.
        return m_Client != null && m_Client.IsConnected;
    }

    public void ConnectToWallet()
    {
        m_Client.Connect();
    }

    public void DisconnectToWallet()
    {
        m_Client.Disconnect();
    }

    // amount : TON, 전송은 nano 단위
    public void SendTransaction(string receiveAddress, string tradeId, double amount)
    {
        // Rounds to whole nano units, e.g. 1.5 becomes 1500000000 and 0.0000000014 becomes 1.
        m_Client.SendTransaction(receiveAddress, tradeId, (long)Math.Round(amount * 1e9));
    }
}
