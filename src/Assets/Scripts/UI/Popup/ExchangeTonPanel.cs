/*
 * Exchanges TON from a connected wallet through the server. Awake subscribes to TonManager's
 * static wallet and transaction events, starts TON Connect and asks the server for the exchange
 * rate. Enabling the panel starts a wallet connection when none is open. When the wallet connects,
 * onStatusChanged stores and shortens its address, and a coroutine reads the wallet's balance from
 * a public TON HTTP API into DataManager.NumiAmount. OnClickExchange checks the amount, gets a
 * trade id and receiving address from the server, and has TonManager send the transaction; its
 * success or error event then resets the input or shows a dialog.
 */
using UnityEngine.Networking;
using System.Collections;
using TonSdk.Core;
using UnityEngine;

using Newtonsoft.Json;

/// <summary>
/// Shape of the balance reply. Only result is read, holding the balance in nano units.
/// </summary>
[System.Serializable]
public class TonTokenValue
{
    public long result { get; set; }
}

public class ExchangeTonPanel : MonoBehaviour
{
    /// <summary>
    /// Both values are passed to TonManager.InitTonConnect in Awake.
    /// </summary>
    public string manifestUrl = "https://game.example/tonconnect.json";
    public string redirectionUrl = "https://t.me/ExampleBot/app";

    [System.Serializable]
    public class cWallets
    {
        public GameObject   objRoot;
        public UIGrid       gridData;
        public GameObject   pfSlot;
    };

    /// <summary>
    /// References used to show a QR code: a root object, the encoder, and the texture that receives
    /// the encoded image.
    /// </summary>
    [System.Serializable]
    public class cQr
    {
        public GameObject objRoot;
        public QRCodeEncodeController m_qrController;
        public UITexture txImage;

        public GameObject objUiRoot;
    };

    public GameObject objNumberPad;

    public UIInput inputValue;
    public UILabel labelOutput;
    public UILabel labelExchangeRate;
    public UILabel labelTotalGame;
    public UILabel labelTotalMeta;
    public UILabel labelAddress;

    public Transform transGame;
    public Transform transMeta;

    public GameObject objRefreshBtn;

    public cWallets m_Wallets = new cWallets();
    public cQr      m_Qr = new cQr();

    double m_fExchanageRate;
    double m_fP2TRate;
    bool m_bMeta2Game;

    /// <summary>
    /// The connected wallet's Base64 address. It is set in onStatusChanged and used by the balance
    /// request.
    /// </summary>
    string m_szWalletAddr;

    int m_nCursor = 0;
    string m_szInput;

    void Awake()
    {
        m_bMeta2Game = true;

        objNumberPad.SetActive(Global.instance.IS_MOBILE_WEBGL);

        TonManager.onStatusChanged      += onStatusChanged;
        TonManager.onConnectError       += onConnectError;
        TonManager.onSendedTransaction  += onSendedTransaction;
        TonManager.onSendTransactionError += onSendTransactionError;
        // The QR encoder is optional; the finished callback is subscribed only when an encoder is
        // assigned.
        if (m_Qr.m_qrController != null) m_Qr.m_qrController.onQREncodeFinished += OnQrEncodeFinished;

        TonManager.instance.InitTonConnect(manifestUrl, redirectionUrl);
        
        // The rate arrives asynchronously, and UpdateStatus recomputes the labels once it does.
        WebSocketManager.instance.Request_ExchangeRate((fRate) =>
        {
            m_fP2TRate = fRate;
            UpdateStatus();
        });
    }

