/*
 * Shows a QR code for wallet flows (login, chip exchange, NFT mint and redeem, and a wallet-login
 * URL) and tracks its three-minute expiry. Each entry point sets the mode and title, gets an id
 * from the server, and encodes a JSON payload through the QR controller. On mobile, or when the
 * wallet-app flag is set, it also opens the wallet app. When encoding finishes, OnQrEncodeFinished
 * starts polling, and Update counts down, hides the code on expiry, and in login mode polls every
 * half second with at most one request outstanding. The finish methods hide the panel and pass
 * results to the lobby's item or chip panels.
 */
using System;
using UnityEngine;

public class QrEncodePanel : MonoBehaviour
{
    public QRCodeEncodeController m_qrController;

    public GameObject objUiRoot;
    public UITexture txImage;
    public UILabel labelTitle;
    public UILabel labelRemainTime;
    public UILabel labelStatus;

    /// <summary>
    /// Raised on every close; it starts with an empty handler so it can be invoked without a null
    /// check.
    /// </summary>
    public static event Action ActionClosed = () => { };

    public enum FromQrType
    {
        None,
        Login,
        Exchange,
        Mint,
    }

    /// <summary>
    /// Local time plus three minutes, reset each time a code is shown; Update compares against
    /// local time too.
    /// </summary>
    public DateTime m_dtExpired;
    FromQrType m_eFrom = FromQrType.None;

    /// <summary>
    /// Seconds until the next login poll; it is set to 0 so the first poll fires on the next frame.
    /// </summary>
    float m_PollingTime;
    bool m_bPolling;
    /// <summary>
    /// True while a login poll awaits its reply, so a slow reply cannot lead to overlapping
    /// requests.
    /// </summary>
    bool m_bSendLoginPolling;

    void Awake()
    {
        objUiRoot.SetActive(false);
        // Subscribed once here; the encoder's callback is what turns polling on.
        if (m_qrController != null) m_qrController.onQREncodeFinished += OnQrEncodeFinished;
    }

    public void OnClickClose()
    {
        m_bPolling = false;
        objUiRoot.SetActive(false);

        if(MonoSingleton<CommonManager>.instance.IS_LOGIN_SCENE)
        {
            MonoSingleton<LoginManager>.instance.objButtons.SetActive(true);
        }

        ActionClosed();
    }

    void ShowQrCode(string szData)
    {
        txImage.mainTexture = null;
        txImage.gameObject.SetActive(true);

        // Expiry starts here, and each caller sets it again after ShowQrCode returns.
        m_dtExpired = DateTime.Now.AddMinutes(3);

        if (m_qrController != null)
            m_qrController.Encode(szData);
    }

    void Update()
    {
        if (!m_bPolling)
            return;

        TimeSpan ts = m_dtExpired.Subtract(DateTime.Now);
        // For example, 95 seconds left shows 01:35.
        labelRemainTime.text = ts.TotalSeconds > 0 ? ts.ToString(@"mm\:ss") : "Expired";

        if (ts.TotalSeconds < 0)
        {
            txImage.mainTexture = null;
            txImage.gameObject.SetActive(false);

            labelStatus.text = "Expired";
            m_bPolling = false;
            return;
        }
        else
        {
            m_PollingTime -= Time.deltaTime;
            if (m_PollingTime <= 0f)
            {
                m_PollingTime = 0.5f;

                // Only login mode polls here; other modes send no request from Update.
                if (m_eFrom == FromQrType.Login && !m_bSendLoginPolling)
                {
                    m_bSendLoginPolling = true;
                    MonoSingleton<WebSocketManager>.instance.Request_Polling_QR_Login((bool bSuccess) =>
                    {
                        m_bSendLoginPolling = false;
                        if (bSuccess)
                        {
                            // A successful poll starts loading and token login, hides the panel
                            // and stops polling.
                            MonoSingleton<LoginManager>.instance.LoadingStart();
                            MonoSingleton<WebSocketManager>.instance.Login_Token();
                            objUiRoot.SetActive(false);
                            m_bPolling = false;
                        }
                    });
                }
            }
        }
    }

    public void Login()
    {
        objUiRoot.SetActive(false);

        m_eFrom = FromQrType.Login;
        labelTitle.text = "Login";

        MonoSingleton<WebSocketManager>.instance.Request_GetQid_Login((string szQid) =>
        {
            labelStatus.text = string.Empty;
            m_bPolling = true;
            m_bSendLoginPolling = false;
            m_PollingTime = 0f;

            objUiRoot.SetActive(true);
            HttpManager.cMetaLoginGetQid pGetQid = new HttpManager.cMetaLoginGetQid();
            pGetQid.qid = szQid;
            ShowQrCode(JsonUtility.ToJson(pGetQid));
            
            // When the wallet app is installed and flagged to run, the QR panel is hidden, but
            // polling stays on.
            if (CommonManager.IsAppInstalled(Global.WALLET_ID) && MonoSingleton<DataManager>.instance.IS_RUN_WALLET_APP)
            {
                objUiRoot.SetActive(false);
            }

            m_dtExpired = DateTime.Now.AddMinutes(3);

            if (MonoSingleton<DataManager>.instance.IS_RUN_WALLET_APP)
            {
                if(MonoSingleton<WebSocketManager>.instance.CONNECT_FROM != 3)
                {
                    MonoSingleton<HttpManager>.instance.RunWalletApp_Login(szQid);
                }
            }
        });
    }

