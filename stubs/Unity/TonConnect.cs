// Stand-in for TON Connect (the bridge to a TON wallet app: a billing service). No wallet is reachable here:
// it never connects and never pays on its own; only a test's own call (TestConnect / TestPay / TestRefuse)
// makes it answer.
using System;

namespace TonConnect
{
    public class TonConnectClient
    {
        public string ManifestUrl { get; }
        public string RedirectUrl { get; }
        public bool IsConnected => WalletJson != null;
        /// The connected wallet as TON Connect describes it (JSON), null while none is connected.
        public string WalletJson { get; private set; }
        public (string address, string tradeId, long nanoAmount)? PendingTransaction { get; private set; }

        public event Action<string> StatusChanged;      // wallet JSON, or null on disconnect
        public event Action<string> ConnectError;
        public event Action<string> TransactionSent;    // the signed message (boc)
        public event Action<string> TransactionError;

        public TonConnectClient(string manifestUrl, string redirectUrl) { ManifestUrl = manifestUrl; RedirectUrl = redirectUrl; }

        /// Waits for a wallet app to approve: none answers here.
        public void Connect() { }

        public void Disconnect()
        {
            if (WalletJson == null) return;
            WalletJson = null;
            StatusChanged?.Invoke(null);
        }

        /// Asks the wallet to sign and send; it stays pending (no wallet pays here).
        public void SendTransaction(string address, string tradeId, long nanoAmount)
        {
            if (!IsConnected) { TransactionError?.Invoke("Wallet not connected"); return; }
            PendingTransaction = (address, tradeId, nanoAmount);
        }

        public void TestConnect(string walletJson) { WalletJson = walletJson; StatusChanged?.Invoke(walletJson); }
        public void TestPay(string boc) { PendingTransaction = null; TransactionSent?.Invoke(boc); }
        public void TestRefuse(string error) { PendingTransaction = null; TransactionError?.Invoke(error); }
    }
}