    IEnumerator coUpdateTonAmount()
    {
        // Global.IS_SERVICE chooses between the main network and the test network endpoint.
        string url = Global.IS_SERVICE ?
            string.Format("https://toncenter.com/api/v2/getAddressBalance?address={0}", m_szWalletAddr) :
            string.Format("https://testnet.toncenter.com/api/v2/getAddressBalance?address={0}", m_szWalletAddr);

        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            webRequest.timeout = 30;
            yield return webRequest.SendWebRequest();

            // On failure the error is only logged, and NumiAmount keeps its previous value.
            if (webRequest.result == UnityWebRequest.Result.ConnectionError 
            || webRequest.result == UnityWebRequest.Result.DataProcessingError 
            || webRequest.result == UnityWebRequest.Result.ProtocolError) 
            {
                Debug.LogWarning("<==== " + webRequest.url + "\n" + webRequest.result + "\n" + webRequest.error);
            }
            else
            {
                Debug.Log("<==== " + webRequest.url + "\n" + webRequest.downloadHandler?.text);

                TonTokenValue rootData = JsonConvert.DeserializeObject<TonTokenValue>(webRequest.downloadHandler?.text);

                // Nano units carry 9 decimals, so a result of 1500000000 becomes 1.5.
                Coins myCoins = Coins.FromNano(rootData.result, 9);

                DataManager.instance.NumiAmount = System.Convert.ToDouble(myCoins.ToString());
                UpdateStatus();
            }
        }
    }

    private void OnEnable()
    {
        m_nCursor = 0;
        m_szInput = string.Empty;

        inputValue.isSelected = true;

        // Only starts a connection when none is open; the outcome arrives later through
        // onStatusChanged.
        if (!TonManager.instance.IsTonConnected())
        {
            TonManager.instance.ConnectToWallet();
        }
    }

    /// <summary>
    /// The events are static, so these four handlers would keep calling a destroyed panel if they
    /// were not removed here.
    /// </summary>
    private void OnDestroy()
    {
        TonManager.onStatusChanged -= onStatusChanged;
        TonManager.onConnectError -= onConnectError;
        TonManager.onSendedTransaction -= onSendedTransaction;
        TonManager.onSendTransactionError -= onSendTransactionError;
    }
    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    public void onStatusChanged(Wallet wallet)
    {
        if (TonManager.instance.IsTonConnected())
        {
            wallet.address.IsBounceable(false);
            m_szWalletAddr = wallet.address.ToString(AddressType.Base64);

            Debug.LogFormat("> Wallet Addr : {0}", m_szWalletAddr);

            labelAddress.text = ProcessWalletAddress(m_szWalletAddr);

            StartCoroutine(coUpdateTonAmount());
            connectedUI(wallet);
        }
        else
        {
            disconnectedUI();
        }
    }

    /// <summary>
    /// Keeps the first and last four characters joined by an ellipsis, so a long address shows as
    /// ABCD...WXYZ; anything shorter than 8 characters is returned whole.
    /// </summary>
    string ProcessWalletAddress(string address)
    {
        if(address.Length < 8)
        {
            return address;
        }
        else
        {
            string szHead = address.Substring(0, 4);
            string szTail = address.Substring(address.Length - 4, 4);

            return szHead + "..." + szTail;
        }
    }

    public void onConnectError(string error)
    {
        Debug.Log(error);
    }

    public void onSendedTransaction(string result)
    {
        // Resets the input and labels before the dialog; pressing the dialog's button closes the
        // panel.
        UpdateComplete();
        MsgBox.instance.Admin_DialogOk("Exchange Completed\nOpen the mailbox in a moment", (bSuccess) => {
            OnClickClose();
        });
        Debug.Log(result);
    }

    public void onSendTransactionError(string error)
    {
        MsgBox.instance.Admin_DialogOk("Exchange Failed");
        Debug.Log(error);
    }

    void connectedUI(Wallet wallet)
    {        
        Debug.Log("> Wallet connected. Address: " + wallet.address + ". Platform: " + wallet.device.platform + "," + wallet.device.appName + "," + wallet.device.appVersion);

        // A successful connection closes the shared QR panel held by CommonManager.
        CommonManager.instance.m_QrPanel.OnClickClose();
    }

    void disconnectedUI()
    {
        Debug.Log("> Wallet Change Cancel");
        // Pressing the dialog's button closes this panel.
        MsgBox.instance.Admin_DialogOk("Disconnected Wallet", (bSuccess) => {
            OnClickClose();
        });
        
    }

    public void OnClickWalletDisconnect()
    {
        TonManager.instance.DisconnectToWallet();
    }

    void RefreshAssets()
    {
        // Unlike Awake, this takes the rate from the balance reply together with the Numi and chip
        // totals, and it does not check the rate before storing it.
        WebSocketManager.instance.Request_NumiBalance((pkt) =>
        {
            m_fP2TRate = pkt.fExRate;
            DataManager.instance.NumiAmount = pkt.fNumi;
            DataManager.instance.pAsset.nChip = pkt.nMyChip;
            UpdateStatus();
        });
    }

    void UpdateStatus()
    {
        m_fExchanageRate = m_bMeta2Game ? m_fP2TRate : 1.0d / m_fP2TRate;
        labelExchangeRate.text = m_fExchanageRate.ToString();
        // The F format rounds to two decimals, while the chip total below is truncated.
        labelTotalMeta.text = DataManager.instance.NumiAmount.ToString("F");
        labelTotalGame.text = Truncate(DataManager.instance.pAsset.nChip);

        LobbyManager.instance.UpdateAsset();
    }

    void UpdateComplete()
    {
        UpdateStatus();

        m_nCursor = 0;
        m_szInput = string.Empty;
        inputValue.value = string.Empty;
        OnChangeInput();
    }

    public void OnClickWay()
    {
        // Flipping the direction also changes the rate applied: UpdateComplete recomputes it
        // before the input is cleared.
        m_bMeta2Game = !m_bMeta2Game;

        UpdateComplete();
        inputValue.value = string.Empty;
        OnChangeInput();

        // Swaps the two totals' positions on screen to match the new direction.
        Vector3 vGame   = transGame.localPosition;
        transGame.localPosition = transMeta.localPosition;
        transMeta.localPosition = vGame;
    }

    public void OnClickChargeChip()
    {
        HttpManager.instance.RunWalletApp_ChargeChip();
    }

    public void OnClickRefresh()
    {
        RefreshAssets();        
    }

    public void OnClickMaxInput()
    {
        inputValue.value = Truncate(m_bMeta2Game ? DataManager.instance.NumiAmount : DataManager.instance.pAsset.nChip);
        OnChangeInput();
    }

    public void OnChangeInput()
    {
        double fIn = inputValue.value == string.Empty ? 0 : System.Convert.ToDouble(inputValue.value);
        double fOut = (fIn * m_fExchanageRate);
        labelOutput.text = fOut.ToString("F");
    }

    public void OnClickExchange()
    {
        if (string.IsNullOrEmpty(inputValue.value))
            return;

        double fIn = System.Convert.ToDouble(inputValue.value);
        double fOut = (fIn * m_fExchanageRate);

        if (fIn <= 0 || fIn > (m_bMeta2Game ? DataManager.instance.NumiAmount : DataManager.instance.pAsset.nChip))
        {
            MsgBox.instance.Admin_ShowStatusBar("Invalid Number", 3f);
            return;
        }
        // In the Game-to-Meta direction the amount is checked, but nothing is sent.
        if (!m_bMeta2Game)
            return;

        Debug.LogFormat("> Send_BuyPoint : {0} => {1}", fIn, fOut);

        // The server answers with a trade id and a receiving address; the TON amount fIn is sent
        // to that address with the trade id passed along.
        WebSocketManager.instance.Request_TonTradeToken(fIn, fOut, (pkt) =>
        {
            Debug.LogFormat("> Get Ton Tradeid : {0} => {1}, {2}, {3}", fIn, fOut, pkt.tradeId, pkt.receiveAddress);
            TonManager.instance.SendTransaction(pkt.receiveAddress, pkt.tradeId, fIn);
        });
    }

    public void OnBuyPointFinish(bool bSuccess)
    {
        UpdateComplete();
        MsgBox.instance.Admin_DialogOk(bSuccess ? "Exchange Completed" : "Exchange Fail");
    }

    string Truncate(double fValue)
    {
        // Truncates to two decimals, then formats with group separators and up to two decimals, so
        // 12345.678 shows as 12,345.67.
        return (System.Math.Truncate((decimal)fValue * 100) / 100).ToString("#,0.##");
    }

    public void OnClickNumber()
    {
        string szNum = UIButton.current.name.Split('_')[1];
        m_szInput += szNum;
        inputValue.value = m_szInput;

        m_nCursor += szNum.Length;

        Debug.LogFormat("> Cursor + : {0}", m_nCursor);
    }

    public void OnClickBackSpace()
    {
        Debug.LogFormat("> Cursor (Back) - : {0}", m_nCursor);

        if (m_nCursor == 0)
        {
            return;
        }

        m_nCursor--;
        m_szInput = m_szInput.Remove(m_szInput.Length - 1, 1);
        inputValue.value = m_szInput;
    }

    public void OnClickDot()
    {
        m_szInput += ".";
        inputValue.value = m_szInput;
        // The dot counts as one character, so backspace removes it like a digit.
        m_nCursor++;

        Debug.LogFormat("> Cursor (Dot) - : {0}", m_nCursor);
    }

    #region QR_CODE

    public void OnQrEncodeFinished(Texture2D tex)
    {
        // A null texture leaves the current image in place.
        if(tex != null)
        {
            m_Qr.txImage.mainTexture = tex;
        }
    }

    public void TonWalletLogin(string szUrl)
    {
        m_Qr.objRoot.SetActive(true);

        ShowQrCode(szUrl);
    }
    void ShowQrCode(string szData)
    {
        // Clears the previous image first, so no stale code is shown until OnQrEncodeFinished sets
        // the new one.
        m_Qr.txImage.mainTexture = null;
        m_Qr.txImage.gameObject.SetActive(true);

        if (m_Qr.m_qrController != null) { m_Qr.m_qrController.Encode(szData); }
    }
    #endregion
}