    /// <summary>
    /// Unlike the other flows, the panel is shown before the server replies. fIn goes into the
    /// payload through ToString, so its format follows the current culture.
    /// </summary>
    public void Exchange(double fIn, double fOut)
    {
        objUiRoot.SetActive(true);

        m_eFrom = FromQrType.Exchange;
        labelTitle.text = "Exchange";

        MonoSingleton<WebSocketManager>.instance.Request_BuyChip_QR(fIn, fOut, (string szTradeId) =>
        {
            m_PollingTime = 0f;
            labelStatus.text = string.Empty;
            HttpManager.cMetaBuyChipGetQid pGetQid = new HttpManager.cMetaBuyChipGetQid();
            pGetQid.num = fIn.ToString();
            pGetQid.tradeId = szTradeId;
            ShowQrCode(JsonUtility.ToJson(pGetQid));

            m_dtExpired = DateTime.Now.AddMinutes(3);

            if(MonoSingleton<Global>.instance.IS_MOBILE)
            {
                MonoSingleton<HttpManager>.instance.RunWalletApp_BuyPoint(fIn, szTradeId);
            }
        });
    }

    public void Nft_Minting(pktItem pItem)
    {
        objUiRoot.SetActive(false);

        m_eFrom = FromQrType.Mint;
        labelTitle.text = "Minting";

        MonoSingleton<WebSocketManager>.instance.Request_Nft_Mint(pItem, (pktNft_MintAck pkt) =>
        {
            labelStatus.text = string.Empty;
            m_PollingTime = 0f;

            objUiRoot.SetActive(true);
            HttpManager.cMetaNftMintGetQid pGetQid = new HttpManager.cMetaNftMintGetQid();
            pGetQid.tradeId = pkt.tradeId;
            pGetQid.imageHash = pkt.imageHash;
            pGetQid.metaHash = pkt.metaHash;

            ShowQrCode(JsonUtility.ToJson(pGetQid));
            Debug.LogFormat("> Mint QR : {0}", JsonUtility.ToJson(pGetQid));

            m_dtExpired = DateTime.Now.AddMinutes(3);
                        
            if (MonoSingleton<Global>.instance.IS_MOBILE)
            {
                MonoSingleton<HttpManager>.instance.RunWalletApp_NftMint(pkt);
            }
        });
    }

    /// <summary>
    /// Ends a mint flow: hides the panel, stops polling and passes the packet to the lobby's item
    /// panel.
    /// </summary>
    public void OnNft_MintFinish(pktNft_MintFinished pkt)
    {
        objUiRoot.SetActive(false);
        m_bPolling = false;
        MonoSingleton<LobbyManager>.instance.m_ItemPanel.OnNftMintFinished(pkt);
    }


    public void Nft_Redeem(pktItem pItem)
    {
        objUiRoot.SetActive(false);

        // Redeem reuses Mint mode, so Update sends no login polls for it.
        m_eFrom = FromQrType.Mint;
        labelTitle.text = "Redeem";

        MonoSingleton<WebSocketManager>.instance.Request_Nft_Redeem(pItem, (string szTokenId) =>
        {
            Debug.LogFormat("> Redeem QR : {0}", szTokenId);
            // A token id of "0" or an empty string counts as a failed redeem and ends the flow
            // without showing a code.
            if(szTokenId == "0" || szTokenId == "")
            {
                OnNft_RedeemFinish(false);
                return;
            }

            labelStatus.text = string.Empty;
            m_PollingTime = 0f;
            objUiRoot.SetActive(true);
            HttpManager.cMetaNftRedeemGetQid pGetQid = new HttpManager.cMetaNftRedeemGetQid();
            pGetQid.tokenId = szTokenId;

            ShowQrCode(JsonUtility.ToJson(pGetQid));
            Debug.LogFormat("> Mint QR : {0}", JsonUtility.ToJson(pGetQid));

            m_dtExpired = DateTime.Now.AddMinutes(3);

            if (MonoSingleton<Global>.instance.IS_MOBILE)
            {
                MonoSingleton<HttpManager>.instance.RunWalletApp_NftRedeem(szTokenId);
            }
        });
    }

    public void OnNft_RedeemFinish(bool bSuccess)
    {
        objUiRoot.SetActive(false);
        m_bPolling = false;
        MonoSingleton<LobbyManager>.instance.m_ItemPanel.OnNftRedeemFinished(bSuccess);
    }

    public void OnChargeChipFinish(bool bSuccess)
    {
        objUiRoot.SetActive(false);
        m_bPolling = false;

        MonoSingleton<LobbyManager>.instance.m_ChargeChipPanel.OnChargeChipFinish(bSuccess);
    }

    /// <summary>
    /// A null texture changes nothing; a valid texture shows the code, turns polling on and makes
    /// the next poll immediate.
    /// </summary>
    public void OnQrEncodeFinished(Texture2D tex)
    {
        if(tex != null)
        {
            txImage.mainTexture = tex;
            m_bPolling = true;
            m_PollingTime = 0f;
        }
    }

    /// <summary>
    /// Shows any URL as a QR code in None mode, so Update only counts down to expiry.
    /// </summary>
    public void TonWalletLogin(string szUrl)
    {
        objUiRoot.SetActive(true);

        m_eFrom = FromQrType.None;
        labelTitle.text = "Wallet Login";

        m_PollingTime = 0f;
        labelStatus.text = string.Empty;
        ShowQrCode(szUrl);
    }
}
