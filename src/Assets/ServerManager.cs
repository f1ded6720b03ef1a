/*
 * Emulates a game server inside the client: JSON request strings are routed by their "Cmd" field
 * to handlers, and each reply is serialized into a Cmd/data/Error envelope and fed back into the
 * WebSocketManager parser as if it had arrived from the network. Update runs a state machine over
 * PlayStatusType that runs only while Global.instance.IS_EMUL_SERVER is true. From T_Ready it
 * either starts a lotto or ranking announcement when that timer has passed, or opens a betting
 * window, rolls three dice when the window closes, settles bets and returns to T_Ready after a
 * display delay. Net betting results feed the ranker's server profit and the lost-chip gifts, and
 * lotto and ranker winnings for the local player become gift entries that the client claims later.
 * All state is kept in dictionaries keyed by session id, with szSID standing for the local player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ServerManager : MonoBehaviour
{
    /// <summary>
    /// Session id of the local player. BroadPacket delivers only to this key, and every gift is
    /// recorded under it.
    /// </summary>
    const string szSID = "User_1";
    public UILabel labelStatus;
    public UILabel labelTotalBet;
    public UILabel labelLostChip;

    /// <summary>
    /// Current phase, read on every Update frame. Start sets it to T_Ready after a short delay,
    /// which lets the betting cycle begin.
    /// </summary>
    public PlayStatusType m_eStatus { get; set; }
    /// <summary>
    /// Length of the betting window in seconds, counted from the moment T_Ready opens a round.
    /// </summary>
    public int DURATION_SEC_BETTING = 10;
    /// <summary>
    /// Minutes between lotto draws. The first draw uses a short fixed delay instead when the value
    /// is 1 or less.
    /// </summary>
    public int CYCLE_MIN_LOTTO = 1;
    public int CYCLE_MIN_RANKER = 3;

    #region Betting
    /// <summary>
    /// Countdown in seconds for the display phases S_Lotto, S_Ranking and S_Result. It is reduced
    /// by Time.deltaTime each frame and ends the phase at zero or below.
    /// </summary>
    protected float m_ActionTime;
    /// <summary>
    /// Chips per block summed over all users. UpdateTotalBet rebuilds it from m_mapUserBet rather
    /// than updating it incrementally.
    /// </summary>
    Dictionary<int, int> m_mapBlockBet = new Dictionary<int, int>();
    /// <summary>
    /// Bets of the current round: session id to (block number to chips). Emptied at settlement.
    /// </summary>
    Dictionary<string, Dictionary<int, int>> m_mapUserBet = new Dictionary<string, Dictionary<int, int>>();
    /// <summary>
    /// The three dice of the last roll, each from 1 to 6.
    /// </summary>
    int[] m_nDices = new int[3];
    /// <summary>
    /// Account record. nTotalBetChip holds chips committed in the current round, which are not yet
    /// taken from nChip. nLostChip holds net losses gathered until the next lotto draw ends.
    /// </summary>
    public class cUser
    {
        public string szNickname;
        public int nTotalBetChip;
        public int nLostChip;
        public int nLottoCnt;
        public int nTotalBetCnt;
        public pktAsset myAsset = new pktAsset();  // addr gps chip, mine ...

        public cUser(string szSid)
        {
            myAsset.nChip = INIT_CHIP;
            myAsset.nMine = INIT_MILEAGE;
            szNickname = szSid;
        }

        // 베팅 가능 칩
        public int GetUsableChip()
        {
            // Chips still free to bet. Bets only reserve chips here and are settled into nChip
            // later; for example 10000 chips with 300 bet gives 9700.
            return myAsset.nChip - nTotalBetChip;
        }
    }
    /// <summary>
    /// Every emulated account keyed by session id. m_mapUser below holds only the accounts
    /// currently in the room, and that is the map BroadPacket walks.
    /// </summary>
    Dictionary<string, cUser> m_mapDbUser = new Dictionary<string, cUser>();
    Dictionary<string, cUser> m_mapUser = new Dictionary<string, cUser>();
    /// <summary>
    /// The moment the betting window closes: it is set to now plus DURATION_SEC_BETTING. GotoRoom
    /// reports the seconds left until this time.
    /// </summary>
    DateTime m_dtBettingStart;
    /// <summary>
    /// Blocks that won on the last roll, filled by CalcAnswerList and read by CalcUserPrize.
    /// </summary>
    List<int> m_AnswerBlockList = new List<int>();
    readonly int TIME_DICE_SHOW = 7;
    /// <summary>
    /// Converts the mine price to chips for lotto tickets, and chips back to mine for lost-chip
    /// gifts. At 1 both prices are equal.
    /// </summary>
    float RATIO_MINE_TO_CHIP = 1;
    #endregion
    void Awake()
    {
        // Awake runs before Start, so these accounts exist before the emulated lotto buys that
        // Start schedules.
        m_mapDbUser[szSID] = new cUser(szSID);
        m_mapDbUser["User_2"] = new cUser("User_2");
        m_mapDbUser["User_3"] = new cUser("User_3");

        // emul data
        m_LottoUI.labelWins.text = "----";
    }

    void Start()
    {
        // The delayed switch to T_Ready is what lets the first betting round open.
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            m_eStatus = PlayStatusType.T_Ready;
        }, 0.1f);

        // The first draw comes early: a cycle of 1 gives 5 seconds, while a cycle of 2 gives 120.
        // Later draws are rescheduled with AddMinutes in Update.
        m_dtLotto = DateTime.Now.AddSeconds(CYCLE_MIN_LOTTO <= 1 ? 5 : CYCLE_MIN_LOTTO * 60);
        // The same rule applies to the ranker: a cycle of 3 minutes or less makes the first
        // announcement 15 seconds after start.
        m_dtRanker = DateTime.Now.AddSeconds(CYCLE_MIN_RANKER <= 3 ? 15 : CYCLE_MIN_RANKER * 60);

        // 로또 구매 자동 dummy
        Emul_LottoBuys();
        Emul_Gift();

        Emul_Rank();

        UpdateRankerUI();
    }

    /// <summary>
    /// The checks run in priority order. Announcements start only from T_Ready, so they never
    /// interrupt a betting round. A running announcement phase returns before betting logic, so no
    /// round opens during it.
    /// </summary>
    void Update()
    {
        if (Global.instance.IS_EMUL_SERVER == false)
            return;

        // If lotto and ranker are both due, the lotto runs first. When its phase returns to
        // T_Ready, the next frame reaches the ranker check before Update_Betting.
        if (m_eStatus == PlayStatusType.T_Ready && DateTime.Now > m_dtLotto)
        {
            m_eStatus = PlayStatusType.S_Lotto;
            m_ActionTime = TIME_LOTTO_SHOW;
            // The next draw is scheduled a full cycle from now, not from the previous due time.
            m_dtLotto = DateTime.Now.AddMinutes(CYCLE_MIN_LOTTO);
            LottoAnnounce();
            return;
        }

        if (m_eStatus == PlayStatusType.T_Ready && DateTime.Now > m_dtRanker)
        {
            m_eStatus = PlayStatusType.S_Ranking;
            m_ActionTime = TIME_RANKER_SHOW;
            m_dtRanker = DateTime.Now.AddMinutes(CYCLE_MIN_RANKER);
            RankerAnnounce();
            return;
        }

        // lotto time 종료
        if (m_eStatus == PlayStatusType.S_Lotto)
        {
            m_ActionTime -= Time.deltaTime;
            if (m_ActionTime <= 0)
            {
                // 추첨하고 잃은 칩 돌려준다.
                GiveUserLostChipGift();
                m_eStatus = PlayStatusType.T_Ready;
            }
            return;
        }
        else if (m_eStatus == PlayStatusType.S_Ranking)
        {
            m_ActionTime -= Time.deltaTime;
            if (m_ActionTime <= 0)
            {
                m_eStatus = PlayStatusType.T_Ready;
            }
            return;
        }

        // Reached only when no announcement started this frame and no announcement phase is
        // running.
        Update_Betting();
    }

    #region Packet
    /// <summary>
    /// Replies with an empty acknowledgement; the request content is not read.
    /// </summary>
    public void OnPacket_TodayInfo(pktTodayInfoReq pkt)
    {
        pktTodayInfoAck ack = new pktTodayInfoAck();
        string msgPack = Packing("TodayInfo", ack);
        MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
    }

    /// <summary>
    /// Puts the local account into the room and returns its assets, one room, its lotto tickets for
    /// the current round and two empty live-rank entries.
    /// </summary>
    public void OnPacket_Login_Token(pktLoginTokenReq pkt)
    {
        m_mapUser[szSID] = m_mapDbUser[szSID];

        pktLoginAck ack = new pktLoginAck();
        ack.szNickname = m_mapDbUser[szSID].szNickname;
        ack.pAsset = m_mapDbUser[szSID].myAsset;
        ack.pRooms = new pktRoomInfo[1];
        ack.pRooms[0] = new pktRoomInfo();
        ack.pRooms[0].nMaxUser = 10;
        ack.pRooms[0].eType = RoomType.Min_1_10_100;
        ack.szLottosList = new List<string>();
        // Tickets are matched by nickname. InitLotto clears the list after each draw, so only
        // tickets of the round not yet drawn are returned.
        foreach (cLottoPaper paper in m_LottoPaperList)
        {
            if (paper.szNickname == ack.szNickname)
                ack.szLottosList.Add(paper.szLottoNumber);
        }

        // 실시간운세 목록
        ack.pRankLives = new pktRankLive[2];
        ack.pRankLives[0] = new pktRankLive();
        ack.pRankLives[1] = new pktRankLive();

        string msgPack = Packing("LoginToken", ack);
        MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
    }

    /// <summary>
    /// Replies with two default rooms; the request is not read.
    /// </summary>
    public void OnPacket_RoomInfo(pktRoomDataReq pkt)
    {
        pktRoomDataAck ack = new pktRoomDataAck();
        ack.pRooms = new pktRoom[2];
        for (int i = 0; i < 2; i++)
        {
            ack.pRooms[i] = new pktRoom();
            ack.pRooms[i].pInfo = new pktRoomInfo();
        }

        string msgPack = Packing("RoomInfo", ack);
        MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
    }

    /// <summary>
    /// Entering a room also registers the local account in m_mapUser, which is what makes
    /// broadcasts reach it.
    /// </summary>
    public void OnPacket_GotoRoom(pktGotoRoomReq pkt)
    {
        m_mapUser[szSID] = m_mapDbUser[szSID];
        pktGotoRoomAck ack = new pktGotoRoomAck();
        // Seconds left in the betting window; the value is negative once the window has closed.
        ack.nSecondToBet = (int)(m_dtBettingStart - DateTime.Now).TotalSeconds;
        ack.eStatus = m_eStatus;
        // Current per-block totals, as last rebuilt by UpdateTotalBet.
        foreach (var pair in m_mapBlockBet)
        {
            pktBlockBet bet = new pktBlockBet();
            bet.nBlockNo = pair.Key;
            bet.nBetChip = pair.Value;
            ack.TotalBet.Add(bet);
        }

        // Number of the local player's gifts not yet claimed.
        ack.nGiftNewCnt = m_mapGift.Where(x => x.Value.szNickname == szSID).Where(x => x.Value.pGift.bReceived == false).Count();

        ack.pRankerInfo = GetRankerInfo();
        ack.pLottoInfo = GetLottoInfo();

        string msgPack = Packing("GotoRoom", ack);
        MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
    }

    public void OnPacket_LeaveRoom(pktLeaveRoom pkt)
    {
        // Leaving only removes the account from the room, so broadcasts stop reaching it. The
        // account and its chips stay in m_mapDbUser.
        m_mapUser.Remove(szSID);
    }

    /// <summary>
    /// Calls func at most once, because dictionary keys are unique. It calls func only when the
    /// local player is in m_mapUser, so a broadcast is dropped while that player is out of the
    /// room.
    /// </summary>
    void BroadPacket(Action<string> func, string strPkt)
    {
        foreach (var pair in m_mapUser)
        {
            if (pair.Key == szSID)
            {
                func(strPkt);
            }
        }
    }

    /// <summary>
    /// Reads the "Cmd" field first, then deserializes the whole message again as pktPack of the
    /// matching request type and takes its data. Unknown commands are only logged.
    /// </summary>
    public void Parse(string msgPack)
    {
        JObject json = JObject.Parse(msgPack);
        string szCmd = (string)json["Cmd"];
        switch (szCmd)
        {
            case "LoginToken":
                {
                    pktLoginTokenReq pkt = JsonConvert.DeserializeObject<pktPack<pktLoginTokenReq>>(msgPack).data;
                    OnPacket_Login_Token(pkt);
                    break;
                }
            case "TodayInfo":
                {
                    pktTodayInfoReq pkt = JsonConvert.DeserializeObject<pktPack<pktTodayInfoReq>>(msgPack).data;
                    OnPacket_TodayInfo(pkt);
                    break;
                }
            case "RoomInfo":
                {
                    pktRoomDataReq pkt = JsonConvert.DeserializeObject<pktPack<pktRoomDataReq>>(msgPack).data;
                    OnPacket_RoomInfo(pkt);
                    break;
                }
            case "GotoRoom":
                {
                    pktGotoRoomReq pkt = JsonConvert.DeserializeObject<pktPack<pktGotoRoomReq>>(msgPack).data;
                    OnPacket_GotoRoom(pkt);
                    break;
                }
            case "LeaveRoom":
                {
                    pktLeaveRoom pkt = JsonConvert.DeserializeObject<pktPack<pktLeaveRoom>>(msgPack).data;
                    OnPacket_LeaveRoom(pkt);
                    break;
                }
            case "BlockBet":
                {
                    pktBettingReq pkt = JsonConvert.DeserializeObject<pktPack<pktBettingReq>>(msgPack).data;
                    OnPacket_Betting(pkt);
                    break;
                }
            case "Chat":
                {
                    pktUserChat pkt = JsonConvert.DeserializeObject<pktPack<pktUserChat>>(msgPack).data;
                    OnPacket_UserChat(pkt);
                    break;
                }
            case "RankList":
                {
                    pktRankerReq pkt = JsonConvert.DeserializeObject<pktPack<pktRankerReq>>(msgPack).data;
                    OnPacket_RankList(pkt);
                    break;
                }
            case "LottoBuy":
                {
                    pktLotto_BuyReq pkt = JsonConvert.DeserializeObject<pktPack<pktLotto_BuyReq>>(msgPack).data;
                    // Purchases arriving through Parse are always made for the local player's
                    // session id.
                    OnPacket_LottoBuy(pkt, szSID);
                    break;
                }
            case "LottoHistory":
                {
                    pktLotto_HistoryReq pkt = JsonConvert.DeserializeObject<pktPack<pktLotto_HistoryReq>>(msgPack).data;
                    OnPacket_LottoHistory(pkt);
                    break;
                }
            case "GiftList":
                {
                    pktGift_ListReq pkt = JsonConvert.DeserializeObject<pktPack<pktGift_ListReq>>(msgPack).data;
                    OnPacket_GiftList(pkt);
                    break;
                }
            case "GiftReceive":
                {
                    pktGift_ReceiveReq pkt = JsonConvert.DeserializeObject<pktPack<pktGift_ReceiveReq>>(msgPack).data;
                    OnPacket_GiftReceive(pkt);
                    break;
                }
            default:
                Debug.LogWarningFormat("$ Parse Error : {0}", szCmd);
                break;
        }
    }

    /// <summary>
    /// Wraps data in pktPack without a command name.
    /// </summary>
    private string Packing<T>(T data)
    {
        pktPack<T> pack = new pktPack<T>();
        pack.data = data;
        return JsonConvert.SerializeObject(pack);
    }

    /// <summary>
    /// The anonymous type's property names become the JSON keys Cmd, data and Error, and Error is
    /// always empty on success.
    /// </summary>
    private string Packing<T>(string strCmd, T data)
    {
        var pkt = new { Cmd = strCmd, data = data, Error = "" };
        return JsonConvert.SerializeObject(pkt);
    }

    /// <summary>
    /// Error envelopes carry no data field. Two known codes get readable text, and any other code
    /// is sent as "Error" followed by its number.
    /// </summary>
    string ErrorPacking(string strCmd, int nError)
    {
        string strError = nError == ReturnCode.Insufficient_Chip ? "Insufficient Chip"
            : nError == ReturnCode.GiftEmptyError ? "Gift Empty"
            : $"Error {nError}";

        var pkt = new { Cmd = strCmd, Error = strError };
        return JsonConvert.SerializeObject(pkt);
    }

    public void OnPacket_UserChat(pktUserChat pkt)
    {
        // Chat is echoed back as a BroadChat broadcast, so it reaches the sender only while that
        // player is in the room.
        string msgPack = Packing("BroadChat", pkt);
        BroadPacket(MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived, msgPack);
    }
    #endregion
    #region Betting

    /// <summary>
    /// Phases: T_Ready opens a round, S_Bet_Prolog counts down the window and rolls the dice, and
    /// S_Result waits out the display. The Stop phase matches no branch, so nothing happens until
    /// OnPacket_AdminPlay clears it.
    /// </summary>
    private void Update_Betting()
    {
        if (m_eStatus == PlayStatusType.T_Ready)
        {
            // A pending stop takes effect only between rounds, never in the middle of a betting
            // window.
            if (m_bStopCmd)
            {
                // Stop는 Admin인 없으면 배팅 시작. Play 패킷 받으면 Stop해제. 
                m_eStatus = PlayStatusType.Stop;
                labelStatus.text = string.Format("Staus : {0}", m_eStatus);
                return;
            }

            // m_mapUserBet was emptied at the last settlement, so this rebuild zeroes the block
            // totals and the Bet label for the new round.
            UpdateTotalBet();

            foreach (var pair in m_mapUserBet)
            {
                pair.Value.Clear();
            }
            m_dtBettingStart = DateTime.Now.AddSeconds(DURATION_SEC_BETTING);
            m_eStatus = PlayStatusType.S_Bet_Prolog;

            pktBroadPlayBet pkt = new pktBroadPlayBet();
            pkt.nSecondToBet = DURATION_SEC_BETTING;
            string msgPack = Packing("BroadTimeBet", pkt);
            BroadPacket(MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived, msgPack);
            return;
        }
        else if (m_eStatus == PlayStatusType.S_Bet_Prolog)
        {
            // Integer truncation plus one rounds the display up: 4.3 seconds left shows 5, and 0.5
            // seconds shows 1.
            int nSecond = (int)(m_dtBettingStart - DateTime.Now).TotalSeconds;
            labelStatus.text = string.Format("{0}초", nSecond + 1);
            // ResultDice sets S_Result itself, so the display timer is armed right after it.
            if (DateTime.Now > m_dtBettingStart)
            {
                // 주사위를 랜덤으로 굴린다.
                ResultDice();
                m_ActionTime = TIME_DICE_SHOW;
            }
        }
        else if (m_eStatus == PlayStatusType.S_Result)
        {
            // When the timer ends, T_Ready makes the next frame open a new round unless an
            // announcement is due.
            m_ActionTime -= Time.deltaTime;
            if (m_ActionTime <= 0)
            {
                m_eStatus = PlayStatusType.T_Ready;
            }
        }
    }

    /// <summary>
    /// Accepts a bet only during S_Bet_Prolog. nAddChip adds to one block, and a negative nAddChip
    /// clears that block. Returns false when the phase is wrong or the addition exceeds the usable
    /// chips.
    /// </summary>
    bool UserBet(string szSid, int nBlock, int nAddChip)
    {
        if (m_eStatus != PlayStatusType.S_Bet_Prolog)
            return false;

        if (m_mapUserBet.ContainsKey(szSid) == false)
        {
            m_mapUserBet.Add(szSid, new Dictionary<int, int>());
        }

        // The session id must exist in m_mapDbUser, or the indexer throws KeyNotFoundException.
        cUser user = m_mapDbUser[szSid];
        // Only the added amount is compared with the free chips, so a negative amount, which
        // clears a block, always passes.
        if (nAddChip > user.GetUsableChip()) // 전체 칩이 배팅 칩 보다 부족하면 return false
            return false;

        var dictBlockChip = m_mapUserBet[szSid];
        // A negative amount sets the block to zero instead of subtracting: 50 chips on block 21
        // followed by -1 leaves 0 on block 21.
        if (nAddChip < 0)
            dictBlockChip[nBlock] = 0;
        else if (dictBlockChip.ContainsKey(nBlock) == false)
            dictBlockChip.Add(nBlock, nAddChip);
        else
            dictBlockChip[nBlock] += nAddChip;

        // The total is recomputed from all of the user's blocks, so clearing a block frees its
        // chips. For example, 50 on block 21 and 30 on block 13 give 80, leaving 9920 of 10000
        // usable.
        user.nTotalBetChip = dictBlockChip.Sum(x => x.Value);

        // While a stop is pending, the bet is recorded but the totals are not rebuilt and nothing
        // is broadcast.
        if (m_bStopCmd)
            return true;

        UpdateTotalBet();
        pktBroadBetting brBetting = new pktBroadBetting();
        brBetting.nBlockNo = nBlock;
        // The rebuild just above includes this block even when its value is zero, so the lookup
        // finds it.
        brBetting.nBlockBet = m_mapBlockBet[nBlock];
        brBetting.nAddBet = nAddChip;
        brBetting.nTotalBet = (int)m_fTotalBet;
        brBetting.szName = user.szNickname;
        // The broadcast is flattened into one comma-joined string in this order: name, block,
        // added chips, block total, grand total, bet user count.
        string msgPack = Packing("BroadBlockBet", new pktBroadBlockBet { szBet = string.Join(",", brBetting.szName, brBetting.nBlockNo, brBetting.nAddBet, brBetting.nBlockBet, brBetting.nTotalBet, brBetting.nBetUserCnt) });
        BroadPacket(MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived, msgPack);
        return true;
    }

    double m_fTotalBet;
    /// <summary>
    /// Rebuilds per-block totals from scratch by summing every user's bet on each block, then
    /// refreshes the grand total and its label.
    /// </summary>
    void UpdateTotalBet()
    {
        m_mapBlockBet.Clear();
        foreach (var usr in m_mapUserBet)
        {
            foreach (var pair in usr.Value)
            {
                if (m_mapBlockBet.ContainsKey(pair.Key))
                    m_mapBlockBet[pair.Key] += pair.Value;
                else
                    m_mapBlockBet[pair.Key] = pair.Value;
            }
        }

        m_fTotalBet = m_mapBlockBet.Sum(x => x.Value);
        labelTotalBet.text = "Bet : " + m_fTotalBet;
    }

    public void OnPacket_Betting(pktBettingReq pkt)
    {
        bool success = UserBet(szSID, pkt.nBlockNo, pkt.nBetChip);
        // send packet
        {
            pktBettingAck ack = new pktBettingAck();
            ack.nBlockNo = pkt.nBlockNo;
            // A successful bet guarantees that both dictionary entries exist. On failure -1 is
            // sent instead of a block amount.
            ack.nMyBlockBet = success ? m_mapUserBet[szSID][pkt.nBlockNo] : -1;
            // The total and free chips are sent whether or not the bet succeeded, so the client
            // always receives the account's current figures.
            ack.nMyTotalBet = m_mapDbUser[szSID].nTotalBetChip;
            ack.nMyChip = m_mapDbUser[szSID].GetUsableChip(); // 전체 Chip - 배팅한 Chip

            string msgPack = Packing("BlockBet", ack);
            MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
        }
    }

    /// <summary>
    /// Order matters: roll, find the winning blocks, enter S_Result, broadcast the dice, then
    /// settle. The dice packet therefore reaches the client before its UserResult.
    /// </summary>
    void ResultDice()
    {
        // Unity's integer Random.Range excludes its upper bound, giving values from 1 to 6.
        for (int i = 0; i < 3; i++)
            m_nDices[i] = UnityEngine.Random.Range(1, 7);

        CalcAnswerList();

        m_eStatus = PlayStatusType.S_Result;

        pktBroadPlayDice pktDice = new pktBroadPlayDice();
        pktDice.blocks = m_AnswerBlockList;
        // CopyTo needs pktDice.nDices to be an existing array with at least three elements.
        m_nDices.CopyTo(pktDice.nDices, 0);
        pktDice.szDiceRand = "300,3,18,7";

        string msgPack = Packing("BroadTimeDice", pktDice);
        BroadPacket(MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived, msgPack);

        CalcUsersPrize();
    }

    /// <summary>
    /// The tens digit of a block number selects the rule and nValue comes from the block table. For
    /// example, block 11 is type 1, 25 is type 2 and 43 is type 4.
    /// </summary>
    void CalcAnswerList()
    {
        labelStatus.text = string.Format("주사위 : {0}, {1}, {2}", m_nDices[0], m_nDices[1], m_nDices[2]);
        m_AnswerBlockList.Clear();
        int nSum = m_nDices[0] + m_nDices[1] + m_nDices[2];
        foreach (var pair in MonoSingleton<TableManager>.instance.m_mapBlock)
        {
            int nValue = pair.Value.nValue;
            int nBlockNo = pair.Value.nNo;
            int nBlockType = nBlockNo / 10;
            if (nBlockType == 1)
            {
                if (nBlockNo == 11)
                {
                    // Sum at or below nValue, excluding triples: the inequality test fails only
                    // when all three dice are equal, so 2,2,2 never wins here.
                    if (nSum <= nValue && (m_nDices[0] != m_nDices[1] || m_nDices[0] != m_nDices[2]))
                        m_AnswerBlockList.Add(nBlockNo);
                }
                else if (nBlockNo == 12)
                {
                    // Sum at or above nValue, with triples excluded in the same way.
                    if (nSum >= nValue && (m_nDices[0] != m_nDices[1] || m_nDices[0] != m_nDices[2]))
                        m_AnswerBlockList.Add(nBlockNo);
                }
                else if (nBlockNo == 13)
                {
                    // All three dice odd; block 14 below requires all three even.
                    if (m_nDices[0] % 2 == 1 && m_nDices[1] % 2 == 1 && m_nDices[2] % 2 == 1)
                        m_AnswerBlockList.Add(nBlockNo);
                }
                else if (nBlockNo == 14)
                {
                    if (m_nDices[0] % 2 == 0 && m_nDices[1] % 2 == 0 && m_nDices[2] % 2 == 0)
                        m_AnswerBlockList.Add(nBlockNo);
                }
                else if (nBlockNo == 15)
                {
                    // At least one matching pair; a triple also counts.
                    if (m_nDices[0] == m_nDices[1] || m_nDices[1] == m_nDices[2] || m_nDices[2] == m_nDices[0])
                        m_AnswerBlockList.Add(nBlockNo);
                }
                else if (nBlockNo == 16)
                {
                    if (m_nDices[0] == m_nDices[1] && m_nDices[0] == m_nDices[2])
                        m_AnswerBlockList.Add(nBlockNo);
                }
                else if (nBlockNo == 17)
                {
                    // A straight, checked after sorting: 4,2,3 becomes 2,3,4 and wins.
                    List<int> sortedDices = m_nDices.ToList();
                    sortedDices.Sort();
                    if (sortedDices[0] + 1 == sortedDices[1] && sortedDices[1] + 1 == sortedDices[2])
                        m_AnswerBlockList.Add(nBlockNo);
                }
                // Type-1 block numbers outside 11 to 17 never win, and the continue skips the
                // other rule types.
                continue;
            }
            else if (nBlockType == 2 || nBlockType == 3)
            {
                // Exact sum: 3+5+6 = 14 wins the type 2 or 3 block whose nValue is 14.
                if (nSum == nValue)
                    m_AnswerBlockList.Add(nBlockNo);
            }
            else if (nBlockType == 4)
            {
                // At least two dice show nValue, so a triple of nValue also wins.
                if ((m_nDices[0] == nValue && m_nDices[1] == nValue) ||
                    (m_nDices[1] == nValue && m_nDices[2] == nValue) ||
                    (m_nDices[2] == nValue && m_nDices[0] == nValue))
                    m_AnswerBlockList.Add(nBlockNo);
            }
            else if (nBlockType == 5)
            {
                if (m_nDices[0] == nValue && m_nDices[1] == nValue && m_nDices[2] == nValue)
                    m_AnswerBlockList.Add(nBlockNo);
            }
        }
    }

    /// <summary>
    /// Settles each bettor with net = prize - committed chips. For example, 100 bet with no win
    /// gives -100: nLostChip rises by 100, nChip falls by 100 and server profit rises by 100. A 100
    /// bet paying 300 gives +200 and moves each of these the other way.
    /// </summary>
    void CalcUsersPrize()
    {
        foreach (var usr in m_mapUserBet)
        {
            cUser user = m_mapDbUser[usr.Key];
            double fPrizeAmount = CalcUserPrize(usr.Key, usr.Value);
            double lost = fPrizeAmount - user.nTotalBetChip;
            // AddProfitForRanker subtracts its argument, so a player's loss adds to server profit.
            AddProfitForRanker((float)lost);

            // nLostChip falls on wins and can go negative; GiveUserLostChipGift acts only on
            // positive values.
            user.nLostChip -= (int)lost;
            user.myAsset.nChip += (int)lost;
            // Chips are now settled into nChip, so the reservation is released.
            user.nTotalBetChip = 0;
            if (usr.Key == szSID)
            {
                labelLostChip.text = string.Format("Lost : {0}", user.nLostChip);
                pktUserResult pktui = new pktUserResult();
                pktui.nMyChip = user.myAsset.nChip;
                pktui.nPrizeChip = (int)fPrizeAmount;
                pktui.pRankLives = new pktRankLive[2];
                pktui.pRankLives[0] = new pktRankLive();
                pktui.pRankLives[1] = new pktRankLive();

                string msgPack = Packing("UserResult", pktui);
                MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
            }
            usr.Value.Clear();
        }
        m_mapUserBet.Clear();
    }

    /// <summary>
    /// For each block bet that appears in m_AnswerBlockList, adds stake times the table multiplier.
    /// A stake of 10 on a block paying 2 returns 20, a net gain of 10. A block cleared to zero
    /// contributes nothing.
    /// </summary>
    double CalcUserPrize(string szUser, Dictionary<int, int> betList)
    {
        double fPrizeAmount = 0;
        foreach (var bet in betList)
        {
            int nBetBlockNo = bet.Key;
            foreach (var block in m_AnswerBlockList)
            {
                if (block == nBetBlockNo)
                {
                    int nPrize = bet.Value * MonoSingleton<TableManager>.instance.GetTbBlockTimes(nBetBlockNo);
                    fPrizeAmount += nPrize;

                    // Each winning block can trigger its own jackpot broadcast.
                    trySendJackpot(nBetBlockNo, nPrize, m_mapDbUser[szUser].szNickname);
                }
            }
        }
        return fPrizeAmount;
    }

    /// <summary>
    /// Broadcasts a one-entry jackpot list, only for blocks whose table multiplier is 6 or more.
    /// </summary>
    void trySendJackpot(int nBlock, double fPrizeChip, string szName)
    {
        if (MonoSingleton<TableManager>.instance.GetTbBlockTimes(nBlock) >= 6)
        {
            pktJackpotList pkt_jackpots = new pktJackpotList();
            pktJackpot jackpot = new pktJackpot();
            jackpot.szName = szName;
            jackpot.nBlockNo = nBlock;
            jackpot.nPrizeChip = (int)fPrizeChip;
            pkt_jackpots.pJackpots = new pktJackpot[1];
            pkt_jackpots.pJackpots[0] = jackpot;
            string msgPack = Packing("BroadJackpotList", pkt_jackpots);
            BroadPacket(MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived, msgPack);
        }
    }

    #endregion
    #region Lotto
    /// <summary>
    /// Serializable lets Unity show and assign these labels in the inspector through the public
    /// field below.
    /// </summary>
    [Serializable]
    public class cLottoUI
    {
        public UILabel labelRound;
        public UILabel labelWinNumbers;
        public UILabel labelTotalPrize;
        public UILabel labelWins;     // x2
        public UILabel labelCount;    // sell / buy
    }
    public cLottoUI m_LottoUI = new cLottoUI();
    /// <summary>
    /// The mine price converted to chips and truncated: 30 mine at ratio 1 costs 30 chips.
    /// </summary>
    int LOTTO_PRICE_CHIP { get { return (int)(m_Lotto.nPriceMine * RATIO_MINE_TO_CHIP); } }
    static int LOTTO_PRICE_MINE_MIN = 30;

    /// <summary>
    /// State of the round not yet drawn. nTotalPrize grows with each ticket and carries over when
    /// no first-grade winner is drawn.
    /// </summary>
    private class cLotto
    {
        public int nRound = 1;
        public int nPriceMine = LOTTO_PRICE_MINE_MIN;
        /// <summary>
        /// Consecutive draws without a first-grade winner; reset when one appears.
        /// </summary>
        public int nTransferCnt;    // transfer count
        public int nSellPaper;      // 판매장수
        public int nTotalPrize;     // 총 판매금
        public string szWinners;    // 당첨자 이름,이름
    }
    private cLotto m_Lotto = new cLotto();

    public class cLottoPaper
    {
        public string szNickname;
        public string szLottoNumber;
    }
    /// <summary>
    /// Tickets bought for the round not yet drawn.
    /// </summary>
    List<cLottoPaper> m_LottoPaperList = new List<cLottoPaper>();

    /// <summary>
    /// Grade is the count of matching numbers, 3 or 4.
    /// </summary>
    private class cLottoWin
    {
        public string szNickname;
        public int nGrade;
    }

    /// <summary>
    /// Results in draw order, newest last; OnPacket_LottoHistory reads it from the end.
    /// </summary>
    List<pktLotto_Result> m_LottoRoundList = new List<pktLotto_Result>();
    /// <summary>
    /// Rounds in which the local player won while in the room.
    /// </summary>
    List<int> m_nMyWinRounds = new List<int>();
    DateTime m_dtLotto;

    /// <summary>
    /// Matches every ticket against the drawn numbers, splits the pool between the two grades and
    /// turns the local player's winnings into gifts. It then records and broadcasts the result,
    /// carries the pool over or empties it, reprices tickets and starts the next round.
    /// </summary>
    void LottoAnnounce()
    {
        int[] nAnsNumbers = new int[] { 3, 1, 4, 2 };
        List<cLottoWin> wins = new List<cLottoWin>();
        foreach (var paper in m_LottoPaperList)
        {
            // Each ticket must hold at least four comma-separated integers; otherwise indexing or
            // Convert.ToInt32 throws.
            string[] strs = paper.szLottoNumber.Split(',');
            int[] nPaper = new int[4];
            for (int i = 0; i < 4; ++i)
                nPaper[i] = Convert.ToInt32(strs[i]);

            // Intersect works on distinct values, so a number repeated on a ticket counts once.
            // For example, 1,2,3,9 matches three numbers and is grade 3.
            int nCount = nPaper.Intersect(nAnsNumbers).Count();

            if (nCount >= 3)
            {
                cLottoWin win = new cLottoWin();
                win.szNickname = paper.szNickname;
                win.nGrade = nCount;
                wins.Add(win);
            }
        }

        int nWinCount_1 = wins.Count(x => x.nGrade == 4);
        int nWinCount_2 = wins.Count(x => x.nGrade == 3);
        // Grade 2 shares 20% of the pool, truncated: a pool of 1000 with three grade-2 winners
        // gives 66 each.
        int nWinMoney_2 = nWinCount_2 == 0 ? 0 : (int)(m_Lotto.nTotalPrize * .2f / nWinCount_2);
        // Grade 1 splits what grade 2 leaves: continuing the example, (1000 - 198) / 1 winner =
        // 802.
        int nWinMoney_1 = nWinCount_1 == 0 ? 0 : (m_Lotto.nTotalPrize - (nWinMoney_2 * nWinCount_2)) / nWinCount_1;

        List<string> winnerList = new List<string>();
        Dictionary<string, int> winnSet = new Dictionary<string, int>();
        // One nickname can hold several winning tickets, so amounts are summed per name.
        // winnerList keeps one entry per winning ticket and can repeat names.
        foreach (var win in wins)
        {
            if (winnSet.ContainsKey(win.szNickname) == false)
            {
                int nAmount = win.nGrade == 4 ? nWinMoney_1 : nWinMoney_2;
                winnSet.Add(win.szNickname, nAmount);
            }
            else
            {
                winnSet[win.szNickname] += win.nGrade == 4 ? nWinMoney_1 : nWinMoney_2;
            }

            winnerList.Add(win.szNickname);
        }

        m_Lotto.szWinners = string.Join(",", winnerList); // 당첨자 이름,이름

        // gift 넣기
        foreach (var win in winnSet)
        {
            // Nicknames are compared with the session id, which works because cUser uses the
            // session id as nickname. Other players' wins appear only in szWinners.
            if (m_mapUser.ContainsKey(szSID) && win.Key == szSID)
            {
                m_nMyWinRounds.Add(m_Lotto.nRound);
                MakeSendNewGift(GiftType.Lotto_C, win.Value);
            }
        }

        m_LottoUI.labelRound.text = string.Format("Round : {0}", m_Lotto.nRound);
        m_LottoUI.labelWinNumbers.text = string.Join(", ", nAnsNumbers);
        m_LottoUI.labelTotalPrize.text = string.Format("Prize : {0}", m_Lotto.nTotalPrize); // 누적액 + 판매액
        m_LottoUI.labelWins.text = string.Format("{0}x{1}, {2}x{3}", nWinMoney_1, nWinCount_1, nWinMoney_2, nWinCount_2);
        // Count of distinct buyers, as opposed to tickets sold.
        int nBuyUserCnt = m_LottoPaperList.Select(x => x.szNickname).Distinct().Count();
        m_LottoUI.labelCount.text = string.Format("Sell : {0} / {1}", m_LottoPaperList.Count, nBuyUserCnt);
        // result
        pktLotto_Result pktResult = new pktLotto_Result()
        {
            szWinNumber = string.Join(",", nAnsNumbers),
            nRound = m_Lotto.nRound++,
            nTotalPrize = m_Lotto.nTotalPrize,
            nPrize_1 = nWinMoney_1,
            nWinCnt_1 = nWinCount_1,
            nPrize_2 = nWinMoney_2,
            nWinCnt_2 = nWinCount_2,
            szDate = DateTime.Now.AddHours(-9).ToString("HH:mm:ss")
        };

        // UI info
        pktResult.nBuyUserCnt = nBuyUserCnt;
        // The initializer's post-increment read the round number before advancing it, so the
        // stored result names the round just drawn while m_Lotto now holds the next one.
        m_LottoRoundList.Add(pktResult);

        // 추가 둘다 1등 없으면 최소가격 및 이월금 누적, 다시 시작
        if (nWinCount_1 == 0)
        {
            // No first-grade winner: the pool keeps everything except grade-2 payouts. A pool of
            // 1000 with two 100 payouts carries 800.
            m_Lotto.nTransferCnt++;  // transfer count
            m_Lotto.nTotalPrize -= nWinMoney_2 * nWinCount_2;
        }
        else
        {
            // A first-grade winner empties the pool.
            m_Lotto.nTotalPrize = 0;
            m_Lotto.nTransferCnt = 0;
        }
        // The mine price follows the pool at one five-hundredth, with a floor of 30: a pool of
        // 20000 prices tickets at 40, and 10000 stays at 30.
        m_Lotto.nPriceMine = Mathf.Max(LOTTO_PRICE_MINE_MIN, m_Lotto.nTotalPrize / 500);
        #region send packet info 
        // send packet
        pktLotto_BroadAnnounce lotto_Announce = new pktLotto_BroadAnnounce();
        // The client's display time matches the length of the S_Lotto phase in Update.
        lotto_Announce.nSecShowTime = TIME_LOTTO_SHOW;
        lotto_Announce.pResult = pktResult;
        // Built after the round, pool and price were updated, and after Update advanced m_dtLotto,
        // so it describes the coming round.
        lotto_Announce.pNextInfo = GetLottoInfo();

        string msgPack = Packing("BroadLottoAnnounce", lotto_Announce);
        BroadPacket(MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived, msgPack);
        #endregion

        // init
        InitLotto();
    }

    readonly int TIME_LOTTO_SHOW = 25;
    /// <summary>
    /// Snapshot of the coming lotto round; the seconds to the draw go negative once m_dtLotto has
    /// passed.
    /// </summary>
    private pktLotto_Brief GetLottoInfo()
    {
        return new pktLotto_Brief()
        {
            nRound = m_Lotto.nRound,
            nPriceChip = LOTTO_PRICE_CHIP,
            nPriceMine = m_Lotto.nPriceMine,
            nTransferCnt = m_Lotto.nTransferCnt,
            nTotalPrize = m_Lotto.nTotalPrize,
            nSecToOpen = (int)(m_dtLotto - DateTime.Now).TotalSeconds,
            szWinners = m_Lotto.szWinners
        };
    }

    /// <summary>
    /// Pays with mine when the request does not ask for chips and the player has enough mine;
    /// otherwise pays with free chips; otherwise sends an error. A mine request with too little
    /// mine therefore falls back to chips.
    /// </summary>
    public void OnPacket_LottoBuy(pktLotto_BuyReq pkt, string szSid = "User_1")
    {
        if (!pkt.bByChip && m_mapDbUser[szSid].myAsset.nMine >= m_Lotto.nPriceMine)
            m_mapDbUser[szSid].myAsset.nMine -= m_Lotto.nPriceMine;
        else if (m_mapDbUser[szSid].GetUsableChip() >= LOTTO_PRICE_CHIP)
            m_mapDbUser[szSid].myAsset.nChip -= LOTTO_PRICE_CHIP;
        else
        {
            string errPack = ErrorPacking("LottoBuy", ReturnCode.Insufficient_Chip);
            MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(errPack);
            return;
        }
        // The pool grows by the price of the currency named in the request; with
        // RATIO_MINE_TO_CHIP at 1 the two prices are equal.
        m_Lotto.nTotalPrize += pkt.bByChip ? LOTTO_PRICE_CHIP : m_Lotto.nPriceMine;
        m_Lotto.nSellPaper++;
        m_mapDbUser[szSid].nLottoCnt++;
        var strSend = pkt.szLottoNumber;

        // Only the local player receives a direct acknowledgement; emulated buyers show up only
        // through the broadcast.
        if (szSid == szSID)
        {
            pktLotto_BuyAck ack = new pktLotto_BuyAck();
            ack.szLottoNumber = strSend;
            ack.pAsset = m_mapDbUser[szSid].myAsset;
            string msgPack = Packing("LottoBuy", ack);
            MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
        }

        // 임시
        {
            // The ticket is stored under the nickname, which is what LottoAnnounce and the login
            // reply match against.
            cLottoPaper paper = new cLottoPaper();
            paper.szNickname = m_mapDbUser[szSid].szNickname;
            paper.szLottoNumber = strSend;
            m_LottoPaperList.Add(paper);

            {
                pktLotto_BroadBuy brBuy = new pktLotto_BroadBuy();
                brBuy.nRound = m_Lotto.nRound;
                brBuy.nPrize = m_Lotto.nTotalPrize;
                brBuy.nSellPaper = m_Lotto.nSellPaper;
                brBuy.nPriceChip = LOTTO_PRICE_CHIP;
                brBuy.nPriceMine = m_Lotto.nPriceMine;

                {
                    string msgPack = Packing("BroadLottoBuy", brBuy);
                    BroadPacket(MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived, msgPack);
                }
            }

            m_LottoUI.labelTotalPrize.text = string.Format("Prize : {0}", m_Lotto.nTotalPrize); // 누적액 + 판매액
            m_LottoUI.labelCount.text = string.Format("Sell : {0}", m_LottoPaperList.Count);
        }
    }

    /// <summary>
    /// Returns up to nCount results, newest first: with 5 stored rounds and nCount 3 it sends
    /// indices 4, 3, 2. A count of zero or less sends none.
    /// </summary>
    public void OnPacket_LottoHistory(pktLotto_HistoryReq pkt)
    {
        pktLotto_HistoryAck ack = new pktLotto_HistoryAck();
        int nTotalCnt = m_LottoRoundList.Count;
        List<pktLotto_Result> outList = new List<pktLotto_Result>();
        for (int i = 0; i < pkt.nCount; i++)
        {
            if (nTotalCnt - i - 1 < 0)
                break;
            outList.Add(m_LottoRoundList[nTotalCnt - i - 1]);
        }

        ack.pRounds = outList.ToArray();
        // Every round the local player won is sent, regardless of nCount.
        ack.nMyWinRounds = m_nMyWinRounds.ToArray();

        string msgPack = Packing("LottoHistory", ack);
        MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
    }

    /// <summary>
    /// Clears the per-round ticket data but keeps the round number, pool and price. Emulated buyers
    /// are scheduled again once the announcement display ends.
    /// </summary>
    void InitLotto()
    {
        m_Lotto.nSellPaper = 0;
        m_LottoPaperList.Clear();
        foreach (var usr in m_mapDbUser)
            usr.Value.nLottoCnt = 0;

        // 다시 구매자 발생 emulation
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            Emul_LottoBuys();
        }, TIME_LOTTO_SHOW);
    }

    /// <summary>
    /// Takes the first four entries of the shuffled list 1 to 14, so the four numbers are distinct.
    /// </summary>
    string GetLottoNumbers()
    {
        List<int> numbers = new List<int>();
        for (int i = 1; i <= 14; i++)
        {
            numbers.Add(i);
        }
        numbers.Shuffle();
        int[] lottoNumbers = new int[4];
        for (int i = 0; i < 4; i++)
        {
            lottoNumbers[i] = numbers[i];
        }

        return string.Join(",", lottoNumbers);
    }

    #endregion
    #region Ranker
    [Serializable]
    public class cRankerUI
    {
        public UILabel labelRound;
        public UILabel labelProfit; // 수익금
        public UILabel labelFund; // 적립금
        public UILabel labelTotalPrize;
        public UILabel labelLimit;
    }
    public cRankerUI m_RankerUI = new cRankerUI();
    /// <summary>
    /// Bounds of the ranker prize. RANKER_REWARD_MIN and MAX below convert them into server-profit
    /// bounds at 20%: 1000 becomes 5000 and 10000 becomes 50000.
    /// </summary>
    static int RANKER_PRIZE_MIN = 1000;
    static int RANKER_PRIZE_MAX = 10000;
    /// <summary>
    /// Minimum stage count for an entry to take part in a ranking announcement.
    /// </summary>
    readonly int LIMIT_STAGE_COUNT = 100;
    readonly int TIME_RANKER_SHOW = 15;
    /// <summary>
    /// Share of server profit that becomes the next ranker prize.
    /// </summary>
    static float REWARD_PERCENT_RANKER = 20; // 랭킹 적립률(%) / 수익금의 20%를 적립하여 순위금으로 활용
    int RANKER_REWARD_MIN = (int)(RANKER_PRIZE_MIN * 100 / REWARD_PERCENT_RANKER);
    int RANKER_REWARD_MAX = (int)(RANKER_PRIZE_MAX * 100 / REWARD_PERCENT_RANKER);

    static float REWARD_PERCENT_LOSTCHIP = 5; // 잃은칩 적립률(%) / 잃은 칩의 5% 적립

    /// <summary>
    /// nProfitServer is the profit gathered since the last announcement, nProfitFund is the reserve
    /// used to keep it within bounds, and nTotalPrize is the prize for the next announcement.
    /// </summary>
    private class cRank
    {
        public int nRound = 1;
        public int nProfitServer;
        public int nProfitFund;
        public int nTotalPrize = 1000;
    }
    private cRank m_Ranker = new cRank();

    List<pktRanker> m_RankList = new List<pktRanker>();
    /// <summary>
    /// Percent shares by rank position; the ten entries sum to 100.
    /// </summary>
    readonly int[] RANKER_PRIZEs = new int[] { 30, 20, 14, 10, 7, 6, 5, 4, 3, 1 };
    /// <summary>
    /// Share of the prize for the first ranking list; OnPacket_RankList gives the second list the
    /// remaining 40%.
    /// </summary>
    readonly float RATIO_RATE = 0.6f;

    DateTime m_dtRanker;

    /// <summary>
    /// Pays the prize out over eligible entries and gifts the local player's share. It then
    /// broadcasts, computes the next prize from what was really paid and resets the profit for the
    /// next period.
    /// </summary>
    void RankerAnnounce()
    {
        List<pktRanker> ranker_1 = new List<pktRanker>();

        // Update rank values
        int nTotalPrize_Real = 0;
        if (m_Ranker.nTotalPrize > 0)
        {
            int nRankIndex = 0;
            foreach (var rank in m_RankList)
            {
                // Entries below the stage limit are skipped and keep their earlier rank and prize
                // values.
                if (rank.nStageCnt < LIMIT_STAGE_COUNT)
                {
                    continue;
                }

                // The index into the ten-entry share table limits ranking to ten eligible entries.
                // A pool of 1000 gives the first 1000 * 30 / 100 * 0.6 = 180, and the second 120.
                rank.nPrize = (int)(m_Ranker.nTotalPrize * RANKER_PRIZEs[nRankIndex] / 100f * RATIO_RATE);
                rank.nRank = ++nRankIndex; // Rank는 다시 매겨야함. 1~10
                ranker_1.Add(rank);
            }
            // Only prizes actually awarded count toward the amount really paid, and only the local
            // player, while in the room, receives a gift.
            foreach (var rank in ranker_1)
            {
                if (rank.nPrize > 0)
                {
                    nTotalPrize_Real += rank.nPrize;

                    if (m_mapUser.ContainsKey(szSID) && rank.szName == szSID)
                    {
                        MakeSendNewGift(GiftType.Ranker, rank.nPrize);
                    }
                }
            }
        }

        pktRanker_BroadAnnounce broad = new pktRanker_BroadAnnounce();
        broad.nSecShowTime = TIME_RANKER_SHOW;
        broad.nTotalPrize = m_Ranker.nTotalPrize;
        broad.pRankers_1 = ranker_1.ToArray();
        // Both lists carry the same rankers.
        broad.pRankers_2 = ranker_1.ToArray();
        // The next prize is set before GetRankerInfo, so broad.nTotalPrize holds the prize just
        // paid while broad.pInfo holds the new one.
        m_Ranker.nTotalPrize = CalcNextPrize(nTotalPrize_Real);
        broad.pInfo = GetRankerInfo();

        string msgPack = Packing("BroadRankerAnnounce", broad);
        BroadPacket(MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived, msgPack);

        // The panel refreshes one second before the ranking display ends.
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            UpdateRankerUI();
        }, TIME_RANKER_SHOW - 1);

        // init
        m_Ranker.nProfitServer = 0;
        // Profit is reset only after CalcNextPrize has used it.
        m_Ranker.nRound++;
    }

    /// <summary>
    /// Returns the unpaid part of the prize to the fund in profit units (×5): a prize of 1000 with
    /// 800 paid adds 1000 to the fund. It then pulls server profit into 5000 to 50000 using the
    /// fund, and returns 20% of the result, never below zero.
    /// </summary>
    int CalcNextPrize(int nTotalPrize_Real)
    {
        // 유동적이니 적립을 항상 유지한다.
        m_Ranker.nProfitFund += (int)(((m_Ranker.nTotalPrize - nTotalPrize_Real) * 100f) / REWARD_PERCENT_RANKER);

        #region 서버수익 1000~10000 적립
        // Profit above the maximum moves to the fund: 60000 moves 10000, leaving 50000 and a prize
        // of 10000.
        if (m_Ranker.nProfitServer > RANKER_REWARD_MAX)
        {
            int overflow = m_Ranker.nProfitServer - RANKER_REWARD_MAX;
            m_Ranker.nProfitFund += overflow;
            m_Ranker.nProfitServer -= overflow;
        }
        else if (m_Ranker.nProfitServer < RANKER_REWARD_MIN)
        {
            // A negative profit counts as zero when sizing the shortfall, and the fund covers only
            // what it holds. With profit -500 and fund 10000, 5000 moves, giving profit 4500 and a
            // prize of 900; with profit 3000 and fund 1000, profit becomes 4000 and the prize 800.
            int lack = Math.Min(RANKER_REWARD_MIN - Math.Max(m_Ranker.nProfitServer, 0), m_Ranker.nProfitFund);
            if (lack > 0)
            {
                m_Ranker.nProfitFund -= lack;
                m_Ranker.nProfitServer += lack;
            }
        }
        #endregion
        return Mathf.Max((int)(m_Ranker.nProfitServer * REWARD_PERCENT_RANKER / 100f), 0);
    }

    /// <summary>
    /// Shows the ranker round, prize, profit, fund and profit bounds.
    /// </summary>
    void UpdateRankerUI()
    {
        m_RankerUI.labelRound.text = string.Format("Round : {0}", m_Ranker.nRound);
        m_RankerUI.labelTotalPrize.text = string.Format("Prize : {0}", m_Ranker.nTotalPrize); // 순위금
        m_RankerUI.labelProfit.text = string.Format("Profit : {0}", m_Ranker.nProfitServer);
        m_RankerUI.labelFund.text = string.Format("Fund: {0:N0}", m_Ranker.nProfitFund);
        m_RankerUI.labelLimit.text = string.Format("{0:N0} ~ {1:N0}", RANKER_REWARD_MIN, RANKER_REWARD_MAX); // 순위금 한계치
    }

    /// <summary>
    /// Snapshot of the next ranker prize and the seconds until its announcement.
    /// </summary>
    private pktRanker_Brief GetRankerInfo()
    {
        return new pktRanker_Brief()
        {
            nTotalPrize = m_Ranker.nTotalPrize,
            nSecToOpen = (int)(m_dtRanker - DateTime.Now).TotalSeconds
        };
    }

    /// <summary>
    /// Subtracts the argument: a settlement loss of -100 raises profit by 100, and a lost-chip gift
    /// of 15 lowers it by 15.
    /// </summary>
    private void AddProfitForRanker(float fLostChip)
    {
        m_Ranker.nProfitServer -= (int)fLostChip;
        m_RankerUI.labelProfit.text = string.Format("Profit : {0}", m_Ranker.nProfitServer);
    }

    /// <summary>
    /// Sends two lists holding the same entries, with the prize split by RATIO_RATE: 1000 gives 600
    /// and 400.
    /// </summary>
    void OnPacket_RankList(pktRankerReq pkt)
    {
        pktRankerAck ack = new pktRankerAck();
        ack.ranklists = new pktRankerList[2];
        ack.ranklists[0] = new pktRankerList();
        ack.ranklists[1] = new pktRankerList();
        ack.ranklists[0].eType = 1;
        ack.ranklists[1].eType = 2;
        ack.ranklists[0].nTotalPrize = (int)(m_Ranker.nTotalPrize * RATIO_RATE);
        ack.ranklists[1].nTotalPrize = (int)(m_Ranker.nTotalPrize * (1f - RATIO_RATE));
        ack.ranklists[0].pRanks = m_RankList.ToArray();
        ack.ranklists[1].pRanks = m_RankList.ToArray();

        Debug.Log($"$ RankList : {JsonUtility.ToJson(ack)}");
        string strPkt = Packing("RankList", ack);
        MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(strPkt);
    }

    #endregion
    #region Gift
    [Serializable]
    public class tblGift
    {
        public string szNickname;
        public pktGift pGift;
    }
    /// <summary>
    /// Gifts keyed by serial number; the key equals the gift's nSn.
    /// </summary>
    Dictionary<int, tblGift> m_mapGift = new Dictionary<int, tblGift>();
    int m_nGiftSn = 1;
    /// <summary>
    /// Validity in days per gift type, indexed by the enum value minus one in MakeSendNewGift. For
    /// example, 2 days becomes 2880 minutes.
    /// </summary>
    readonly int[] GIFT_TIME = new int[] { 2, 2, 1, 3 };

    /// <summary>
    /// Lists all of the local player's gifts, claimed or not, together with the count still
    /// unclaimed.
    /// </summary>
    public void OnPacket_GiftList(pktGift_ListReq pkt)
    {
        pktGift_ListAck ack = new pktGift_ListAck();
        List<pktGift> gifts = new List<pktGift>();
        foreach (var pair in m_mapGift.Where(x => x.Value.szNickname == szSID))
        {
            gifts.Add(pair.Value.pGift);
        }

        ack.pGifts = gifts.ToArray();
        ack.nNewCnt = gifts.Where(x => x.bReceived == false).Count();

        string msgPack = Packing("GiftList", ack);
        MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
    }

    /// <summary>
    /// An unknown serial or an already claimed gift returns an error. Otherwise the gift is marked
    /// claimed and its prize is added to chips or mine according to bUnitChip.
    /// </summary>
    public void OnPacket_GiftReceive(pktGift_ReceiveReq pkt)
    {
        if (m_mapGift.ContainsKey(pkt.nSn) == false || m_mapGift[pkt.nSn].pGift.bReceived)
        {
            string errPack = ErrorPacking("GiftReceive", ReturnCode.GiftEmptyError);
            MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(errPack);
            return;
        }

        pktGift gift = m_mapGift[pkt.nSn].pGift;
        gift.bReceived = true;

        if (gift.bUnitChip)
            m_mapDbUser[szSID].myAsset.nChip += gift.nPrize;
        else
            m_mapDbUser[szSID].myAsset.nMine += gift.nPrize;

        pktGift_ReceiveAck ack = new pktGift_ReceiveAck();
        ack.pAsset = m_mapDbUser[szSID].myAsset;
        ack.nSn = pkt.nSn;
        ack.nNewCnt = m_mapGift.Where(x => x.Value.szNickname == szSID && x.Value.pGift.bReceived == false).Count();

        string msgPack = Packing("GiftReceive", ack);
        MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
    }

    /// <summary>
    /// Creates a gift for the local player, stores it under the next serial number and notifies the
    /// client of the new unclaimed count.
    /// </summary>
    private void MakeSendNewGift(GiftType eType, int nPrize)
    {
        tblGift table = new tblGift();
        table.szNickname = szSID;

        pktGift gift = new pktGift();
        gift.nSn = m_nGiftSn;
        gift.szDate = DateTime.Now.AddHours(-9).ToString("yyyy-MM-dd HH:mm");
        gift.eType = eType;
        gift.nPrize = nPrize;
        // Lotto and system gifts pay chips; every other type pays mine.
        gift.bUnitChip = eType == GiftType.Lotto_C || eType == GiftType.SYSTEM ? true : false;
        gift.nValidMin = GIFT_TIME[(int)eType - 1] * 60 * 24;
        table.pGift = gift;

        // Post-increment: this gift uses the current serial and the next one gets a new value.
        m_mapGift.Add(m_nGiftSn++, table);

        SendPacket_GiftNew();
    }

    /// <summary>
    /// Sends only the count of the local player's unclaimed gifts.
    /// </summary>
    public void SendPacket_GiftNew()
    {
        pktGift_New ack = new pktGift_New();
        ack.nNewCnt = m_mapGift.Where(x => x.Value.szNickname == szSID && x.Value.pGift.bReceived == false).Count();
        string msgPack = Packing("GiftNew", ack);
        MonoSingleton<WebSocketManager>.instance.m_Parser.EmulMessageReceived(msgPack);
    }

    /// <summary>
    /// For each account with a positive net loss, returns 5% as a gift, charges that amount to
    /// server profit and resets the loss. A loss of 300 gives 15.
    /// </summary>
    void GiveUserLostChipGift()
    {
        foreach (var pair in m_mapDbUser)
        {
            if (pair.Value.nLostChip > 0)
            {
                // 잃은 칩의 5%.
                float fRankerProfit = (pair.Value.nLostChip * REWARD_PERCENT_LOSTCHIP / 100);
                AddProfitForRanker(fRankerProfit);
                // The chip amount is converted to mine and truncated; at ratio 1, 15 chips give 15
                // mine.
                MakeSendNewGift(GiftType.Lost, (int)(fRankerProfit / RATIO_MINE_TO_CHIP));
                pair.Value.nLostChip = 0;
                if (pair.Key == szSID)
                {
                    labelLostChip.text = string.Format("Lost : {0}", pair.Value.nLostChip);
                }
            }
        }
    }

    #endregion
    #region Emulation
    /// <summary>
    /// Starting chips and mine for every new cUser.
    /// </summary>
    public static int INIT_CHIP = 10000;
    public static int INIT_MILEAGE = 20;
    /// <summary>
    /// Seeds five ranker entries, all at or above the stage limit, with score 100 minus rank.
    /// </summary>
    private void Emul_Rank()
    {
        AddRanker(1, szSID, 100);
        AddRanker(2, "User_2", 120);
        AddRanker(3, "User_3", 120);
        AddRanker(4, "User_4", 130);
        AddRanker(5, "User_5", 210);
    }

    private void AddRanker(int nRank, string szNickname, int nStageCnt)
    {
        pktRanker rank = new pktRanker();
        rank.nRank = nRank;
        rank.szName = szNickname;
        rank.nStageCnt = nStageCnt;
        rank.nScore = 100 - nRank;
        m_RankList.Add(rank);
    }

    private void Emul_Gift()
    {
    }

    /// <summary>
    /// Places random bets for emulated players within the first second. Integer Random.Range
    /// excludes its maximum, so blocks are 11 to 13 and 21 to 34 and amounts are 1 to 14.
    /// </summary>
    private void EmulSet()
    {
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            UserBet("User_2", UnityEngine.Random.Range(11, 14), UnityEngine.Random.Range(1, 15));
        }, UnityEngine.Random.Range(0, 1f));
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            UserBet("User_3", UnityEngine.Random.Range(21, 35), UnityEngine.Random.Range(1, 15));
        }, UnityEngine.Random.Range(0, 1f));
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            UserBet("User_3", 25, 9);
        }, UnityEngine.Random.Range(0, 1f));
    }

    /// <summary>
    /// Schedules four emulated purchases. Integer Random.Range gives delays of 1 to 9 and 5 to 14
    /// seconds.
    /// </summary>
    private void Emul_LottoBuys()
    {
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            Emul_LottoBuy("User_2");
        }, UnityEngine.Random.Range(1, 10));
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            Emul_LottoBuy("User_2");
        }, UnityEngine.Random.Range(5, 15));
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            Emul_LottoBuy("User_3");
        }, UnityEngine.Random.Range(1, 10));
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            Emul_LottoBuy("User_3");
        }, UnityEngine.Random.Range(5, 15));
    }

    /// <summary>
    /// Goes through the same purchase path with another session id, so only the broadcast reaches
    /// the client.
    /// </summary>
    private void Emul_LottoBuy(string szUser)
    {
        pktLotto_BuyReq pkt = new pktLotto_BuyReq();
        pkt.szLottoNumber = GetLottoNumbers();
        OnPacket_LottoBuy(pkt, szUser);
    }
    #endregion
    /// <summary>
    /// Toggle on logs out by leaving the room. Toggle off requests a login token on the next frame
    /// and enters the room once the login callback runs.
    /// </summary>
    public void OnClickConnect()
    {
        UIToggle toggle = UIButton.current.GetComponent<UIToggle>();
        if (toggle.value)
        {
            if (m_mapUser.ContainsKey(szSID))
            {
                m_mapUser.Remove(szSID);
                print("> Logout");
            }
        }
        else
        {
            CoroutineUtils.OnNextFrameRoutine(() =>
            {
                MonoSingleton<WebSocketManager>.instance.Request_Login_Token(bSuccess =>
                {
                    MonoSingleton<LobbyManager>.instance.GotoRoom();
                });
            });
        }
    }

    #region Admin
    /// <summary>
    /// Set by the admin packet. It is checked when a round would open and suppresses bet
    /// broadcasts.
    /// </summary>
    bool m_bStopCmd = false;
    /// <summary>
    /// Setting stop takes effect at the next T_Ready. Clearing it resumes from Stop right away by
    /// returning to T_Ready.
    /// </summary>
    public void OnPacket_AdminPlay(pktAdminStopReq pkt)
    {
        m_bStopCmd = pkt.bStop;
        if (!m_bStopCmd && m_eStatus == PlayStatusType.Stop)
            m_eStatus = PlayStatusType.T_Ready;
    }
    #endregion
}
