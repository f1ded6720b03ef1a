/*
 * Runs the client side of one socket connection to the game server. It opens the socket, registers
 * typed handlers for the server's event names, authenticates, and then carries the lobby's
 * requests and replies. A request builds a packet and emits it under an event name. The matching
 * handler, called by the parser with a pAck wrapper, updates DataManager state, refreshes
 * LobbyManager or other UI singletons, and then calls back the caller. Connecting follows a fixed
 * order: ConnectServer resets state, DelayConnectServer opens the parser on the next frame, and
 * OnOpen picks a login path that sets IS_READY only after a login reply succeeds. Broadcast and
 * push handlers need no request and mostly forward data to the lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DortaFen.Admin;

public class WebSocketManager : MonoSingleton<WebSocketManager>
{
    /// <summary>
    /// The one parser for all traffic. It is created at field initialisation and marked
    /// NonSerialized, so Unity never replaces it with inspector data; every Emit and On call goes
    /// through it.
    /// </summary>
    [NonSerialized] public WebParser m_Parser = new WebParser();
    /// <summary>
    /// Records the nFrom code passed to the most recent ConnectServer call.
    /// </summary>
    public int CONNECT_FROM;

    //====================================================

    Dictionary<string, Action<bool>> m_mapCallback = new Dictionary<string, Action<bool>>();
    /// <summary>
    /// Callbacks for requests that answer with a string, keyed by event name like the bool map
    /// above. ConnectServer clears only the bool map, so entries here survive a reconnect. In both
    /// maps a second request under the same key replaces the first caller's callback before the
    /// first reply arrives.
    /// </summary>
    Dictionary<string, Action<string>> m_mapCbString = new Dictionary<string, Action<string>>();
    
    public bool IS_READY_LOBBY { get; set; }
    /// <summary>
    /// True only when a socket object exists and reports itself open; a socket that was created but
    /// has not finished opening counts as not connected.
    /// </summary>
    public bool IS_CONNECT => m_Parser.m_webSocket != null && m_Parser.m_webSocket.IsOpen;

    /// <summary>
    /// Closes the current socket if there is one; a call made before any connection does nothing.
    /// </summary>
    public void Close()
    {
        if (m_Parser.m_webSocket != null)
            m_Parser.m_webSocket.Close();
    }

    /// <summary>
    /// Single-slot callbacks, one per request type. A new request overwrites the slot, so when two
    /// requests overlap, the reply is delivered to whichever caller asked last.
    /// </summary>
    Action<string> m_cbBuyPointStart;
    Action<pktNumiBalanceAck> m_cbBalance;
    Action<double> m_cbExchangeRate;
    Action<pktTonTokenAck> m_cbTonToken;

    /// <summary>
    /// Cleared in Awake and at every ConnectServer call, and set true only inside the success
    /// callbacks of guest login, token login or admin login.
    /// </summary>
    public bool IS_READY { get; set; }

    void Awake()
    {
        IS_READY = false;
    }

    /// <summary>
    /// Binds each server event name to its handler and the payload type the parser deserialises.
    /// The event name here must match the one the matching Request method emits, or the reply is
    /// never routed.
    /// </summary>
    public void SetSocketOn()
    {
        m_Parser.On<pktNumiBalanceAck>("NumiBalance", OnAck_NumiBalance);
        m_Parser.On<pktAdminGetPointAck>("GetPoint", OnAck_AdminGetPoint);

        m_Parser.On<pktBuyChipStartAck>("ChargeChipQr", OnAck_BuyChip_QR);
        m_Parser.On<pktBuyChipFinish>("ChargeChipFinish", OnPacket_BuyChip_Finish);

        m_Parser.On<pktGetQidAck>("GetQid", OnAck_GetQid_Login);
        m_Parser.On<pktQrPollingAck>("QrPolling", OnAck_Polling_QR_Login);
        m_Parser.On<pktGuestInAck>("GuestIn", OnAck_GuestIn);
        m_Parser.On<pktLoginAck>("LoginToken", OnAck_Login_Token);
        m_Parser.On<pktLoginAck>("AdminLogin", OnAck_Login_Admin);
        m_Parser.On<pktRoomDataAck>("RoomInfo", OnAck_RoomData);
        m_Parser.On<pktGotoRoomAck>("GotoRoom", OnAck_GotoRoom);
        m_Parser.On<pktTodayInfoAck>("TodayInfo", OnAck_TodayInfo);

        m_Parser.On<pktBroadPlayBet>("BroadTimeBet", OnBroad_Time_Bet);
        m_Parser.On<pktBroadPlayDice>("BroadTimeDice", OnBroad_Time_Dice);
        m_Parser.On<pktUserChat>("BroadChat", OnBroad_UserChat);

        m_Parser.On<pktBettingAck>("BlockBet", OnAck_BettingBlock);
        m_Parser.On<pktBroadBlockBet>("BroadBlockBet", OnBroad_BlockBet);

        m_Parser.On<pktUserResult>("UserResult", OnPacket_UserResult);
        m_Parser.On<pktAsset>("UserAsset", OnPacket_UserAsset);

        m_Parser.On<pktJackpotList>("BroadJackpotList", OnBroad_JackpotList);

        m_Parser.On<pktGift_ListAck>("GiftList", OnAck_GiftList);
        m_Parser.On<pktGift_ReceiveAck>("GiftReceive", OnAck_GiftReceive);
        m_Parser.On<pktGift_New>("GiftNew", OnPacket_GiftNew);

        m_Parser.On<pktLotto_BroadAnnounce>("BroadLottoAnnounce", OnBroad_LottoAnnounce);
        m_Parser.On<pktLotto_BroadBuy>("BroadLottoBuy", OnBroad_LottoBuy);
        m_Parser.On<pktLotto_BuyAck>("LottoBuy", OnAck_LottoBuy);
        m_Parser.On<pktLotto_HistoryAck>("LottoHistory", OnAck_LottoHistory);

        m_Parser.On<pktRanker_BroadAnnounce>("BroadRankerAnnounce", OnBroad_RankerAnnounce);
        m_Parser.On<pktRankerAck>("RankList", OnAck_RankerList);
        // RankerReset replies arrive wrapped once more in pktPack, and the handler reads only the
        // success flag.
        m_Parser.On<pktPack<pktRankerResetAck>>("RankerReset", OnAck_RankerReset);

        m_Parser.On<pktProfitRankAck>("ProfitRankList", OnAck_ProfitRankList);
        m_Parser.On<pktJackpotRankAck>("JackpotRankList", OnAck_JackpotRankList);

        m_Parser.On<pktLottoRankAck>("LottoRankList", OnAck_LottoRankList);

        m_Parser.On<pktAdminAssetRankAck>("AdminUserRank", OnAck_AdminUserRank);

        // MentorSet and SearchUser are registered with object because their handlers use only the
        // success flag and error text, never a typed payload.
        m_Parser.On<object>("MentorSet", OnAck_MentorSet);

        m_Parser.On<pktWeeklyMineAck>("WeeklyMineRank", OnAck_WeeklyMineRank);
        m_Parser.On<pktDailyJackpotAck>("DailyJackpotRank", OnAck_DailyJackpotRank);
        m_Parser.On<pktMonthlyMentorAck>("MonthlyMentorRank", OnAck_MonthlyMentorRank);

        m_Parser.On<pktMissionDaily>("MissionDaily", OnPacket_MissionDaily);

        m_Parser.On<pktLottoBuyerListAck>("LottoBuyerList", OnAck_LottoBuyerList);
        m_Parser.On<pktBlockCountListAck>("BlockCountList", OnAck_BlockCounttList);

        m_Parser.On<pktMate_InfoAck>("MateInfo", OnAck_MateInfo);
        m_Parser.On<pktMate_BroadBet>("BroadMateBet", OnBroad_MateBet);
        m_Parser.On<pktMate_BetAck>("MateBet", OnAck_MateBet);
        m_Parser.On<pktMate_HistoryAck>("MateHistory", OnAck_MateHistory);

        m_Parser.On<pktNft_MintAck>("ItemMintQrStart", OnAck_Nft_Mint);
        m_Parser.On<pktNft_MintFinished>("ItemMintQrFinish", OnPacket_NftMint_Finish);
        m_Parser.On<pktNft_RedeemAck>("ItemBurnQrStart", OnAck_Nft_Redeem);
        m_Parser.On<pktNft_RedeemFinished>("ItemBurnQrFinish", OnPacket_NftRedeem_Finish);

        m_Parser.On<pktLucky_BroadAnnounce>("BroadLuckyAnnounce", OnBroad_LuckyAnnounce);
        m_Parser.On<pktLucky_BroadResult>("BroadLuckyResult", OnBroad_LuckyResult);

        m_Parser.On<pktFriendListAck>("FriendList", OnAck_FriendList);
        m_Parser.On<object>("SearchUser", OnAck_SearchUser);

        m_Parser.On<pktSendChipAck>("SendChip", OnAck_SendChip);
        m_Parser.On<pktSendChipLogAck>("SendChipLog", OnAck_SendChipLog);

        m_Parser.On<pktItemBuyAck>("ItemBuy", OnAck_ItemBuy);
        m_Parser.On<pktItem>("ItemUse", OnAck_ItemUse);
        m_Parser.On<pktChipboxUnpackAck>("ChipboxUnpack", OnAck_ChiboxUnpack);
        m_Parser.On<pktItemNft>("UserNftItemList", OnAck_NftInven);

        m_Parser.On<pktKickOut>("KickOut", OnPacket_KickOut);
        m_Parser.On<pktAdminCheat2Ack>("AdminCheat", OnAck_AdminCheat);

        m_Parser.On<pktGetTokenWithTelegramAck>("GetTokenTelegram", OnAck_GetToken_Telegram);
        m_Parser.On<pktGetTokenWithEmailAck>("GetTokenEmail", OnAck_GetToken_Email);

        m_Parser.On<pktExchangeRateAck>("GetAmountOut", OnAck_ExchangeRate);
        m_Parser.On<pktTonTokenAck>("BuyPointWithTonToken", OnAck_TonTradeToken);
    }

    //===================================================================================================

    public void ConnectServer(int nFrom)
    {
        // Marks the manager not ready until a fresh login succeeds, and records where the connect
        // came from. Callers that pass 10 or more also get a log line showing whether a socket is
        // currently open.
        IS_READY = false;
        CONNECT_FROM = nFrom;

        // Drops every pending bool callback, so replies to requests sent on the previous
        // connection cannot call back into stale callers.
        m_mapCallback.Clear();

        if(nFrom >= 10)
            Debug.LogFormat("> Connect try({0}) : {1}", nFrom, IS_CONNECT);

        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<MsgBox>.instance.ShowStatusBar(string.Format("[00FF22]try to Connect to Server[-]"), 5);
        }

        // The actual connect runs one frame later, after the lobby status bar message above has
        // been queued.
        CoroutineUtils.OnNextFrameRoutine(() =>
        {
            DelayConnectServer();
        });
    }

    /// <summary>
    /// Opens the parser on the configured server URL, registers all handlers, starts the socket,
    /// then subscribes to its open and close events. SetSocketOn runs on every connect, so handlers
    /// are bound again each time the parser is reopened.
    /// </summary>
    void DelayConnectServer()
    {
        m_Parser.Open(MonoSingleton<Global>.instance.URL_WSS);

        SetSocketOn();
        // The socket's Open is called only after SetSocketOn, so the handlers are already bound by
        // the time the server's first replies can be routed.
        m_Parser.m_webSocket.Open();

        m_Parser.m_webSocket.OnOpen += OnOpen;
        m_Parser.m_webSocket.OnClosed += OnClosed;
    }

    /// <summary>
    /// Runs when the socket opens. It posts a timestamped system chat line in the lobby, such as
    /// "[14:05:09] Connected to Server", then starts authentication.
    /// </summary>
    void OnOpen(Best.WebSockets.WebSocket ws)
    {
        Debug.LogFormat("> Connected to Server");

        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.m_ChatWindow.AddSystemMsg(string.Format("[{0}] [00AA00]Connected to Server[-]", DateTime.Now.ToString("HH:mm:ss")));
        }

        // Telegram sessions trade their init data for a token first; every other session goes
        // straight to guest, QR or token login.
        if (MonoSingleton<DataManager>.instance.IS_TELEGRAM)
        {
            Authentication_Telegram();
            return;
        }


        Authentication_Numine();
    }

    /// <summary>
    /// Marks the client disconnected through CommonManager every time the socket closes.
    /// </summary>
    void OnClosed(Best.WebSockets.WebSocket ws, Best.WebSockets.WebSocketStatusCodes code, string message)
    {
        Debug.LogWarningFormat("# DisConnected : {0}", ws.State);

        MonoSingleton<CommonManager>.instance.ShowDisConnected(true);

        // The status bar appears only if IS_CONNECT is still true when the close event runs.
        if (IS_CONNECT)
        {
            MonoSingleton<MsgBox>.instance.ShowStatusBar("Server DisConnected");
        }
    }


    /// <summary>
    /// Stores the callback under "GetPoint" and sends an empty request; the reply handler decides
    /// when the caller hears back.
    /// </summary>
    public void SendPacket_AdminGetPoint(Action<bool> callback)
    {
        m_mapCallback["GetPoint"] = callback;

        pktAdminGetPointReq pkt = new pktAdminGetPointReq();
        m_Parser.Emit("GetPoint", pkt);
    }

    /// <summary>
    /// On success the caller is not answered yet: a NumiBalance request is chained, and the
    /// callback receives true only after the balance reply has updated the coin amount, the chip
    /// count and the lobby asset view. On failure the callback receives false at once.
    /// </summary>
    void OnAck_AdminGetPoint(pAck<pktAdminGetPointAck> pkt)
    {
        if (pkt.bSuccess)
        {
            // Chaining this request replaces whatever balance callback was pending.
            Request_NumiBalance((pktNumiBalanceAck _data) =>
            {
                MonoSingleton<DataManager>.instance.NumiAmount = _data.fNumi;
                MonoSingleton<DataManager>.instance.pAsset.nChip = _data.nMyChip;

                MonoSingleton<LobbyManager>.instance.UpdateAsset();

                m_mapCallback["GetPoint"](true);
            });
        }
        else
        {
            m_mapCallback["GetPoint"](false);
        }
    }

    //==============================================================================================

    public void Request_BuyChip_QR(double fAmountIn, double fAmountOut, Action<string> callback)
    {
        // Starts a QR chip purchase. The callback later receives the trade id; the finished
        // purchase arrives separately as a ChargeChipFinish push.
        m_cbBuyPointStart = callback;

        pktBuyChipStartReq pkt = new pktBuyChipStartReq();
        // Amounts travel as invariant-culture strings, so 1234.5 becomes "1234.5" even on devices
        // whose locale writes "1234,5".
        pkt.szAmountIn = fAmountIn.ToString(System.Globalization.CultureInfo.InvariantCulture);
        pkt.szAmountOut = fAmountOut.ToString(System.Globalization.CultureInfo.InvariantCulture);
        m_Parser.Emit("ChargeChipQr", pkt);

        Debug.Log("- Request_BuyChip_QR : " + JObject.FromObject(pkt));
    }

    /// <summary>
    /// On success the trade id is passed to the stored callback. On failure only a warning is
    /// logged and the callback is not called.
    /// </summary>
    public void OnAck_BuyChip_QR(pAck<pktBuyChipStartAck> pkt)
    {
        pktBuyChipStartAck Data = pkt.Data;

        if (pkt.bSuccess)
        {
            Debug.LogFormat("> OnAck_BuyChipGetQR : {0}", Data.szTradeId);
            m_cbBuyPointStart(Data.szTradeId);
        }
        else
        {
            Debug.LogWarningFormat("# OnAck_BuyChipQR Error : {0}", pkt.szError);
        }
    }

    /// <summary>
    /// Push sent when the QR purchase completes. On success the chip count is replaced with the
    /// server's total.
    /// </summary>
    void OnPacket_BuyChip_Finish(pAck<pktBuyChipFinish> pkt)
    {
        pktBuyChipFinish Data = pkt.Data;

        if (pkt.bSuccess)
        {
            // The server sends the chip total as a string, so it is parsed here; "1500" becomes
            // 1500.
            MonoSingleton<DataManager>.instance.pAsset.nChip = int.Parse(Data.szMyChip);

            Debug.LogFormat("> Packet_Buy Point Completed : {0} -> {1}",
                MonoSingleton<DataManager>.instance.NumiAmount,
                MonoSingleton<DataManager>.instance.pAsset.nChip
            );
        }
        else
        {
            Debug.LogWarningFormat("> Buy Point Completed Error : {0}", pkt.szError);
        }

        // The QR panel is told the outcome in both cases, so it can close or report an error.
        MonoSingleton<CommonManager>.instance.m_QrPanel.OnChargeChipFinish(pkt.bSuccess);
    }

    /// <summary>
    /// Asks for the current coin balance. The request carries HttpManager.META_TOKEN, which the
    /// token replies in this class set.
    /// </summary>
    public void Request_NumiBalance(Action<pktNumiBalanceAck> callback)
    {
        m_cbBalance = callback;

        pktNumiBalanceReq pkt = new pktNumiBalanceReq();
        pkt.szIdToken = HttpManager.META_TOKEN;

        m_Parser.Emit("NumiBalance", pkt);
    }

    /// <summary>
    /// Hands the payload to the last balance callback without checking bSuccess, so the caller must
    /// check the payload itself.
    /// </summary>
    public void OnAck_NumiBalance(pAck<pktNumiBalanceAck> pkt)
    {
        pktNumiBalanceAck Data = pkt.Data;

        m_cbBalance(Data);
    }

    //==============================================================================================

    void Authentication_Telegram()
    {
        // Login runs only if the token exchange succeeded. Guests then use device login; everyone
        // else uses token login.
        Request_GetToken_Telegram((bool bSuccess) =>
        {
            if (bSuccess)
            {
                if (MonoSingleton<DataManager>.instance.IS_GUEST)
                {
                    Request_GuestIn((bool _bSuccess) =>
                    {
                        if (_bSuccess)
                        {
                            IS_READY = true;
                            MonoSingleton<CommonManager>.instance.LoginOk();
                        }
                    });
                }
                else
                {
                    Login_Token();
                }

                // The disconnected display is cleared as soon as the login request goes out,
                // without waiting for its reply.
                MonoSingleton<CommonManager>.instance.ShowDisConnected(false);
            }
        });
    }

    /// <summary>
    /// Picks one of three paths. Guests log in by device id. On the login scene, login is handed to
    /// the QR panel. Everywhere else the stored token is used.
    /// </summary>
    void Authentication_Numine()
    {
        if (MonoSingleton<DataManager>.instance.IS_GUEST)
        {
            Request_GuestIn((bool bSuccess) =>
            {
                if (bSuccess)
                {
                    IS_READY = true;
                    MonoSingleton<CommonManager>.instance.LoginOk();
                }
            });
        }
        else if (MonoSingleton<CommonManager>.instance.IS_LOGIN_SCENE)
        {
            // On the login scene the QR panel drives login through GetQid and QrPolling.
            MonoSingleton<CommonManager>.instance.m_QrPanel.Login();
        }
        else
        { 
            Login_Token();
        }

        // As in the Telegram path, the disconnected display is cleared before any login reply
        // arrives.
        MonoSingleton<CommonManager>.instance.ShowDisConnected(false);
    }

    /// <summary>
    /// Sends DataManager.USER_ACCOUNT as initData and waits for an access token.
    /// </summary>
    public void Request_GetToken_Telegram(Action<bool> callback)
    {
        m_mapCallback["GetTokenTelegram"] = callback;

        pktGetTokenWithTelegramReq pkt = new pktGetTokenWithTelegramReq();
        pkt.initData = MonoSingleton<DataManager>.instance.USER_ACCOUNT;

        m_Parser.Emit("GetTokenTelegram", pkt);
    }

    /// <summary>
    /// On failure a dialog is shown and the app exits once the user confirms; on success the access
    /// token becomes META_TOKEN for later requests.
    /// </summary>
    public void OnAck_GetToken_Telegram(pAck<pktGetTokenWithTelegramAck> pkt)
    {
        pktGetTokenWithTelegramAck Data = pkt.Data;


        if (!pkt.bSuccess)
        {
            string szError = string.Format("GetToken Fail [{0}]", pkt.szError);
            Debug.LogWarningFormat("# GetToken Fail : {0}", pkt.szError);

            MonoSingleton<MsgBox>.instance.Admin_DialogOk(szError, (bool bOk) =>
            {
                MonoSingleton<CommonManager>.instance.Exit();
            });
        }
        else
        {
            HttpManager.META_TOKEN = Data.accessToken;
        }

        // The stored callback is called in both cases, so Authentication_Telegram sees false right
        // away, even while the exit dialog is still open.
        m_mapCallback["GetTokenTelegram"](pkt.bSuccess);
    }

    /// <summary>
    /// Same pattern as the Telegram exchange but keyed by an email address, with "GetTokenEmail" as
    /// both event name and callback key.
    /// </summary>
    public void Request_GetToken_Email(string szEmail, Action<bool> callback)
    {
        m_mapCallback["GetTokenEmail"] = callback;

        pktGetTokenWithEmailReq pkt = new pktGetTokenWithEmailReq();
        pkt.szEmail = szEmail;

        m_Parser.Emit("GetTokenEmail", pkt);
    }

    /// <summary>
    /// Success stores the token in META_TOKEN; failure only logs. The caller is notified either
    /// way.
    /// </summary>
    public void OnAck_GetToken_Email(pAck<pktGetTokenWithEmailAck> pkt)
    {
        pktGetTokenWithEmailAck Data = pkt.Data;

        if (pkt.bSuccess)
        {
            HttpManager.META_TOKEN = Data.szAccessToken;
        }
        else
        {
            Debug.LogWarningFormat("# GetTokenEmail Fail : {0}", pkt.szError);
        }

        m_mapCallback["GetTokenEmail"](pkt.bSuccess);
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////////

    public void Request_ExchangeRate(Action<double> callback)
    {
        // Asks the server to convert a quantity of 1 under type "TonToPoint", so the reply's
        // exRate is the amount for one unit.
        m_cbExchangeRate = callback;

        pktExchangeRateReq req = new pktExchangeRateReq();
        req.type = "TonToPoint";
        req.quantity = 1;
        m_Parser.Emit("GetAmountOut", req);
    }

    /// <summary>
    /// A failed reply shows an exit dialog, but the callback still runs afterwards with whatever
    /// exRate the payload holds.
    /// </summary>
    public void OnAck_ExchangeRate(pAck<pktExchangeRateAck> pkt)
    {
        pktExchangeRateAck Data = pkt.Data;

        if (!pkt.bSuccess)
        {
            string szError = string.Format("GetToken Fail [{0}]", pkt.szError);
            Debug.LogWarningFormat("# GetToken Fail : {0}", pkt.szError);

            MonoSingleton<MsgBox>.instance.Admin_DialogOk(szError, (bool bOk) =>
            {
                MonoSingleton<CommonManager>.instance.Exit();
            });
        }

        m_cbExchangeRate(Data.exRate);
    }

    /// <summary>
    /// Sends the two amounts as raw doubles. In contrast, Request_BuyChip_QR sends its amounts as
    /// invariant strings.
    /// </summary>
    public void Request_TonTradeToken(double fAmountIn, double fAmountOut, Action<pktTonTokenAck> callback)
    {
        m_cbTonToken = callback;

        pktTonTokenReq req = new pktTonTokenReq();
        req.amountIn = fAmountIn;
        req.amountOut = fAmountOut;

        m_Parser.Emit("BuyPointWithTonToken", req);
    }

    /// <summary>
    /// Like the exchange rate reply, a failure shows an exit dialog, and the callback still
    /// receives the payload.
    /// </summary>
    public void OnAck_TonTradeToken(pAck<pktTonTokenAck> pkt)
    {
        pktTonTokenAck Data = pkt.Data;

        if (!pkt.bSuccess)
        {
            string szError = string.Format("GetToken Fail [{0}]", pkt.szError);
            Debug.LogWarningFormat("# GetToken Fail : {0}", pkt.szError);

            MonoSingleton<MsgBox>.instance.Admin_DialogOk(szError, (bool bOk) =>
            {
                MonoSingleton<CommonManager>.instance.Exit();
            });
        }

        m_cbTonToken(Data);
    }

    //==============================================================================================

    public void Login_Token()
    {
        // When Global.LOBBY_START is set, admin login replaces token login. Both paths set
        // IS_READY and call LoginOk only on success.
        if (Global.LOBBY_START)
        {
            Request_Login_Admin((bool bSuccess) =>
            {
                if (bSuccess)
                {
                    IS_READY = true;

                    MonoSingleton<CommonManager>.instance.LoginOk();
                }
            });

            return;
        }

        Request_Login_Token((bool bSuccess) =>
        {
            if (bSuccess)
            {
                IS_READY = true;

                MonoSingleton<CommonManager>.instance.LoginOk();
            }
        });
    }

    /// <summary>
    /// Admin login sends the same request type as token login, carrying only the platform, under
    /// the "AdminLogin" event.
    /// </summary>
    public void Request_Login_Admin(Action<bool> callback)
    {
        m_mapCallback["AdminLogin"] = callback;

        pktLoginTokenReq pkt = new pktLoginTokenReq();
        pkt.ePlatform = Global.eFLATFORM;

        m_Parser.Emit("AdminLogin", pkt);
    }

    /// <summary>
    /// On success, DataManager is cleared and then refilled from the login payload. On failure, the
    /// server's error text is shown, and the app exits once the user confirms.
    /// </summary>
    public void OnAck_Login_Admin(pAck<pktLoginAck> pkt)
    {
        pktLoginAck Data = pkt.Data;

        if (pkt.bSuccess)
        {
            // ClearDatas must run before the assignments below, or values from a previous session
            // would remain beside the new ones.
            MonoSingleton<DataManager>.instance.ClearDatas();

            //----------------------------------------------------------------------

            MonoSingleton<DataManager>.instance.USER_NICKNAME = Data.szNickname;
            MonoSingleton<DataManager>.instance.REFERRAL_CODE = Data.szReferralCode;
            MonoSingleton<DataManager>.instance.MENTOR = Data.szMentorName;

            MonoSingleton<DataManager>.instance.pAsset = Data.pAsset;
            // The revival flag follows the sign of total profit: -50 gives true, while 0 or 120
            // gives false.
            MonoSingleton<DataManager>.instance.bRevival_Profit = Data.nTotalProfit < 0;

            MonoSingleton<DataManager>.instance.pRankerLives = Data.pRankLives;
            if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
            {
                MonoSingleton<LobbyManager>.instance.UpdateRankerLive();
            }

            // The server's integer user type is cast straight to the UserType enum.
            MonoSingleton<DataManager>.instance.eUSER_TYPE = (UserType)Data.eUserType;

            MonoSingleton<DataManager>.instance.SetRoomInfo(Data.pRooms);
            // The lotto list and the inventory are optional in the reply; each is applied only
            // when present.
            if (Data.szLottosList != null)
                MonoSingleton<DataManager>.instance.SetLottoPaperList(Data.szLottosList);

            MonoSingleton<DataManager>.instance.SetShopItem(Data.nShopItems);

            if (Data.pInvens != null)
                MonoSingleton<DataManager>.instance.SetInven(Data.pInvens);
        }
        else
        {
            Debug.LogWarningFormat("# Login Fail : {0}", pkt.szError);

            MonoSingleton<MsgBox>.instance.Admin_DialogOk(pkt.szError, (bool bOk) =>
            {
                MonoSingleton<CommonManager>.instance.Exit();
            });
        }

        // The callback runs after the data is applied, so Login_Token's LoginOk sees the new
        // state.
        m_mapCallback["AdminLogin"](pkt.bSuccess);
    }

    /// <summary>
    /// Sends the platform plus any pending referrer. A null referrer is sent as an empty string.
    /// </summary>
    public void Request_Login_Token(Action<bool> callback)
    {
        m_mapCallback["LoginToken"] = callback;

        pktLoginTokenReq pkt = new pktLoginTokenReq();
        pkt.ePlatform = Global.eFLATFORM;
        pkt.szReferrer = MonoSingleton<DataManager>.instance.PENDING_REFERRER ?? string.Empty;
        // The "logged in with referrer" flag is set before sending: true for a non-empty referrer,
        // false for null or "".
        MonoSingleton<DataManager>.instance.LOGIN_WITH_REFERRER = !string.IsNullOrEmpty(pkt.szReferrer);

        m_Parser.Emit("LoginToken", pkt);
    }

    /// <summary>
    /// Mirrors OnAck_Login_Admin, with a "Login Fail [...]" dialog text. On success it also clears
    /// the pending referrer, so the referrer is sent with only one successful token login.
    /// </summary>
    public void OnAck_Login_Token(pAck<pktLoginAck> pkt)
    {
        // The whole reply is logged as JSON, including the payload.
        Debug.Log("- OnAck_Login : " + JObject.FromObject(pkt));

        pktLoginAck Data = pkt.Data;

        if (!pkt.bSuccess)
        {
            string szError = string.Format("Login Fail [{0}]", pkt.szError);
            Debug.LogWarningFormat("# Login Fail : {0}", pkt.szError);

            MonoSingleton<MsgBox>.instance.Admin_DialogOk(szError, (bool bOk) =>
            {
                MonoSingleton<CommonManager>.instance.Exit();
            });
        }
        else
        {
            MonoSingleton<DataManager>.instance.ClearDatas();

            //--------------------------------------------------

            MonoSingleton<DataManager>.instance.USER_NICKNAME = Data.szNickname;
            MonoSingleton<DataManager>.instance.REFERRAL_CODE = Data.szReferralCode;
            MonoSingleton<DataManager>.instance.MENTOR = Data.szMentorName;

            MonoSingleton<DataManager>.instance.pAsset = Data.pAsset;
            MonoSingleton<DataManager>.instance.bRevival_Profit = Data.nTotalProfit < 0;

            MonoSingleton<DataManager>.instance.pRankerLives = Data.pRankLives;
            if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
            {
                MonoSingleton<LobbyManager>.instance.UpdateRankerLive();
            }

            MonoSingleton<DataManager>.instance.eUSER_TYPE = (UserType)Data.eUserType;

            MonoSingleton<DataManager>.instance.SetRoomInfo(Data.pRooms);
            if (Data.szLottosList != null)
            {
                MonoSingleton<DataManager>.instance.SetLottoPaperList(Data.szLottosList);
            }

            MonoSingleton<DataManager>.instance.SetShopItem(Data.nShopItems);

            if (Data.pInvens != null)
                MonoSingleton<DataManager>.instance.SetInven(Data.pInvens);

            // The referrer is cleared only after a successful login; a failed login keeps it for
            // the next attempt.
            MonoSingleton<DataManager>.instance.ClearPendingReferrer();
        }

        // Called for both outcomes. On failure, the exit dialog is already showing.
        m_mapCallback["LoginToken"](pkt.bSuccess);
    }

    /// <summary>
    /// Receives the QR session id from GetQid replies.
    /// </summary>
    Action<string> m_cbGetQid;

    /// <summary>
    /// First step of QR login: asks the server for a session id.
    /// </summary>
    public void Request_GetQid_Login(Action<string> callback)
    {
        m_cbGetQid = callback;

        pktGetQidReq pkt = new pktGetQidReq();

        m_Parser.Emit("GetQid", pkt);
    }

    string m_szQid;
    /// <summary>
    /// The id is kept in m_szQid, because every later polling request must send it back.
    /// </summary>
    public void OnAck_GetQid_Login(pAck<pktGetQidAck> pkt)
    {
        m_szQid = pkt.Data.szQid;
        m_cbGetQid(pkt.Data.szQid);
    }

    /// <summary>
    /// Polls whether the QR login has been approved. It must follow a GetQid reply, because it
    /// sends the stored m_szQid.
    /// </summary>
    public void Request_Polling_QR_Login(Action<bool> callback)
    {
        m_mapCallback["QrPolling"] = callback;

        pktQrPollingReq pkt = new pktQrPollingReq();
        pkt.szQid = m_szQid;

        m_Parser.Emit("QrPolling", pkt);
    }

    /// <summary>
    /// An "Invalid Country" error ends the flow through NotSeviceArea and returns before the
    /// callback, so the poller never hears back.
    /// </summary>
    public void OnAck_Polling_QR_Login(pAck<pktQrPollingAck> pkt)
    {
        pktQrPollingAck Data = pkt.Data;
        if (!string.IsNullOrEmpty (pkt.szError) && pkt.szError.Contains("Invalid Country")) {
            NotSeviceArea();
            return;
        }

        // META_TOKEN is overwritten with the reply's token even when the poll has not succeeded.
        HttpManager.META_TOKEN = Data.szToken;

        // The caller gets true only if the reply succeeded and also carries a non-empty token; a
        // success with an empty token counts as still waiting.
        m_mapCallback["QrPolling"](pkt.bSuccess && !string.IsNullOrEmpty(Data.szToken));
    }

    /// <summary>
    /// Marks the session as kicked out and closes the socket. It then closes the QR panel and shows
    /// a dialog whose confirmation exits the app.
    /// </summary>
    void NotSeviceArea() {
        MonoSingleton<Global>.instance.IS_KICKOUT = true;
        MonoSingleton<WebSocketManager>.instance.Close();
        MonoSingleton<CommonManager>.instance.m_QrPanel.OnClickClose();
        MonoSingleton<MsgBox>.instance.Admin_DialogOk("It's not a serviceable area", (bool bOk) =>
        {
            MonoSingleton<CommonManager>.instance.Exit();
        });
    }

    /// <summary>
    /// Device login for guests. SystemInfo.deviceUniqueIdentifier identifies the player, so the
    /// same device returns to the same guest.
    /// </summary>
    void Request_GuestIn(Action<bool> callback)
    {
        m_mapCallback["GuestIn"] = callback;

        pktGuestInReq pkt = new pktGuestInReq();
        pkt.ePlatform = Global.eFLATFORM;
        pkt.szDeviceId = SystemInfo.deviceUniqueIdentifier;

        m_Parser.Emit("GuestIn", pkt);
    }

    /// <summary>
    /// Success resets DataManager and loads only the room list; guests receive no nickname, asset
    /// or inventory data here.
    /// </summary>
    public void OnAck_GuestIn(pAck<pktGuestInAck> pkt)
    {
        pktGuestInAck Data = pkt.Data;

        if (pkt.bSuccess)
        {
            MonoSingleton<DataManager>.instance.ClearDatas();

            //--------------------------------------------------

            MonoSingleton<DataManager>.instance.SetRoomInfo(Data.pRooms);
        }
        else
        {
            string szError = string.Format("Guest In Fail [{0}]", pkt.szError);

            // A region refusal takes the NotSeviceArea path and returns early, skipping both the
            // generic error dialog and the callback.
            if (pkt.szError.Contains("Invalid Country")) {
                NotSeviceArea();
                return;
            }

            Debug.LogWarningFormat("# GuestIn Fail : {0}", pkt.szError);

            MonoSingleton<MsgBox>.instance.Admin_DialogOk(pkt.szError, (bool bOk) =>
            {
                MonoSingleton<CommonManager>.instance.Exit();
            });
        }

        // Reached on success and on non-region failures.
        m_mapCallback["GuestIn"](pkt.bSuccess);
    }

    Action<pktRoom[]> m_cbRoomInfo;
    /// <summary>
    /// The room list request carries two flags that reflect whether the PICK_3 and PICK_4 items are
    /// currently usable.
    /// </summary>
    public void Request_RoomData(Action<pktRoom[]> callback)
    {
        m_cbRoomInfo = callback;

        pktRoomDataReq pkt = new pktRoomDataReq();
        pkt.bTriple = MonoSingleton<DataManager>.instance.IsItemUsable(ItemCode.PICK_3);
        pkt.bSum = MonoSingleton<DataManager>.instance.IsItemUsable(ItemCode.PICK_4);

        m_Parser.Emit("RoomInfo", pkt);
    }

    public void OnAck_RoomData(pAck<pktRoomDataAck> pkt)
    {
        // Passes only the room array to the callback, without checking bSuccess.
        m_cbRoomInfo(pkt.Data.pRooms);
    }

    Action<pktGotoRoomAck, int> m_cbGotoRoom;
    /// <summary>
    /// Asks to enter the room currently selected in DataManager.pROOM, so pROOM must be set before
    /// this call.
    /// </summary>
    public void Request_GotoRoom(Action<pktGotoRoomAck, int> callback)
    {
        m_cbGotoRoom = callback;

        pktGotoRoomReq pkt = new pktGotoRoomReq();
        pkt.szName = MonoSingleton<DataManager>.instance.pROOM.pInfo.szName;

        m_Parser.Emit("GotoRoom", pkt);
    }

    /// <summary>
    /// On success, stores the ranker info, the lotto info and the count of new gifts that come with
    /// entering a room.
    /// </summary>
    public void OnAck_GotoRoom(pAck<pktGotoRoomAck> pkt)
    {
        pktGotoRoomAck Data = pkt.Data;

        if (pkt.bSuccess)
        {
            MonoSingleton<DataManager>.instance.SetRankerInfo(Data.pRankerInfo);
            MonoSingleton<DataManager>.instance.SetLottoInfo(Data.pLottoInfo);
            MonoSingleton<DataManager>.instance.nGiftNewCnt = Data.nGiftNewCnt;
        }

        // The callback gets the raw payload plus ReturnCode.OK on success, or 0 on failure.
        m_cbGotoRoom(Data, pkt.bSuccess ? ReturnCode.OK : 0);
    }

    /// <summary>
    /// Updates the lobby first when the lobby scene is active, then tells the server. The server
    /// sends no reply to this event.
    /// </summary>
    public void Send_LeaveRoom(bool bClean = false)
    {
        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.LeaveRoom(bClean);
        }

        pktLeaveRoom pkt = new pktLeaveRoom();
        m_Parser.Emit("LeaveRoom", pkt);
    }

    /// <summary>
    /// Today's summary is requested under "TodayInfo", with the caller answered through the bool
    /// map.
    /// </summary>
    public void Request_TodayInfo(Action<bool> callback)
    {
        m_mapCallback["TodayInfo"] = callback;

        pktTodayInfoReq pkt = new pktTodayInfoReq();
        m_Parser.Emit("TodayInfo", pkt);
    }

    public void OnAck_TodayInfo(pAck<pktTodayInfoAck> pkt)
    {
        // The payload is stored even when bSuccess is false.
        MonoSingleton<DataManager>.instance.pTodayInfo = pkt.Data;

        m_mapCallback["TodayInfo"](pkt.bSuccess);
    }

    //===============================================================

    public void Request_BettingBlock(int nBlockNo, int nAddBetChip, int nSid = 1)
    {
        // No callback is stored. The result comes back through OnAck_BettingBlock, which goes
        // straight to the lobby.
        pktBettingReq pkt = new pktBettingReq();

        pkt.nBlockNo = nBlockNo;
        pkt.nBetChip = nAddBetChip;

        m_Parser.Emit("BlockBet", pkt);
    }

    /// <summary>
    /// A success forwards the bet to the lobby. A failure shows the server's error text in the
    /// status bar for 3 units of time.
    /// </summary>
    public void OnAck_BettingBlock(pAck<pktBettingAck> pkt)
    {
        pktBettingAck Data = pkt.Data;

        if (pkt.bSuccess)
        {
            MonoSingleton<LobbyManager>.instance.OnAckBettingBlock(Data, true);
        }
        else
        {
            MonoSingleton<MsgBox>.instance.Admin_ShowStatusBar(pkt.szError, 3);
        }
    }

    /// <summary>
    /// The broadcast is one comma-separated string holding six fields in fixed order: name, block,
    /// added bet, block total, overall total and bettor count. For example, "p1,5,100,300,1200,4"
    /// gives block 5, add 100, block 300, total 1200 and 4 bettors.
    /// </summary>
    public void OnBroad_BlockBet(pAck<pktBroadBlockBet> pkt)
    {
        string[] szParam = pkt.Data.szBet.Split(',');

        pktBroadBetting Data = new pktBroadBetting();
        Data.szName = szParam[0];
        Data.nBlockNo = Convert.ToInt32(szParam[1]);
        Data.nAddBet = Convert.ToInt32(szParam[2]);
        Data.nBlockBet = Convert.ToInt32(szParam[3]);
        Data.nTotalBet = Convert.ToInt32(szParam[4]);
        Data.nBetUserCnt = Convert.ToInt32(szParam[5]);

        // The parsed broadcast is passed straight to the lobby, whatever scene is active.
        MonoSingleton<LobbyManager>.instance.OnBroadBetting(Data);
    }

    public void OnBroad_Time_Bet(pAck<pktBroadPlayBet> pkt)
    {
        pktBroadPlayBet Data = pkt.Data;

        // 베팅 시작
        MonoSingleton<LobbyManager>.instance.OnChangeState_Bet(Data);
    }

    public void OnBroad_Time_Dice(pAck<pktBroadPlayDice> pkt)
    {
        pktBroadPlayDice Data = pkt.Data;

        // 주사위 시작
        MonoSingleton<LobbyManager>.instance.OnChangeState_Dice(Data);
    }

    /// <summary>
    /// Each per-user result also updates the revival flag from the sign of total profit before the
    /// lobby shows it.
    /// </summary>
    public void OnPacket_UserResult(pAck<pktUserResult> pkt)
    {
        pktUserResult Data = pkt.Data;

        MonoSingleton<DataManager>.instance.bRevival_Profit = Data.nTotalProfit < 0;

        MonoSingleton<LobbyManager>.instance.OnUserResult(Data);
    }

    /// <summary>
    /// The pushed asset object replaces the stored one entirely, and the lobby view is then
    /// refreshed.
    /// </summary>
    public void OnPacket_UserAsset(pAck<pktAsset> pkt)
    {
        MonoSingleton<DataManager>.instance.pAsset = pkt.Data;

        MonoSingleton<LobbyManager>.instance.UpdateAsset();
    }

    //===============================================================

    public void OnBroad_LottoAnnounce(pAck<pktLotto_BroadAnnounce> pkt)
    {
        pktLotto_BroadAnnounce Data = pkt.Data;
        // DataManager always gets the next lotto round. The lobby is notified only while the lobby
        // scene is active.
        MonoSingleton<DataManager>.instance.SetLottoInfo(Data.pNextInfo);

        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.OnLottoAnnounce(Data);
        }
    }

    /// <summary>
    /// Buys one lotto ticket for the given number. bBuyUnitChip travels as bByChip, together with
    /// the price.
    /// </summary>
    public void Request_LottoBuy(string szLottoNumber, bool bBuyUnitChip, int nPrice, Action<bool> callback)
    {
        m_mapCallback["LottoBuy"] = callback;

        pktLotto_BuyReq pkt = new pktLotto_BuyReq();
        pkt.szLottoNumber = szLottoNumber;
        pkt.bByChip = bBuyUnitChip;
        pkt.nPrice = nPrice;

        m_Parser.Emit("LottoBuy", pkt);
    }

    /// <summary>
    /// On success, the stored asset is replaced by the server's and the bought number is added to
    /// the player's tickets before the caller hears back.
    /// </summary>
    public void OnAck_LottoBuy(pAck<pktLotto_BuyAck> pkt)
    {
        if (pkt.bSuccess)
        {
            pktLotto_BuyAck Data = pkt.Data;

            MonoSingleton<DataManager>.instance.pAsset = Data.pAsset;
            MonoSingleton<DataManager>.instance.AddLottoPaper(Data.szLottoNumber);
        }

        m_mapCallback["LottoBuy"](pkt.bSuccess);
    }

    /// <summary>
    /// Another player's lotto purchase is forwarded to the lobby unconditionally.
    /// </summary>
    public void OnBroad_LottoBuy(pAck<pktLotto_BroadBuy> pkt)
    {
        pktLotto_BroadBuy Data = pkt.Data;

        MonoSingleton<LobbyManager>.instance.OnLottoBroadBuy(Data);
    }

    Action<pktLotto_HistoryAck> m_cbLottoHistory;
    /// <summary>
    /// Requests the latest 24 lotto rounds; the count is fixed here.
    /// </summary>
    public void Send_LottoHistoryReq(Action<pktLotto_HistoryAck> callback)
    {
        m_cbLottoHistory = callback;

        pktLotto_HistoryReq pkt = new pktLotto_HistoryReq();
        pkt.nCount = 24;

        m_Parser.Emit("LottoHistory", pkt);
    }

    /// <summary>
    /// The history payload is passed on as is, whether or not the reply succeeded.
    /// </summary>
    public void OnAck_LottoHistory(pAck<pktLotto_HistoryAck> pkt)
    {
        pktLotto_HistoryAck Data = pkt.Data;

        m_cbLottoHistory(Data);
    }

    //=============================================

    public void OnBroad_RankerAnnounce(pAck<pktRanker_BroadAnnounce> pkt)
    {
        // Stores the new ranker info, then updates the lobby only in the lobby scene.
        pktRanker_BroadAnnounce Data = pkt.Data;
        MonoSingleton<DataManager>.instance.SetRankerInfo(Data.pInfo);

        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.OnRankerAnnounce(Data);
        }
    }

    Action<pktRankerAck> m_cbRank;
    /// <summary>
    /// Always asks for the top 50 entries.
    /// </summary>
    public void Request_RankerList(Action<pktRankerAck> callback)
    {
        m_cbRank = callback;

        pktRankerReq pkt = new pktRankerReq();
        pkt.nCount = 50;

        m_Parser.Emit("RankList", pkt);
    }

    public void OnAck_RankerList(pAck<pktRankerAck> pkt)
    {
        pktRankerAck Data = pkt.Data;

        m_cbRank(Data);
    }

    /// <summary>
    /// eType selects which ranking to reset; only the success flag comes back.
    /// </summary>
    public void Request_RankerReset(int eType, Action<bool> callback)
    {
        m_mapCallback["RankerReset"] = callback;

        pktRankerResetReq pkt = new pktRankerResetReq();
        pkt.eType = eType;

        m_Parser.Emit("RankerReset", pkt);
    }

    /// <summary>
    /// The doubly wrapped payload is ignored; only success is reported.
    /// </summary>
    public void OnAck_RankerReset(pAck<pktPack<pktRankerResetAck>> pkt)
    {
        m_mapCallback["RankerReset"](pkt.bSuccess);
    }

    //===============================================

    Action<pktProfitRankAck> m_cbProfitRank;
    /// <summary>
    /// The admin-all flag comes from IS_ADMIN_SUPER, so only super admins ask for the unrestricted
    /// list.
    /// </summary>
    public void Request_ProfitRankList(int nCount, bool bReverse, Action<pktProfitRankAck> callback)
    {
        m_cbProfitRank = callback;

        pktProfitRankReq pkt = new pktProfitRankReq();
        pkt.bAdminAll = MonoSingleton<DataManager>.instance.IS_ADMIN_SUPER;
        pkt.nCount = nCount;
        pkt.bAdminReverse = bReverse;

        m_Parser.Emit("ProfitRankList", pkt);
    }

    public void OnAck_ProfitRankList(pAck<pktProfitRankAck> pkt)
    {
        pktProfitRankAck Data = pkt.Data;

        m_cbProfitRank(Data);
    }



    //===============================================

    Action<pktJackpotRankAck> m_cbJackpotRank;
    /// <summary>
    /// Always asks for 30 entries; the period enum is sent as its integer value.
    /// </summary>
    public void Request_JackpotRankList(PeriodType eType, Action<pktJackpotRankAck> callback)
    {
        m_cbJackpotRank = callback;

        pktJackpotRankReq pkt = new pktJackpotRankReq();
        pkt.nCount = 30;
        pkt.eType = (int)eType;

        m_Parser.Emit("JackpotRankList", pkt);
    }

    /// <summary>
    /// Passes the payload to the caller as is, with no success check.
    /// </summary>
    public void OnAck_JackpotRankList(pAck<pktJackpotRankAck> pkt)
    {
        pktJackpotRankAck Data = pkt.Data;

        m_cbJackpotRank(Data);
    }

    //===============================================

    Action<List<pktLottoRank>> m_cbLottoRank;
    /// <summary>
    /// Pages through lotto ranks: nFromRank is the start, nCount the page size, and nType the
    /// ranking kind.
    /// </summary>
    public void Request_LottoRankList(int nFromRank, int nCount, int nType, Action<List<pktLottoRank>> callback)
    {
        m_cbLottoRank = callback;

        pktLottoRankReq pkt = new pktLottoRankReq();
        pkt.nFromRank = nFromRank;
        pkt.nCount = nCount;
        pkt.eType = nType;

        m_Parser.Emit("LottoRankList", pkt);
    }

    public void OnAck_LottoRankList(pAck<pktLottoRankAck> pkt)
    {
        pktLottoRankAck Data = pkt.Data;

        // The rank array is turned into a List, or into null when the payload or its array is
        // missing, so callers must handle null.
        m_cbLottoRank(Data == null || Data.pRanks == null ? null : Data.pRanks.ToList());
    }

    //===============================================

    Action<pktAdminAssetRankAck> m_cbAssetRank;
    /// <summary>
    /// Pages admin asset ranks in fixed steps of 10, starting at nFromRank. bLive and bReverse are
    /// passed through unchanged.
    /// </summary>
    public void Request_AdminUserRank(int eType, int nFromRank, bool bReverse, bool bLive, Action<pktAdminAssetRankAck> callback)
    {
        m_cbAssetRank = callback;

        pktAdminAssetRankReq pkt = new pktAdminAssetRankReq();
        pkt.nFromRank = nFromRank;
        pkt.nCount = 10;
        pkt.eType = eType;
        pkt.bAdminReverse = bReverse;
        pkt.bLive = bLive;

        m_Parser.Emit("AdminUserRank", pkt);
    }

    /// <summary>
    /// Passes the page to the caller unchecked.
    /// </summary>
    public void OnAck_AdminUserRank(pAck<pktAdminAssetRankAck> pkt)
    {
        pktAdminAssetRankAck Data = pkt.Data;

        m_cbAssetRank(Data);
    }

    //===============================================

    Action<pktDailyJackpotAck> m_cbDailyJackpot;
    /// <summary>
    /// The daily jackpot ranking lets the caller choose the count and the admin reverse order.
    /// </summary>
    public void Request_DailyJackpotRank(bool bReverse, int nCount, Action<pktDailyJackpotAck> callback)
    {
        m_cbDailyJackpot = callback;

        pktDailyJackpotReq pkt = new pktDailyJackpotReq();
        pkt.nCount = nCount;
        pkt.bAdminReverse = bReverse;

        m_Parser.Emit("DailyJackpotRank", pkt);
    }

    /// <summary>
    /// Passes the payload through without checking success.
    /// </summary>
    public void OnAck_DailyJackpotRank(pAck<pktDailyJackpotAck> pkt)
    {
        pktDailyJackpotAck Data = pkt.Data;

        m_cbDailyJackpot(Data);
    }

    //===============================================

    Action<pktWeeklyMineAck> m_cbWeeklyMine;
    /// <summary>
    /// Same shape as the daily jackpot request, under the weekly mine event.
    /// </summary>
    public void Request_WeeklyMineRank(bool bReverse, int nCount, Action<pktWeeklyMineAck> callback)
    {
        m_cbWeeklyMine = callback;

        pktWeeklyMineReq pkt = new pktWeeklyMineReq();
        pkt.nCount = nCount;
        pkt.bAdminReverse = bReverse;

        m_Parser.Emit("WeeklyMineRank", pkt);
    }

    public void OnAck_WeeklyMineRank(pAck<pktWeeklyMineAck> pkt)
    {
        pktWeeklyMineAck Data = pkt.Data;

        m_cbWeeklyMine(Data);
    }

    //===============================================

    Action<pktMonthlyMentorAck> m_cbMonthlyMentor;
    /// <summary>
    /// Same shape again, for the monthly mentor ranking.
    /// </summary>
    public void Request_MonthlyMentorRank(bool bReverse, int nCount, Action<pktMonthlyMentorAck> callback)
    {
        m_cbMonthlyMentor = callback;

        pktMonthlyMentorReq pkt = new pktMonthlyMentorReq();
        pkt.nCount = nCount;
        pkt.bAdminReverse = bReverse;

        m_Parser.Emit("MonthlyMentorRank", pkt);
    }

    public void OnAck_MonthlyMentorRank(pAck<pktMonthlyMentorAck> pkt)
    {
        pktMonthlyMentorAck Data = pkt.Data;

        m_cbMonthlyMentor(Data);
    }

    //===============================================

    public void Request_MentorSet(string szMentorName, Action<bool> callback)
    {
        // Sets the player's mentor by name; the reply carries no data beyond success or error.
        m_mapCallback["MentorSet"] = callback;

        pktMentorSetReq pkt = new pktMentorSetReq();
        pkt.szMentorName = szMentorName;

        m_Parser.Emit("MentorSet", pkt);
    }

    /// <summary>
    /// A failure shows the server's error in the status bar and logs it, and then the caller is
    /// still answered with false.
    /// </summary>
    public void OnAck_MentorSet(pAck<object> pkt)
    {
        if (!pkt.bSuccess)
        {
            MonoSingleton<MsgBox>.instance.Admin_ShowStatusBar(pkt.szError);
            Debug.LogWarningFormat("> MentorSet Fail : {0}", pkt.szError);
        }

        m_mapCallback["MentorSet"](pkt.bSuccess);
    }

    //===============================================

    public void OnPacket_MissionDaily(pAck<pktMissionDaily> pkt)
    {
        // Daily mission pushes are dropped outside the lobby scene.
        pktMissionDaily Data = pkt.Data;
        
        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.OnMissionDaily(Data);
        }
    }

    //===============================================

    Action<pktLottoBuyerListAck> m_cbLottoBuyerList;
    /// <summary>
    /// Asks for the lotto buyer list with an empty request; the reply goes to the caller unchecked.
    /// </summary>
    public void Request_LottoBuyerList(Action<pktLottoBuyerListAck> callback)
    {
        m_cbLottoBuyerList = callback;

        pktLottoBuyerListReq pkt = new pktLottoBuyerListReq();

        m_Parser.Emit("LottoBuyerList", pkt);
    }

    public void OnAck_LottoBuyerList(pAck<pktLottoBuyerListAck> pkt)
    {
        pktLottoBuyerListAck Data = pkt.Data;

        m_cbLottoBuyerList(Data);
    }

    //=============================================

    Action<pktBlockCountListAck> m_cbBlockCountList;
    /// <summary>
    /// Asks for per-block counts with an empty request; the reply goes to the caller unchecked.
    /// </summary>
    public void Request_BlockCountList(Action<pktBlockCountListAck> callback)
    {
        m_cbBlockCountList = callback;

        pktBlockCountListReq pkt = new pktBlockCountListReq();

        m_Parser.Emit("BlockCountList", pkt);
    }

    public void OnAck_BlockCounttList(pAck<pktBlockCountListAck> pkt)
    {
        pktBlockCountListAck Data = pkt.Data;

        m_cbBlockCountList(Data);
    }

    //=============================================

    public void Request_GiftList(int nFromSn, Action<bool> callback)
    {
        // Pages gifts 20 at a time, starting from serial nFromSn.
        m_mapCallback["GiftList"] = callback;

        pktGift_ListReq pkt = new pktGift_ListReq();
        pkt.nCount = 20;
        pkt.nFromSn = nFromSn;

        m_Parser.Emit("GiftList", pkt);
    }

    public void OnAck_GiftList(pAck<pktGift_ListAck> pkt)
    {
        pktGift_ListAck Data = pkt.Data;

        // Gifts are merged into mapGift by serial rather than replacing it, so earlier pages stay;
        // a repeated serial overwrites its earlier entry.
        if (Data.pGifts != null)
        {
            foreach (pktGift _pkt in Data.pGifts)
            {
                MonoSingleton<DataManager>.instance.mapGift[_pkt.nSn] = _pkt;
            }

            // The new-gift count is updated only when the page carried a gift array.
            MonoSingleton<DataManager>.instance.nGiftNewCnt = Data.nNewCnt;
        }

        m_mapCallback["GiftList"](pkt.bSuccess);
    }

    public void Request_GiftReceive(int nSn, Action<bool> callback)
    {
        m_mapCallback["GiftReceive"] = callback;

        pktGift_ReceiveReq pkt = new pktGift_ReceiveReq();
        pkt.nSn = nSn;

        m_Parser.Emit("GiftReceive", pkt);
    }

    /// <summary>
    /// On success, the asset and the new-gift count are taken from the server. The gift is then
    /// marked received locally if it is known.
    /// </summary>
    public void OnAck_GiftReceive(pAck<pktGift_ReceiveAck> pkt)
    {
        pktGift_ReceiveAck Data = pkt.Data;

        if (pkt.bSuccess)
        {
            MonoSingleton<DataManager>.instance.pAsset = Data.pAsset;
            MonoSingleton<DataManager>.instance.nGiftNewCnt = Data.nNewCnt;

            // If the server confirms a serial the client has not loaded, the caller is told false
            // and the method returns, so the callback runs only once.
            if (MonoSingleton<DataManager>.instance.mapGift.ContainsKey(Data.nSn))
            {
                MonoSingleton<DataManager>.instance.mapGift[Data.nSn].bReceived = true;

                MonoSingleton<LobbyManager>.instance.OnGiftReceived(Data.nSn);
            }
            else
            {
                m_mapCallback["GiftReceive"](false);
                return;
            }
        }

        // Reached on failure, and on success with a known serial.
        m_mapCallback["GiftReceive"](pkt.bSuccess);
    }

    /// <summary>
    /// Only the count of unread gifts is pushed; DataManager applies it.
    /// </summary>
    public void OnPacket_GiftNew(pAck<pktGift_New> pkt)
    {
        pktGift_New Data = pkt.Data;

        MonoSingleton<DataManager>.instance.UpdateGiftNew(Data.nNewCnt);
    }

    //=============================================

    Action<pktMate_InfoAck> m_cbMateInfo;
    /// <summary>
    /// Mate info is requested with an empty packet; the reply goes to the callback without a
    /// success check.
    /// </summary>
    public void Request_MateInfo(Action<pktMate_InfoAck> callback)
    {
        m_cbMateInfo = callback;

        pktMate_InfoReq pkt = new pktMate_InfoReq();
        m_Parser.Emit("MateInfo", pkt);
    }

    public void OnAck_MateInfo(pAck<pktMate_InfoAck> pkt)
    {
        pktMate_InfoAck Data = pkt.Data;
        m_cbMateInfo(Data);
    }

    /// <summary>
    /// Places a mate bet of nBetChip chips on nCount.
    /// </summary>
    public void Send_MateBetReq(int nCount, int nBetChip, Action<bool> callback)
    {
        m_mapCallback["MateBet"] = callback;

        pktMate_BuyReq pkt = new pktMate_BuyReq();
        pkt.nMyBetChip = nBetChip;
        pkt.nMyCount = nCount;

        m_Parser.Emit("MateBet", pkt);
    }

    /// <summary>
    /// Success replaces the stored asset with the server's before the caller is answered.
    /// </summary>
    public void OnAck_MateBet(pAck<pktMate_BetAck> pkt)
    {
        if (pkt.bSuccess)
        {
            pktMate_BetAck Data = pkt.Data;
            MonoSingleton<DataManager>.instance.pAsset = Data.pAsset;
        }

        m_mapCallback["MateBet"](pkt.bSuccess);
    }

    /// <summary>
    /// Other players' mate bets go straight to the lobby's mate panel.
    /// </summary>
    public void OnBroad_MateBet(pAck<pktMate_BroadBet> pkt)
    {
        pktMate_BroadBet Data = pkt.Data;

        MonoSingleton<LobbyManager>.instance.m_MatePanel.OnBroadBuy(Data);
    }

    Action<pktMate_HistoryAck> m_cbMateHistory;
    /// <summary>
    /// Like the lotto history request, asks for a fixed 24 entries.
    /// </summary>
    public void Request_MateHistoryReq(Action<pktMate_HistoryAck> callback)
    {
        m_cbMateHistory = callback;

        pktMate_HistoryReq pkt = new pktMate_HistoryReq();
        pkt.nCount = 24;

        m_Parser.Emit("MateHistory", pkt);
    }

    public void OnAck_MateHistory(pAck<pktMate_HistoryAck> pkt)
    {
        pktMate_HistoryAck Data = pkt.Data;

        m_cbMateHistory(Data);
    }


    //====================================================================================================================================

    Action<pktNft_MintAck> m_cbGetQidMint;
    /// <summary>
    /// Starts minting an inventory item as an NFT, identified by its serial and item number; the QR
    /// data comes back in the reply.
    /// </summary>
    public void Request_Nft_Mint(pktItem pItem, Action<pktNft_MintAck> callback)
    {
        m_cbGetQidMint = callback;

        pktNft_MintReq pkt = new pktNft_MintReq();
        pkt.nSn = pItem.nSn;
        pkt.nItemNo = pItem.nItemNo;

        m_Parser.Emit("ItemMintQrStart", pkt);

        Debug.Log("- Request_Nft_Mint : " + JObject.FromObject(pkt));
    }

    /// <summary>
    /// The mint reply goes to the stored callback without a success check.
    /// </summary>
    public void OnAck_Nft_Mint(pAck<pktNft_MintAck> pkt)
    {
        Debug.Log("- OnAck_Nft_Mint");

        pktNft_MintAck Data = pkt.Data;
        m_cbGetQidMint(Data);
    }

    /// <summary>
    /// On success, the minted item leaves the local inventory and the chip count is replaced.
    /// </summary>
    void OnPacket_NftMint_Finish(pAck<pktNft_MintFinished> pkt)
    {
        pktNft_MintFinished Data = pkt.Data;

        if (pkt.bSuccess)
        {
            MonoSingleton<DataManager>.instance.RemoveItem(Data.nSn);

            MonoSingleton<DataManager>.instance.pAsset.nChip = Data.nMyChip;

            Debug.LogFormat("> OnPacket_NftMint Finished : {0}, {1}, {2}",
                Data.nSn,
                Data.nItemNo,
                MonoSingleton<DataManager>.instance.pAsset.nChip);

        }
        else
        {
            Debug.LogWarningFormat("> OnPacket_NftMint Finish Error : {0}", pkt.szError);
        }

        // The QR panel gets the finish payload in both cases.
        MonoSingleton<CommonManager>.instance.m_QrPanel.OnNft_MintFinish(Data);
    }

    //=============================================

    Action<string> m_cbGetQidRedeem;
    /// <summary>
    /// Starts redeeming an NFT. The item's serial is sent as the token id.
    /// </summary>
    public void Request_Nft_Redeem(pktItem pItem, Action<string> callback)
    {
        m_cbGetQidRedeem = callback;

        pktNft_RedeemReq pkt = new pktNft_RedeemReq();
        pkt.tokenId = pItem.nSn;

        m_Parser.Emit("ItemBurnQrStart", pkt);

        Debug.Log("- Request_Nft_Redeem : " + JObject.FromObject(pkt));
    }

    /// <summary>
    /// Failures are logged, and the callback still receives the token id from the reply as a
    /// string.
    /// </summary>
    public void OnAck_Nft_Redeem(pAck<pktNft_RedeemAck> pkt)
    {
        Debug.Log("- OnAck_Nft_Redeem");

        if (!pkt.bSuccess)
        {
            Debug.LogWarningFormat("### OnAck_Nft_Redeem Error : {0}", pkt.szError);
        }

        // 실패해도 공통처리
        m_cbGetQidRedeem(pkt.Data.tokenId.ToString());
    }

    /// <summary>
    /// On success, the item returned by the burn is added back through UpdateInven.
    /// </summary>
    void OnPacket_NftRedeem_Finish(pAck<pktNft_RedeemFinished> pkt)
    {
        Debug.Log("- OnPacket_NftRedeem_Finish");

        if (pkt.bSuccess)
        {
            pktNft_RedeemFinished Data = pkt.Data;

            MonoSingleton<DataManager>.instance.UpdateInven(Data.addItem);
        }
        else
        {
            Debug.LogWarningFormat("> OnPacket_NftRedeem Finish Error : {0}", pkt.szError);
        }

        // The QR panel is told the outcome either way.
        MonoSingleton<CommonManager>.instance.m_QrPanel.OnNft_RedeemFinish(pkt.bSuccess);
    }

    /// <summary>
    /// Buys nCount of item nItemNo; the reply carries the updated item and chip total.
    /// </summary>
    public void Request_ItemBuy(int nItemNo, int nCount, Action<bool> callback)
    {
        m_mapCallback["ItemBuy"] = callback;

        pktItemBuyReq pkt = new pktItemBuyReq();
        pkt.nItemNo = nItemNo;
        pkt.nCount = nCount;

        m_Parser.Emit("ItemBuy", pkt);
    }

    /// <summary>
    /// Success updates the item, the chip count and the lobby asset display before the caller hears
    /// back.
    /// </summary>
    public void OnAck_ItemBuy(pAck<pktItemBuyAck> pkt)
    {
        if (pkt.bSuccess)
        {
            MonoSingleton<DataManager>.instance.UpdateInven(pkt.Data.pItem);
            MonoSingleton<DataManager>.instance.pAsset.nChip = pkt.Data.nMyChip;
            MonoSingleton<LobbyManager>.instance.UpdateAsset();
        }

        m_mapCallback["ItemBuy"](pkt.bSuccess);
    }

    /// <summary>
    /// Uses an item by number. The reply payload is the item in its updated state.
    /// </summary>
    public void Request_ItemUse(int nItemNo, Action<bool> callback)
    {
        m_mapCallback["ItemUse"] = callback;

        pktItemUseReq pkt = new pktItemUseReq();
        pkt.nItemNo = nItemNo;

        m_Parser.Emit("ItemUse", pkt);
    }

    /// <summary>
    /// Only a successful reply is written into the inventory.
    /// </summary>
    public void OnAck_ItemUse(pAck<pktItem> pkt)
    {
        Debug.Log("- Ack Item Use");

        if (pkt.bSuccess)
        {
            MonoSingleton<DataManager>.instance.UpdateInven(pkt.Data);
        }

        m_mapCallback["ItemUse"](pkt.bSuccess);
    }

    //=============================================

    public void Request_ChiboxUnpack(int nItemNo, Action<bool> callback)
    {
        // Opening a chip box reuses the item-use request shape under its own event name.
        m_mapCallback["ChipboxUnpack"] = callback;

        pktItemUseReq pkt = new pktItemUseReq();
        pkt.nItemNo = nItemNo;

        m_Parser.Emit("ChipboxUnpack", pkt);
    }

    /// <summary>
    /// Success applies the changed item and the new chip total, then refreshes the lobby asset
    /// view.
    /// </summary>
    public void OnAck_ChiboxUnpack(pAck<pktChipboxUnpackAck> pkt)
    {
        pktChipboxUnpackAck Data = pkt.Data;

        if (pkt.bSuccess)
        {
            MonoSingleton<DataManager>.instance.UpdateInven(Data.pItem);
            MonoSingleton<DataManager>.instance.pAsset.nChip = Data.nMyChip;

            MonoSingleton<LobbyManager>.instance.UpdateAsset();
        }

        m_mapCallback["ChipboxUnpack"](pkt.bSuccess);
    }

    //=============================================

    public void Request_NftInven(Action<bool> callback)
    {
        // Fetches the player's NFT items with a bare request packet.
        m_mapCallback["UserNftItemList"] = callback;

        pktReq pkt = new pktReq();

        m_Parser.Emit("UserNftItemList", pkt);
    }

    public void OnAck_NftInven(pAck<pktItemNft> pkt)
    {
        pktItemNft Data = pkt.Data;

        // 아이템 최신업데이트 (NFT 만)
        var mintNftList = MonoSingleton<DataManager>.instance.mapInven.Where(x => x.Value.bNft).Select(x => x.Key).ToList();
        // The keys are copied into a list first, so entries can be removed without changing
        // mapInven while the query still enumerates it. Non-NFT entries stay.
        foreach (var nSn in mintNftList)
        {
            MonoSingleton<DataManager>.instance.mapInven.Remove(nSn);
        }

        // A null item array leaves the inventory with no NFT entries at all.
        if (Data.pItems != null)
        {
            foreach (var _pkt in Data.pItems)
            {
                // Each incoming item is flagged as NFT so that the next refresh removes it again;
                // Add expects no entry with that serial to remain after the removal above.
                _pkt.bNft = true;
                MonoSingleton<DataManager>.instance.mapInven.Add(_pkt.nSn, _pkt);
            }
        }

        // Called even when the reply failed, after the old NFT entries have already been removed.
        m_mapCallback["UserNftItemList"](pkt.bSuccess);
    }


    //=============================================

    public void Send_UserChat(string szMsg, int nType = 0)
    {
        // Sends a chat line under the player's nickname.
        pktUserChat pkt = new pktUserChat();
        pkt.szName = MonoSingleton<DataManager>.instance.USER_NICKNAME;
        pkt.szMsg = szMsg;
        pkt.eType = nType;
        // The type field packs the room id into its tens: with ROOM_ID 3 and nType 1 the server
        // receives 31.
        pkt.eType += MonoSingleton<Global>.instance.ROOM_ID * 10;

        m_Parser.Emit("Chat", pkt);
    }

    /// <summary>
    /// Incoming chat goes to the lobby chat window without a scene check.
    /// </summary>
    public void OnBroad_UserChat(pAck<pktUserChat> pkt)
    {
        Debug.Log("- OnBroad_UserChat");

        pktUserChat Data = pkt.Data;
        MonoSingleton<LobbyManager>.instance.m_ChatWindow.AddChat(Data);
    }

    //=============================================

    public void OnBroad_JackpotList(pAck<pktJackpotList> pkt)
    {
        // Jackpot list broadcasts reach the lobby only while the lobby scene is active.
        pktJackpotList Data = pkt.Data;

        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.OnJackpotList(Data);
        }
    }

    //=============================================

    Action<pktFriendListAck> m_cbFriendList;
    /// <summary>
    /// Requests the friend list; the reply also refreshes DataManager.mapFriends.
    /// </summary>
    public void Request_FriendList(Action<pktFriendListAck> callback)
    {
        m_cbFriendList = callback;

        pktFriendListReq pkt = new pktFriendListReq();

        m_Parser.Emit("FriendList", pkt);
    }

    public void OnAck_FriendList(pAck<pktFriendListAck> pkt)
    {
        var Data = pkt.Data;

        // A missing friend array is replaced with an empty one, so the loop below and the caller
        // see zero friends instead of null.
        if (Data != null && Data.pFriends == null)
        {
            Data.pFriends = new pktFriend[]{};
        }

        if (pkt.bSuccess)
        {
            // The map is rebuilt from scratch on success. Friends are keyed by name, so a repeated
            // name keeps the last entry.
            MonoSingleton<DataManager>.instance.mapFriends.Clear();
            foreach (var friend in Data.pFriends)
            {
                MonoSingleton<DataManager>.instance.mapFriends[friend.szName] = friend;
            }
        }

        // The caller gets the payload for both outcomes.
        m_cbFriendList(Data);
    }

    /// <summary>
    /// Searches for a player by name; only the success flag comes back.
    /// </summary>
    public void Request_SearchUser(string szName, Action<bool> callback)
    {
        m_mapCallback["SearchUser"] = callback;

        pktSearchUserReq pkt = new pktSearchUserReq();
        pkt.szName = szName;

        m_Parser.Emit("SearchUser", pkt);
    }

    /// <summary>
    /// The server's error text goes to the status bar, then the caller gets false.
    /// </summary>
    public void OnAck_SearchUser(pAck<object> pkt)
    {
        if (!pkt.bSuccess)
        {
            MonoSingleton<MsgBox>.instance.Admin_ShowStatusBar(pkt.szError);
        }

        m_mapCallback["SearchUser"](pkt.bSuccess);
    }

    public void Request_SendChip(string szName, int nChip, Action<string> callback)
    {
        // Stored in the string map because the reply reports its outcome as error text rather than
        // a flag.
        m_mapCbString["SendChip"] = callback;

        pktSendChipReq pkt = new pktSendChipReq();
        pkt.nChip = nChip;
        pkt.szName = szName;

        m_Parser.Emit("SendChip", pkt);
    }

    /// <summary>
    /// The chip count is replaced and the lobby refreshed before the outcome is checked. The
    /// callback receives szError, so the caller decides from that text whether the transfer went
    /// through.
    /// </summary>
    public void OnAck_SendChip(pAck<pktSendChipAck> pkt)
    {
        pktSendChipAck Data = pkt.Data;

        MonoSingleton<DataManager>.instance.pAsset.nChip = Data.nMyChip;
        MonoSingleton<LobbyManager>.instance.UpdateAsset();

        m_mapCbString["SendChip"](pkt.szError);
    }


    /// <summary>
    /// Fetches the 20 most recent chip transfers.
    /// </summary>
    public void Request_SendChipLog(Action<bool> callback)
    {
        m_mapCallback["SendChipLog"] = callback;

        pktSendChipLogReq pkt = new pktSendChipLogReq();
        pkt.nCount = 20;

        m_Parser.Emit("SendChipLog", pkt);
    }

    public void OnAck_SendChipLog(pAck<pktSendChipLogAck> pkt)
    {
        pktSendChipLogAck Data = pkt.Data;

        if (pkt.bSuccess)
        {
            // A missing log array becomes an empty list, so readers of m_pSendChipList never see
            // null after a successful reply.
            MonoSingleton<DataManager>.instance.m_pSendChipList = Data.pLogs?.ToList() ?? new List<pktSendChip>();
        }

        m_mapCallback["SendChipLog"](pkt.bSuccess);
    }



    //=============================================

    // 럭키샷
    public void OnBroad_LuckyAnnounce(pAck<pktLucky_BroadAnnounce> pkt)
    {
        // The lucky shot announcement reaches the lobby only in the lobby scene.
        pktLucky_BroadAnnounce Data = pkt.Data;

        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.OnLuckyAnnounce(Data);
        }
    }

    /// <summary>
    /// Fire-and-forget: the result comes to everyone as a BroadLuckyResult broadcast.
    /// </summary>
    public void Send_LuckyShot()
    {
        pktLucky_Shot pkt = new pktLucky_Shot();

        m_Parser.Emit("LuckyShot", pkt);
    }

    /// <summary>
    /// Lucky shot results are shown only in the lobby scene.
    /// </summary>
    public void OnBroad_LuckyResult(pAck<pktLucky_BroadResult> pkt)
    {
        pktLucky_BroadResult Data = pkt.Data;

        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.OnLuckyReslut(Data);
        }
    }

    //----------------------------------------------------------------------------------------

    public void OnBroad_Notice(string strPkt)
    {
        // Receives raw JSON instead of a typed pAck and unwraps the pktPack data itself; the
        // notice is shown only in the lobby scene.
        pktNotice Data = JsonConvert.DeserializeObject<pktPack<pktNotice>>(strPkt).data;

        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.m_NoticePanel.AddNotice(Data.szMsg);
        }
    }

    /// <summary>
    /// Sends a client-side trace message to the server; no reply is expected.
    /// </summary>
    public void Send_TraceClient(string szMsg, int nType = 0)
    {
        pktTraceClient pkt = new pktTraceClient();
        pkt.szMsg = szMsg;
        pkt.nType = nType;

        m_Parser.Emit("TraceClient", pkt);
    }

    public void OnPacket_ServerAdminInfo(string strPkt)
    {
        // Unwraps the server info from raw JSON the same way as notices, but hands it to the lobby
        // with no scene check.
        pktServer_Info Data = JsonConvert.DeserializeObject<pktPack<pktServer_Info>>(strPkt).data;

        MonoSingleton<LobbyManager>.instance.UpdateServerAdminInfo(Data);
    }

    /// <summary>
    /// The server ends the session. The client marks the kickout, closes its own socket, and exits
    /// once the user confirms the dialog.
    /// </summary>
    public void OnPacket_KickOut(pAck<pktKickOut> pkt)
    {
        Debug.Log("- KickOut");

        // 서버에서 끊어주는데 혹시모를 여분의 처리
        MonoSingleton<Global>.instance.IS_KICKOUT = true;

        Close();

        // The dialog prefixes the server's message with a "< Kick out>" line.
        MonoSingleton<MsgBox>.instance.Admin_DialogOk(string.Format("< Kick out>\n{0}", pkt.Data.szMsg), (bool bSuccess) =>
        {
            MonoSingleton<CommonManager>.instance.Exit();
        });
    }

    /// <summary>
    /// Sends a free-text admin command and logs its JSON form first.
    /// </summary>
    public void Request_AdminCheat(string szCheat, Action<bool> callback)
    {
        m_mapCallback["AdminCheat"] =callback;

        pktAdminCheatReq pkt = new pktAdminCheatReq();
        pkt.szCheat = szCheat;

        Debug.Log("- Admin Cheat Req : " + JsonUtility.ToJson(pkt));

        m_Parser.Emit("AdminCheat", pkt);
    }

    public void OnAck_AdminCheat(pAck<pktAdminCheat2Ack> pkt)
    {
        pktAdminCheat2Ack Data = pkt.Data;

        if (pkt.bSuccess)
        {
            // A result containing "FreeUser" exits the app right away.
            if (Data.szResult.Contains("FreeUser"))
            {
                MonoSingleton<CommonManager>.instance.Exit();
            }
            Debug.Log(JsonUtility.ToJson(Data));
        }
        else
        {
            MonoSingleton<LobbyManager>.instance.m_ChatWindow.AddSystemMsg(pkt.szError);
        }

        // The result text goes to the chat window in both cases, after any error text.
        MonoSingleton<LobbyManager>.instance.m_ChatWindow.AddSystemMsg(Data.szResult);

        m_mapCallback["AdminCheat"](pkt.bSuccess);
    }

    /// <summary>
    /// Closes the socket directly through the parser, without the null check that Close performs.
    /// </summary>
    public void AdminDisconnect()
    {
        m_Parser.m_webSocket.Close();
    }

    /////////////////////////////////////////////////////////////////////////////
}
