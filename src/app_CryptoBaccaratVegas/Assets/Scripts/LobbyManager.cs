/*
 * Runs the lobby table screen of a dice betting game: it connects on start, joins a room, then
 * follows server packets through betting, dice, payout, lotto and ranking show phases. Server
 * handlers such as OnChangeState_Bet, OnChangeState_Dice and OnUserResult move m_eStatus forward,
 * and Update reads that state every frame to drive the bet countdown. Per-block work goes through
 * m_mapBlock, which is keyed by block number. Delayed callbacks capture m_nRoomSeq and drop their
 * work if the player has left the room since. Shared singletons such as DataManager hold the
 * account, room and asset data that the panels read.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using TMPro;

/// <summary>
/// Scene-wide controller. Its inspector fields wire the panels and widgets, while the private
/// fields below hold the per-round state that the packet handlers share.
/// </summary>
public class LobbyManager : MonoSingleton<LobbyManager>
{
    /// <summary>
    /// Only set in the inspector; nothing in this class reads it.
    /// </summary>
    public ServerType Connect_To_Server;

    public MorePanel                m_MorePanel;
    public RoomPanel                m_RoomPanel;
    public ChargeChipPanel          m_ChargeChipPanel;
    public ShowPanel                m_ShowPanel;
    public LottoPanel               m_LottoPanel;
    public RankerPanel              m_RankerPanel;
    public RanksPanel               m_RanksPanel;
    public EventRanksPanel          m_EventRanksPanel;
    public MatePanel                m_MatePanel;
    public GiftPanel                m_GiftPanel;
    public NoticePanel              m_NoticePanel;
    public JackpotPanel             m_JackpotPanel;
    public EmoticonBoard            m_EmoticonBoard;
    public ItemPanel                m_ItemPanel;
    public ExchangeTonPanel         m_ExchangeTonPanel;
    public FriendPanel              m_FriendPanel;
    
    public GameObject   objWaitPanel;
    public UILabel      labelWaitMsg;
    public UILabel      labelMyBet;
    public UILabel      labelTotalBet;
    public UILabel      labelRoomNo;
    public TweenAlpha   twBlockClean;
    public Transform    transBlock;
    public Transform    transMyDummy;
    public Transform    transDelaerDummy;    
    public GameObject   objDropSpotLight;
    public GameObject   objTableBg_Green;
    public GameObject   objTableBg_Blue;
    public ChatWindow   m_ChatWindow;
    public DealerControl m_DealerControl;

    public DicePanel    m_DicePanel;
    public GameObject   objDiceRender;

    public UIToggle     tgAutoBet;
    public UIGrid       gridChipUnit;

    public UILabel      labelInform;

    public UISprite     sprDayTime;
    public GameObject   objDayTimeEffct4;

    public GameObject   objMateBlock;
    public LuckyBag     m_LuckyBag;

    public GameObject   objEmotion2Effect;
    public UILabel      labelShouterName;
    public GameObject   objGetInEffect;

    [Serializable]
    public class cTop
    {
        public UILabel      labelNickname;
        public UILabel      labelMyChip;
        public UILabel      labelUserCnt;
        public UILabel      labelGiftCnt;
        public GameObject   objGiftIcon;
        public GameObject   objLoginBtn;
        public TweenPosition twSlideLeft;
        public TweenPosition twSlideRight;
    }
    public cTop                 m_Top = new cTop();

    [Serializable]
    public class cBetTimer
    {
        public GameObject   objWait;
        public GameObject   objBetTime;
        public UISprite[]   sprTimes;
    }
    public cBetTimer            m_BetTimer = new cBetTimer();

    [Serializable]
    public class cPushMark
    {
        public GameObject objExchange;
        public GameObject objMore;
        public GameObject objLotto;
        public GameObject objRanking;
    }
    public cPushMark            m_PushMark = new cPushMark();


    [Serializable]
    public class cMission
    {
        public GameObject   objRoot;
        public UISprite     sprGuage;
        public GameObject   objComplete;
    }
    public cMission             m_Mision = new cMission();

    [Serializable]
    public class cDouble
    {
        public GameObject   objBlock;
        public GameObject   objNotice;
        public GameObject   objFx;
    }
    public cDouble              m_Double = new cDouble();

    [Serializable]
    public class cDiceLog
    {
        public GameObject   pfDiceLog;
        public UIGrid       gridDiceLog;
        public UIToggle     tgBtn;
        public GameObject   objLog;
    }
    public cDiceLog             m_DiceLog = new cDiceLog();

    [Serializable]
    public class cBtnLimit
    {
        public GameObject   objItemBtn;
        public GameObject   objMateBtn;
        public GameObject   objBlockCount;
        public GameObject   objAdminAssetRank;
    }
    public cBtnLimit            m_BtnLimit = new cBtnLimit();

    [Serializable]
    public class cAdmin
    {
        public AdminAssetRankPanel  m_AssetRankPanel;
        public GameObject           objAirDropBtn;
        public AdminPanel           m_AdminPanel;
        public ServerManager        m_EmulServer;
    }
    public cAdmin               m_Admin = new cAdmin();

    /// <summary>
    /// Chip value added per bet tap. It is restored from PlayerPrefsManager.CHIP_UNIT in Start and
    /// forced into the room's allowed list by RoomInitSet_ChipUnitChange.
    /// </summary>
    public int          m_nBetChipUnit { get; set; }

    /// <summary>
    /// Blocks keyed by block number, built once in Start. Every handler indexes it by the block
    /// numbers in server packets, and indexers used without a ContainsKey check throw on an unknown
    /// number.
    /// </summary>
    Dictionary<int, Block>  m_mapBlock = new Dictionary<int, Block>();
    List<UIToggle> m_tgChipUnitList = new List<UIToggle>();

    int     m_nEventBlockNo;
    /// <summary>
    /// The three dice of the last roll. They are copied from the dice packet and read later by the
    /// result message and the dice log.
    /// </summary>
    int[]   m_nDices = new int[3];
    /// <summary>
    /// Local wall-clock time when betting closes, computed as now plus the server's seconds-to-bet.
    /// Update compares it against DateTime.Now every frame.
    /// </summary>
    DateTime DT_BET_DEADLINE;
    /// <summary>
    /// Becomes true near the end of coPlayDice and false at the next bet phase. OnUserResult waits
    /// on it so the payout plays only after the dice are shown.
    /// </summary>
    bool    m_bShowPrize;
    /// <summary>
    /// Bumped on every SetMyChip. coChipInPrize compares it to decide whether its own final balance
    /// is still the newest one.
    /// </summary>
    int     m_nMyChipSeq;
    /// <summary>
    /// While true, UpdateAsset leaves the chip label alone so the prize-chip animation can finish
    /// before the new balance appears.
    /// </summary>
    bool    m_bChipInPlaying;
    /// <summary>
    /// Room generation counter, incremented on leaving. Delayed lambdas and coroutines capture it
    /// and return early when it has changed, so work left over from an earlier room visit does
    /// nothing.
    /// </summary>
    int     m_nRoomSeq;
    /// <summary>
    /// Makes the dealer bell ring at most once per betting countdown. It is cleared when the
    /// countdown enters the epilogue.
    /// </summary>
    bool    m_bBellAni;
    /// <summary>
    /// Pending daily mission values. tryUpdateDailyMission applies them once and then clears the
    /// field.
    /// </summary>
    pktMissionDaily m_pktDailyMission;
    /// <summary>
    /// True when the dice packet's event block exists on this table. It drives the double marker,
    /// the dealer dice animation and the dice log.
    /// </summary>
    bool    m_bDoubleChance;
    /// <summary>
    /// Holds the last up to 30 outcomes of blocks 11 and 12 as -1 or +1. Their sum steers the
    /// dealer's body rotation.
    /// </summary>
    Queue<int> m_queueBalance = new Queue<int>();

    [Serializable]
    public class cUserPrize
    {
        public GameObject objRoot;
        public GameObject pfChip;
        public UIGrid     gridChip;
        public UILabel    labelChip;
        
        [NonSerialized]
        public GameObjectPool m_poolChip;
    }
    public cUserPrize   m_UserPrize = new cUserPrize();        

    [Serializable]
    public class cLotto
    {
        public UILabel      labelMyPaper;
        public UILabel      labelRemainTime;
        public DigitalPrize pPrize;
        public LottoWinner  pWinner;
        public UISprite     sprEdge;
    }
    public cLotto       m_Lotto = new cLotto();

    [Serializable]
    public class cRanker
    {
        public UILabel      labelRemainTime;
        public DigitalPrize pPrize;
        public UILabel      labelLive;
        public GameObject   objAutoResetMark;
    }

    public cRanker      m_Ranker = new cRanker();

    [HideInInspector]
    public int          m_nLottoRegularBuy;

    [HideInInspector]
    public bool         m_bLottoFinishing;

    /// <summary>
    /// Time of the latest lotto or ranker announce. Both announce handlers share it, so a newer
    /// announce also extends the ten-second window of an older pending fade.
    /// </summary>
    DateTime            m_dtAnnounce;

    public PlayStatusType m_eStatus { get; set; }

    /// <summary>
    /// The value 100 is used in several places: as the stage-count target, the lotto ticket display
    /// cap, the jackpot multiplier for ranks below third, and the high-score auto-reset threshold.
    /// </summary>
    const               int MAX_STATGE = 100;
    /// <summary>
    /// Counts admin taps. Update clears it once m_fAdmin_ClickTimer runs below zero, so the taps
    /// must come less than a second apart.
    /// </summary>
    int                 m_nAdmin_ClickCnt;
    float               m_fAdmin_ClickTimer;

    private void Awake()
    {        
        // Setup for the first entry into the scene only runs when Global.tryInitLoad returns true.
        // The panel hiding and label reset below run on every Awake.
        if(MonoSingleton<Global>.instance.tryInitLoad())
        {
            Global.LOBBY_START = true;
            Define.SetResolution();
            MonoSingleton<DataManager>.instance.IS_GUEST = false;

            var ID = MonoSingleton<DataManager>.instance.GetAdminAccount();
            // The nickname is the part of the admin account before the first '@'. An account with
            // no '@' is used whole.
            MonoSingleton<DataManager>.instance.USER_NICKNAME = ID.Split('@')[0];

            m_Ranker.labelLive.text = "-";
            // Emulation mode is decided by whether the emulation server object is active in the
            // scene. In that mode the socket is switched on with a fixed nickname instead of
            // connecting through CommonManager.
            MonoSingleton<Global>.instance.IS_EMUL_SERVER = m_Admin.m_EmulServer.gameObject.activeSelf;
            if(MonoSingleton<Global>.instance.IS_EMUL_SERVER)
            {
                MonoSingleton<DataManager>.instance.USER_NICKNAME = "User_1";

                MonoSingleton<WebSocketManager>.instance.SetSocketOn();
            }
            else
            {                 
                MonoSingleton<CommonManager>.instance.Connect(-1);
            }
        }


        MonoSingleton<MsgBox>.instance.HideMsg();
        m_ShowPanel.gameObject.SetActive(false);
        m_LottoPanel.gameObject.SetActive(false);
        m_GiftPanel.gameObject.SetActive(false);
        m_RoomPanel.gameObject.SetActive(false);
        m_ItemPanel.gameObject.SetActive(false);

        labelMyBet.text             = "0";
        m_Top.labelUserCnt.text     = "0/0";

        UpdateDayTime();

        Awake_ChipIn();        
        Awake_Lotto();

        // Each push mark is visible until its PushType has been disabled in player prefs. The
        // exchange mark is also hidden for guests.
        m_PushMark.objMore.SetActive(!PlayerPrefsManager.IsPushDisable(PushType.More));
        m_PushMark.objLotto.SetActive(!PlayerPrefsManager.IsPushDisable(PushType.Lotto));
        m_PushMark.objRanking.SetActive(!PlayerPrefsManager.IsPushDisable(PushType.Ranker));
        m_PushMark.objExchange.SetActive(!PlayerPrefsManager.IsPushDisable(PushType.Exchange) && MonoSingleton<DataManager>.instance.IS_GUEST == false);

        tgAutoBet.value = PlayerPrefsManager.AUTO_BET;

        // The toggles are collected in the grid's child order. RoomInitSet_ChipUnitChange later
        // falls back to the first one and parses each toggle's name as its chip value.
        foreach(Transform item in gridChipUnit.GetChildList())        
            m_tgChipUnitList.Add(item.GetComponent<UIToggle>());
    }

    void Start()
    {
        SoundManager.instance.PlayBgm("Lobby");

        objTableBg_Green.SetActive(PlayerPrefsManager.IS_TABLE_COLOR);
        objTableBg_Blue.SetActive(!PlayerPrefsManager.IS_TABLE_COLOR);

        // Takes the world origin expressed in the chip label's local space, negates it and moves
        // it 60 units left. The result becomes the fly-to target of the prize chip stack's
        // position tween.
        Vector3 vecEndMove = -m_Top.labelMyChip.transform.InverseTransformPoint(0f, 0f, 0f);
        vecEndMove.x -= 60f;

        m_UserPrize.objRoot.GetComponent<TweenPosition>().to = vecEndMove;

        if (transBlock.gameObject.activeSelf)
        {
            // The map is only filled when the block root is active; otherwise it stays empty and
            // every block loop does nothing. ToDictionary throws if two blocks share a block
            // number.
            m_mapBlock = transBlock.GetComponentsInChildren<Block>().ToDictionary(data => data.m_nBlockNo);
        }

        // Tells the socket layer that lobby packets can now be delivered. The status starts as
        // T_Ready until the room join reply sets the real phase.
        MonoSingleton<WebSocketManager>.instance.IS_READY_LOBBY = true;
        m_eStatus = PlayStatusType.T_Ready;
        m_Top.labelNickname.text = "Guest";

        if(MonoSingleton<CommonManager>.instance.IsFromSelfScene == false)
        {
            // Intro-> Lobby
            UpdateRankerLive();

            GotoRoom();
        }
        else 
        {
            // Self-> Lobby
            if(MonoSingleton<Global>.instance.IS_EMUL_SERVER)
            {
                // Coming back from another scene in emulation mode re-sends the token login
                // instead of joining a room here.
                MonoSingleton<WebSocketManager>.instance.Login_Token();
            }
        }

        UpdateInform();
        // Runs after GotoRoom has started. The room reply arrives asynchronously and then clamps
        // this saved unit to the room's chip list.
        m_nBetChipUnit = PlayerPrefsManager.CHIP_UNIT;
    }

    /// <summary>
    /// Closes the first open panel in this fixed priority order and returns true. It returns false
    /// when none is open, leaving the back key to the caller.
    /// </summary>
    public bool DoEscape()
    {
        if(m_MorePanel.gameObject.activeSelf)
            m_MorePanel.OnClickClose();
        else if(m_ChargeChipPanel.gameObject.activeSelf)
            m_ChargeChipPanel.OnClickClose();
        else if(m_GiftPanel.gameObject.activeSelf)
            m_GiftPanel.OnClickClose();
        else if(m_RoomPanel.gameObject.activeSelf)
            m_RoomPanel.OnClickClose();
        else if(m_LottoPanel.gameObject.activeSelf)
            m_LottoPanel.OnClickClose();
        else if(m_RankerPanel.gameObject.activeSelf)
            m_RankerPanel.OnClickClose();
        else if(m_RanksPanel.gameObject.activeSelf)
            m_RanksPanel.OnClickClose();
        else if(m_ItemPanel.gameObject.activeSelf)
            m_ItemPanel.OnClickClose();
        else if(m_MatePanel.gameObject.activeSelf)
            m_MatePanel.OnClickClose();
        else if(m_Admin.m_AdminPanel.gameObject.activeSelf)
            m_Admin.m_AdminPanel.OnClickClose();
        else
            return false;

        return true;
    }

    void Update()
    {
        // Countdown phase only. The digits and the bell are driven straight from the remaining
        // time, so a late frame still shows the correct value.
        if(m_eStatus == PlayStatusType.S_Bet_User)
        {
            double dTimeBtnBet = DT_BET_DEADLINE.Subtract(DateTime.Now).TotalSeconds;
            // With under one second left the round moves to S_Bet_Epilogue. The next frame then
            // fails the S_Bet_User check, so the end sound and spotlight fire once.
            if(dTimeBtnBet < 1f)
            {
                if(m_eStatus != PlayStatusType.S_Bet_Epilogue)
                {
                    SoundManager.instance.PlayEffect(eSound.BET_END);
                    objDropSpotLight.SetActive(true);

                    m_bBellAni = false;
                    m_eStatus = PlayStatusType.S_Bet_Epilogue;
                }
            }
            else if(dTimeBtnBet < 3f && m_bBellAni == false)
            {
                m_DealerControl.Bell();
                m_bBellAni = true;
            }
            
            int nTimeRemainSeconds = (int)dTimeBtnBet;
            
            // Writes the remaining seconds into the digit sprites, lowest digit first, and leaves
            // leading positions empty. For example, 27 s with two sprites gives 7 then 2; 7 s
            // gives 7 then Empty.
            for(int nNumber = 0; nNumber < m_BetTimer.sprTimes.Length; nNumber++)
            {
                m_BetTimer.sprTimes[nNumber].spriteName = nTimeRemainSeconds >= 1 ? string.Format("digital_Num_{0}", nTimeRemainSeconds % 10) : "digital_Num_Empty";
                nTimeRemainSeconds = nTimeRemainSeconds / 10;                
            }
        }

        // The admin tap counter decays here. Each tap resets the timer to one second, and once the
        // timer drops below zero the count goes back to zero.
        m_fAdmin_ClickTimer -= Time.deltaTime;
        if(m_fAdmin_ClickTimer < 0)
            m_nAdmin_ClickCnt = 0;

        Update_Lotto();
        Update_Ranker();
    }

    void OnApplicationPause(bool bPaused)
    {
    }

    /// <summary>
    /// Leaving bumps the room generation and stops this object's coroutines, which cuts off dice
    /// and prize animations. m_bChipInPlaying is cleared because the stopped prize coroutine can no
    /// longer reset it, and the chip label would otherwise stay frozen.
    /// </summary>
    public void RoomInOut(bool bOut, bool bClean = false)
    {
        MonoSingleton<SoundManager>.instance.RoomInOut(bOut);

        if (bOut)
        {
            m_nRoomSeq++;
            StopAllCoroutines();

            m_bChipInPlaying = false; 
            MonoSingleton<WebSocketManager>.instance.Send_LeaveRoom(bClean);
        }
        else
        {
            GotoRoom();
        }
    }

    public void UpdateInform()
    {
        // The notice label is hidden when the remote text is null or empty.
        labelInform.gameObject.SetActive(string.IsNullOrEmpty(Global.REMOTE_INFORM) == false);
        if (string.IsNullOrEmpty(Global.REMOTE_INFORM))
            return;

        string str = Global.REMOTE_INFORM;
        int nStart = 0, nEnd = 0;

        // If the text holds a bracketed time such as "[18:05]", that time is shifted back nine
        // hours and converted with ToLocalTime, which treats the unspecified-kind parsed value as
        // UTC. In a UTC+1 zone, 18:05 becomes 09:05 and then 10:05. Every occurrence of the
        // bracket content is replaced.
        if (GetTime(str, ref nStart, ref nEnd) && DateTime.TryParse(str.Substring(nStart, nEnd - nStart + 1), out DateTime dtUTC))
        {
            string szUTC   = str.Substring(nStart, nEnd - nStart + 1);
            
            dtUTC = dtUTC.AddHours(-9f);
            DateTime dtLocal = dtUTC.ToLocalTime(); 
                      
            string szTimeLocal = String.Format("{0}:{1:D2}", dtLocal.Hour, dtLocal.Minute);

            str = str.Replace(szUTC, szTimeLocal);
        }

        labelInform.text = str;
    }

    /// <summary>
    /// For each ':' in turn it scans left for a '[' and then right from the colon for a ']'. It
    /// returns the span between them, brackets excluded. For "Open [10:00] now", nStart points at
    /// '1' and nEnd at the last '0'. It returns false when no colon has such a pair.
    /// </summary>
    bool GetTime(string str, ref int nStart, ref int nEnd)
    {
        int nHead = 0;
        while(nHead < str.Length)
        {
            int nHHIndex = str.IndexOf(":", nHead);
            if (nHHIndex == -1)
                return false;

            nHead = nHHIndex + 1;
            for (int i = nHHIndex - 1; i >= 0; i--)
            {
                if (str[i] == '[')
                {
                    nStart = i + 1;
                    for (int j = nHHIndex + 1; j < str.Length; j++)
                    {
                        if (str[j] == ']')
                        {
                            nEnd = j - 1;
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public void UpdateGiftNew(bool bNew = false)
    {
        // Switching the icon off and on again re-runs OnEnable on its components, which replays
        // whatever plays when it appears.
        if(bNew)
        {
            m_Top.objGiftIcon.SetActive(false);
            m_Top.objGiftIcon.SetActive(true);
        }

        m_Top.labelGiftCnt.gameObject.SetActive(MonoSingleton<DataManager>.instance.nGiftNewCnt > 0);
        m_Top.labelGiftCnt.text = MonoSingleton<DataManager>.instance.nGiftNewCnt.ToString();
    }

    public void LeaveRoom(bool bClean)
    {
        m_ChatWindow.AddSystemMsg(string.Format("[{0}] [FFA200]Rise from the Table {1}[-]", DateTime.Now.ToString("HH:mm:ss"), MonoSingleton<Global>.instance.ROOM_ID + 1));

        // Blocks count down on clean only for a clean leave outside the result phase. During
        // S_Result they clean without the countdown.
        bool bCountDown = bClean && m_eStatus != PlayStatusType.S_Result;
        foreach (KeyValuePair<int, Block> item in m_mapBlock)
            item.Value.CleanNow(bCountDown);
    }

    public void OnMissionDaily(pktMissionDaily pkt)
    {
        m_pktDailyMission = pkt;
    }

    void tryUpdateDailyMission()
    {
        if(m_pktDailyMission == null)
            return;

        // A zero target gives an empty gauge, and the complete mark then shows because current is
        // always at least zero. For example, 3 of 5 fills 0.6.
        m_Mision.sprGuage.fillAmount = m_pktDailyMission.nTarget > 0 ? (float)m_pktDailyMission.nCurrent / (float)m_pktDailyMission.nTarget : 0.0f;
        m_Mision.objComplete.SetActive(m_pktDailyMission.nCurrent >= m_pktDailyMission.nTarget);
        m_Mision.sprGuage.gameObject.SetActive(!m_Mision.objComplete.activeSelf);

        // Clearing the packet means each mission update is drawn once. Later calls do nothing
        // until OnMissionDaily supplies a new one.
        m_pktDailyMission = null;
    }

    void tryUpdateTodayInfo()
    {
        // 서버로그인으로 받은 데이터가 입력되고 다음에 실행시 변경되있지 않도록
        // 날짜가 변경되었는지 여부를 확인
        var szDate = MonoSingleton<DataManager>.instance.pTodayInfo.szDate;
        // The || binds looser than &&. The request runs when no date is stored, or when the stored
        // date differs from today's UTC date and the current UTC minute of the hour is 2 or more.
        if (szDate == null || DateTime.Parse(szDate).Date != DateTime.UtcNow.Date && DateTime.UtcNow.Minute >= 2)
	        MonoSingleton<WebSocketManager>.instance.Request_TodayInfo(bSuccess =>
	        {
		        // The callback copies the refreshed mission numbers into a new packet and draws it
		        // at once. bSuccess is not checked.
		        OnMissionDaily(new pktMissionDaily(
			        MonoSingleton<DataManager>.instance.pTodayInfo.nMissionTarget,
			        MonoSingleton<DataManager>.instance.pTodayInfo.nMissionCurrent));

		        tryUpdateDailyMission();
	        });
    }

    /// <summary>
    /// Resets the local view for a room visit and then asks the server to seat the player. Only an
    /// OK reply continues into RoomInitSet; a full room or any other code ends in a dialog whose
    /// button exits.
    /// </summary>
    public void GotoRoom()
    {
        m_BtnLimit.objAdminAssetRank.SetActive(MonoSingleton<DataManager>.instance.IS_ADMIN_USER);

        tryUpdateTodayInfo();

        m_Top.labelNickname.text = MonoSingleton<DataManager>.instance.USER_NICKNAME;
        // Shows the room type's numeric value as the room number.
        labelRoomNo.text = ((int)MonoSingleton<DataManager>.instance.pROOM.pInfo.eType).ToString();

        // Clears the local running bet before the room reply arrives, so the payout ratio and the
        // bet label start from zero.
        MonoSingleton<DataManager>.instance.MY_BET_CHIP = 0f;

        UpdateAsset();
        UpdateLottoInfo();
        RefreshItems();
        m_LuckyBag.CloseBag();
        objDiceRender.SetActive(false);


        m_Top.objLoginBtn.SetActive(MonoSingleton<DataManager>.instance.IS_GUEST);

        labelMyBet.gameObject.SetActive(!MonoSingleton<DataManager>.instance.IS_GUEST);
        m_Mision.objRoot.SetActive(MonoSingleton<DataManager>.instance.IS_CASH_USER);
        m_Ranker.labelLive.gameObject.SetActive(MonoSingleton<DataManager>.instance.IS_CASH_USER);

        objDropSpotLight.SetActive(false);
        twBlockClean.ResetToBeginning();

        m_DealerControl.Welcome();

        MonoSingleton<WebSocketManager>.instance.Request_GotoRoom(
            (pktGotoRoomAck pkt, int eResult) => 
            {
                if(eResult == ReturnCode.OK)
                {
                    RoomInitSet(pkt);
                }
                else if(eResult == ReturnCode.Max_Room_User)
                {
                    MonoSingleton<MsgBox>.instance.Admin_DialogOk("User Full", bSuccess =>
                    {
                        MonoSingleton<CommonManager>.instance.Exit();
                    });                    
                }
                else
                {
                    MonoSingleton<MsgBox>.instance.Admin_DialogOk("Please start again", bSuccess =>
                    {
                        MonoSingleton<CommonManager>.instance.Exit();
                    });
                }
        });
    }

    void RoomInitSet(pktGotoRoomAck pkt)
    {
        RoomInitSet_ChipUnitChange();

        // Saves the room id so it can be restored later.
        PlayerPrefsManager.ROOM_ID = MonoSingleton<Global>.instance.ROOM_ID;

        m_Double.objFx.SetActive(false);
        m_Double.objNotice.SetActive(false);
        m_Double.objBlock.SetActive(false);

        // The balance history and the dice log belong to one room visit, so both are cleared when
        // seated.
        m_queueBalance.Clear();
        m_bDoubleChance = false;
        NGUITools.DestroyChildren(m_DiceLog.gridDiceLog.transform);

        m_DealerControl.SetWorkingDealer();
        m_RoomPanel.OnClickClose();

        m_ChatWindow.AddSystemMsg(string.Format("[{0}] [00AAAA]Sit at Table {1}[-]", DateTime.Now.ToString("HH:mm:ss"), MonoSingleton<Global>.instance.ROOM_ID + 1));

        m_Lotto.pWinner.InitSet();
        UpdateAmount(MonoSingleton<DataManager>.instance.LOTTO_INFO.nTotalPrize);
        m_Ranker.pPrize.UpdateAmount(MonoSingleton<DataManager>.instance.RANKER_INFO.nTotalPrize);

        UpdateGiftNew(false);

        // If the server's lotto ticket count differs from the local list, the local list is
        // dropped rather than merged.
        if(pkt.nMyLottoCnt != MonoSingleton<DataManager>.instance.nLottosList.Count)
             MonoSingleton<DataManager>.instance.nLottosList.Clear();

        // Takes the server's current phase. The result, lotto and ranking phases show a waiting
        // panel until the next bet broadcast hides it.
        m_eStatus = pkt.eStatus;
        if(m_eStatus == PlayStatusType.S_Result)
        {
            objWaitPanel.SetActive(true);
            labelWaitMsg.text = "Compensating for Bets";
        }
        else if(m_eStatus == PlayStatusType.S_Lotto)
        {
            objWaitPanel.SetActive(true);
            labelWaitMsg.text = "Drawing Lotto";            
        }
        else if(m_eStatus == PlayStatusType.S_Ranking)
        {
            objWaitPanel.SetActive(true);
            labelWaitMsg.text = "Rewarding Ranker";
        }

        // Joining during the prolog skips straight to user betting, and the deadline is rebuilt
        // from the seconds the server says are left.
        if(m_eStatus == PlayStatusType.S_Bet_Prolog)
        {
            m_eStatus = PlayStatusType.S_Bet_User;
            DT_BET_DEADLINE = DateTime.Now.AddSeconds(pkt.nSecondToBet);
        }

        if(pkt.TotalBet != null)
        {
            // Restores other players' totals by passing the block total as both the total and the
            // added amount, with an empty name. Block numbers missing from the map are skipped.
            foreach(pktBlockBet item in pkt.TotalBet)
            {
                Block block;
                if(m_mapBlock.TryGetValue(item.nBlockNo, out block))
                    block.UpdateBlockBet(item.nBetChip, item.nBetChip, string.Empty);                
            }
        }
        
        if(pkt.myBet != null)
        {
            foreach(pktBlockBet item in pkt.myBet)
            {
                Block block;
                if(m_mapBlock.TryGetValue(item.nBlockNo, out block))
                    block.SetMyBet(item.nBetChip);
            }
        }
    }

    /// <summary>
    /// Chip toggles are named after their chip value, and Convert.ToInt32 throws on a toggle whose
    /// name is not a number. The room's chip list must have at least one entry.
    /// </summary>
    void RoomInitSet_ChipUnitChange()
    {
        List<int> nUnitList = MonoSingleton<DataManager>.instance.pROOM.pInfo.nChipList;

        foreach(UIToggle item in m_tgChipUnitList)
            item.gameObject.SetActive(true);

        // Keeps the saved unit if the room allows it and otherwise falls back to the room's first
        // unit. For example, saved 50 with a list of 10, 100 and 1000 becomes 10.
        m_nBetChipUnit = nUnitList.Contains(m_nBetChipUnit) ? m_nBetChipUnit : nUnitList[0];

        // If no toggle name matches the unit, the first toggle is selected instead, so the shown
        // selection can differ from m_nBetChipUnit.
        var selUnit = m_tgChipUnitList.Find(x => x.name == m_nBetChipUnit.ToString());
        if (selUnit == null)
            selUnit = m_tgChipUnitList[0];

        selUnit.value = true;
        // After the selection is made, toggles whose value is not in the room's list are hidden,
        // and the grid closes the gaps.
        foreach (UIToggle item in m_tgChipUnitList)        
            item.gameObject.SetActive(nUnitList.Contains(System.Convert.ToInt32(item.name)));

        gridChipUnit.Reposition();
    }

    public void OnClickBetChipUnit()
    {
        // The tapped button's name is its chip value, and it is saved to prefs for the next
        // session.
        m_nBetChipUnit = System.Convert.ToInt32(UIButton.current.name);
        PlayerPrefsManager.CHIP_UNIT = m_nBetChipUnit;
    }

    public void OnToggleAutoBet()
    {
        PlayerPrefsManager.AUTO_BET = tgAutoBet.value;

        if(tgAutoBet.value == false)
        {
            // Turning auto bet off also clears every block's stored auto amount, so re-enabling it
            // does not replay old bets.
            foreach (KeyValuePair<int, Block> item in m_mapBlock)
                item.Value.m_nAutoBet = 0;
        }
    }

    void UpdateTotalBet(int nTotalBet)
    {
        labelTotalBet.text = nTotalBet.ToString("N0");
    }

    public void OnAckBettingBlock(pktBettingAck pkt, bool bSuccess)
    {
        // The chip balance and running bet are updated even on failure. Only a successful ack
        // writes the block's own bet, and that block number must exist in the map.
        SetMyChip(pkt.nMyChip);
        MonoSingleton<DataManager>.instance.MY_BET_CHIP = pkt.nMyTotalBet;
        labelMyBet.text = MonoSingleton<DataManager>.instance.MY_BET_CHIP.ToString();

        if(bSuccess)
            m_mapBlock[pkt.nBlockNo].SetMyBet(pkt.nMyBlockBet);
    }

    public void OnBroadBetting(pktBroadBetting pkt)
    {
        // Broadcasts for unknown blocks are logged and ignored instead of throwing.
        if (m_mapBlock.ContainsKey(pkt.nBlockNo) == false)
        {
            Debug.LogFormat("> Invalid Block No : {0}, {1}", pkt.nBlockNo, pkt.szName);
            return;
        }

        m_mapBlock[pkt.nBlockNo].UpdateBlockBet(pkt.nBlockBet, pkt.nAddBet, pkt.szName);
        labelTotalBet.text = pkt.nTotalBet.ToString("N0");
    }

    public void OnChangeState_Bet(pktBroadPlayBet pkt)
    {
        // Captures the room generation for the one-second callback below.
        int roomSeq = m_nRoomSeq;

        m_eStatus   = PlayStatusType.S_Bet_Prolog;
        objWaitPanel.SetActive(false);
        m_BetTimer.objWait.SetActive(false);

        UpdateTotalBet(0);

        MonoSingleton<DataManager>.instance.MY_BET_CHIP = 0f;
        labelMyBet.text = MonoSingleton<DataManager>.instance.MY_BET_CHIP.ToString();

        m_bShowPrize = false;

        if (!MonoSingleton<DataManager>.instance.IS_GUEST)
        {
            // Non-guests lose auto bet when the stored auto amounts over the map's entries after
            // the first one add up to more than the chip balance. For example, 600 of auto bets
            // against 500 chips switches the toggle off before the blocks read it.
            if (m_mapBlock.Skip(1).Sum(x => x.Value.m_nAutoBet) > MonoSingleton<DataManager>.instance.pAsset.nChip)
                tgAutoBet.value = false;
        }

        m_Double.objFx.SetActive(false);
        m_Double.objNotice.SetActive(false);
        m_Double.objBlock.SetActive(false);

        // Blocks start their bet animation after a random delay of up to 0.7 s. Each block whose
        // StageBetInit returns true pushes the next one 0.05 s later, which staggers them.
        float fAniDelay = UnityEngine.Random.Range(0f, 0.7f);
        bool bAutoBet = tgAutoBet.value;

        foreach (KeyValuePair<int, Block> item in m_mapBlock)
        {
            if (item.Value.StageBetInit(bAutoBet, fAniDelay))
                fAniDelay += 0.05f;
        }

        twBlockClean.ResetToBeginning();

        // The deadline is set now while the status stays S_Bet_Prolog. Update only counts down
        // after the one-second callback moves to S_Bet_User, so the visible countdown starts a
        // second in.
        DT_BET_DEADLINE = DateTime.Now.AddSeconds(pkt.nSecondToBet);

        int nTotalCnt = pkt.nTotalUserCnt;
        int nCnt = pkt.nUserCnt;
        string szUserCnt = string.Format("{0}/{1}", nCnt, nTotalCnt);

        m_Top.labelUserCnt.text = szUserCnt;

        m_DealerControl.Bet();

        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            if (roomSeq != m_nRoomSeq)
            {
                return;
            }

            // Betting only opens if the same room visit is still active and the lobby scene is
            // current.
            if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
            {
                m_eStatus = PlayStatusType.S_Bet_User;
                m_BetTimer.objBetTime.SetActive(true);
                SoundManager.instance.PlayEffect(eSound.BET_START);
            }            
        }, 1f);
    }

    /// <summary>
    /// Ends betting. m_eStatus goes to S_Result and the double chance is armed only when the event
    /// block number exists on this table.
    /// </summary>
    public void OnChangeState_Dice(pktBroadPlayDice pkt)
    {
        m_BetTimer.objBetTime.SetActive(false);
        m_BetTimer.objWait.SetActive(true);

        m_eStatus = PlayStatusType.S_Result;

        labelTotalBet.text  = pkt.nTotalBet.ToString("N0");
        m_bDoubleChance     = m_mapBlock.ContainsKey(pkt.nEventBlockNo);
        m_nEventBlockNo     = pkt.nEventBlockNo;

        m_DealerControl.Dice(m_bDoubleChance);

        StartCoroutine(coPlayDice(pkt));        
    }

    /// <summary>
    /// Fixed timeline: 0.2 s to roll the dice, 1 s to place the double marker, 1 s to mark the
    /// winning blocks, and 1 s to log and close the dice. A cleanup follows 2 s later. The
    /// coroutine stops when the room is left.
    /// </summary>
    IEnumerator coPlayDice(pktBroadPlayDice pkt)
    {
        int nRoomSeq = m_nRoomSeq;

        yield return new WaitForSeconds(0.2f);

        pkt.nDices.CopyTo(m_nDices, 0);
        m_DicePanel.StartDice(m_nDices, pkt.szDiceRand, pkt.nEventBlockNo > 0);
        objDiceRender.SetActive(true);

        SoundManager.instance.PlayEffect(eSound.DICE_DROP);

        yield return new WaitForSeconds(1.0f);

        if(m_bDoubleChance)
        {
            m_Double.objBlock.transform.position = m_mapBlock[pkt.nEventBlockNo].GetCenterPos();
            m_Double.objBlock.SetActive(true);
        }

        yield return new WaitForSeconds(1.0f);

        ShowAnswer(pkt.blocks);

        yield return new WaitForSeconds(1.0f);

        UpdateDiceLog();
        m_DicePanel.Close();
        objDiceRender.SetActive(false);
        objDropSpotLight.SetActive(false);

        // Delayed table cleanup. It is skipped if the room visit changed or the scene is no longer
        // the lobby, and block counts stay visible while the mate panel is open.
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            if(nRoomSeq != m_nRoomSeq)
                return;

            if(MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE == false)
                return;

            if(m_MatePanel.gameObject.activeSelf == false)
                HideBlockCount();

            twBlockClean.PlayForward();

            foreach (KeyValuePair<int, Block> item in m_mapBlock)
                item.Value.Clean();

        }, 2.0f);

        // Set as soon as the cleanup is scheduled, about 3.2 s after the dice packet. This
        // releases any OnUserResult that is waiting.
        m_bShowPrize = true;
    }

    public void OnUserResult(pktUserResult pkt)
    {
        // Waits until the dice have been shown. With no bet this round nothing follows, so there
        // is no chat line, mission update or ranker refresh.
        CoroutineUtils.WhenTrueRoutine(() => { return m_bShowPrize;}, () => 
        {
            if(MonoSingleton<DataManager>.instance.MY_BET_CHIP <= 0.0)
                return;

            // Payouts of 10 times the bet or more play the win animation, with the bigger sound at
            // 30 times. For example, bet 100 and prize 1500 gives a ratio of 15, which plays
            // PRIZE_03 when both sound flags allow. A zero prize plays the loss animation and
            // anything else plays Result_D.
            if(pkt.nPrizeChip / MonoSingleton<DataManager>.instance.MY_BET_CHIP >= 10.0)
            {
                if(MonoSingleton<DataManager>.instance.bRevival_Profit && MonoSingleton<SoundManager>.instance.IS_JACKPOT_SOUND)
                SoundManager.instance.PlayEffect(pkt.nPrizeChip / MonoSingleton<DataManager>.instance.MY_BET_CHIP >= 30.0 ? eSound.PRIZE_04 : eSound.PRIZE_03);

                m_DealerControl.PlayAni("Result_W");
            }
            else if(pkt.nPrizeChip == 0)
            {
                m_DealerControl.PlayAni("Result_L");
            }
            else
            {
                m_DealerControl.PlayAni("Result_D");
            }

            if(pkt.nPrizeChip > 0)
                StartCoroutine(coChipInPrize(pkt.nPrizeChip, pkt.nMyChip));

            // Triples are highlighted: all three dice get the colour tag only when they are equal.
            string szDices = m_nDices[0] != m_nDices[1] || m_nDices[1] != m_nDices[2] ? string.Format("{0}, {1}, {2}", m_nDices[0], m_nDices[1], m_nDices[2])
                                                                                      : string.Format("[00F8EC]{0}[-], [00F8EC]{1}[-], [00F8EC]{2}[-]", m_nDices[0], m_nDices[1], m_nDices[2]);

            string message = string.Format("[{0}]  ({1}) : {2:N0} ( {3} -> {4} )",
                                        System.DateTime.Now.ToString("HH:mm:ss"), szDices, pkt.nMyChip, MonoSingleton<DataManager>.instance.MY_BET_CHIP, pkt.nPrizeChip);

            // The event block's label is appended whenever it exists on this table. Bold colour
            // and the double effect show only if the player bet on it.
            if (m_mapBlock.ContainsKey(m_nEventBlockNo))
            {
                if(m_mapBlock[m_nEventBlockNo].m_nMyBet > 0)
                {
                    message += string.Format(" [[00F8EC]{0}[-]]", MonoSingleton<TableManager>.instance.GetTbBlockExp(m_nEventBlockNo));

                    m_Double.objFx.transform.position = m_mapBlock[m_nEventBlockNo].GetCenterPos();
                    m_Double.objFx.SetActive(true);
                    m_Double.objNotice.SetActive(true);
                }
                else
                {
                    message += string.Format(" [{0}]", MonoSingleton<TableManager>.instance.GetTbBlockExp(m_nEventBlockNo));
                }
            }

            m_ChatWindow.AddBet(message);

            tryUpdateDailyMission();

            
            // Stores the live ranker values from the result so JobRankerLive can check auto reset
            // and auto stop.
            MonoSingleton<DataManager>.instance.pRankerLives = pkt.pRankLives;
            JobRankerLive();

            MonoSingleton<DataManager>.instance.CheckJackpotRank(pkt.nPrizeChip);
        });
    }

    void UpdateDayTime()
    {
        // Hour bands: 7–8 gives 1, 9–16 gives 2, 17–19 gives 3, and any other hour stays 4, which
        // turns on the night effect. The dealer gets the band minus one, so 0 to 3.
        int nDayTime = 4;
        int nHour = DateTime.Now.Hour;

        if(nHour >= 7 && nHour < 9)
            nDayTime = 1;
        else if(nHour >= 9 && nHour < 17)
            nDayTime = 2;
        else if(nHour >= 17 && nHour < 20)
            nDayTime = 3;

        objDayTimeEffct4.SetActive(nDayTime == 4);

        m_DealerControl.SetDayTime(nDayTime - 1);
        sprDayTime.spriteName = string.Format("BackGround_BG_{0}", nDayTime);
    }

    public void SlideTop(bool bOpen)
    {
        if (bOpen)
        {
            m_Top.twSlideLeft.PlayForward();
            m_Top.twSlideRight.PlayForward();
        }
        else
        {
            m_Top.twSlideLeft.PlayReverse();
            m_Top.twSlideRight.PlayReverse();
        }
    }

    public void OnJackpotList(pktJackpotList pkt)
    {
        // The list is handled 3 s later, and only if the room visit has not changed.
        int roomSeq = m_nRoomSeq;

        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            if (roomSeq != m_nRoomSeq)
                return;

            List<pktJackpot> jackpot = pkt.pJackpots.ToList();
            // Sorted by prize, largest first. Rank decides the threshold: the top three need 10
            // times the room's max chip to reach the jackpot panel, and later entries need 100
            // times. For example, with a max chip of 1000, third place with 12000 qualifies, while
            // fourth with 50000 goes to the notice board.
            jackpot.Sort((A, B) => B.nPrizeChip.CompareTo(A.nPrizeChip));

            for (int i = 0; i < jackpot.Count; i++)
            {
                var data = jackpot[i];
                if (data.nPrizeChip >= MonoSingleton<DataManager>.instance.pROOM.pInfo.nMaxChip * (i < 3 ? 10 : MAX_STATGE))
                    m_JackpotPanel.AddJackpot(data);
                else
                    m_NoticePanel.AddBoard(string.Format("[{0}] : {1:N0}", data.szName, data.nPrizeChip));                

                string header = data.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME ? "FFFFFF" : "BBBBBB";
                string nameColor = data.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME ? "0EFF00" : "FFFFFF";
                // Prizes are coloured yellow when their digit count, minus the room's max chip
                // length less 3, is above 3. For example, max length 4 and prize 12345: 5 minus 1
                // is 4, so yellow.
                string priceColor = data.nPrizeChip.ToString().Length - (MonoSingleton<DataManager>.instance.pROOM.pInfo.nMaxChipLen - 3) > 3 ? "FFE000" : "FFFFFF";

                string message = string.Format("[{0}][{1}][-] [{2}]{3}[-] : [{4}]{5:N0}[-] chip - {6}", header,
                                               DateTime.Now.ToString("HH:mm:ss"), nameColor, data.szName, priceColor, data.nPrizeChip, MonoSingleton<TableManager>.instance.GetTbBlockExp(data.nBlockNo));
                
                // Jackpots on the current event block get a Double tag. m_nEventBlockNo still
                // holds the last dice packet's value at this point.
                if(m_nEventBlockNo == data.nBlockNo)
                    message += " [FF00FF]Double[-]";

                m_ChatWindow.AddJackpot(message);

                MonoSingleton<DataManager>.instance.CheckJackpotRank(data.nPrizeChip);
            }            
        }, 3f);
    }
    
    void UpdateDiceLog()
    {
        // With more than eight entries the oldest is destroyed before adding, so the log settles
        // at nine entries.
        if(m_DiceLog.gridDiceLog.transform.childCount > 8)
        {
            Destroy(m_DiceLog.gridDiceLog.GetChildList()[0].gameObject);
        }

        NGUITools.AddChild(m_DiceLog.gridDiceLog.gameObject, m_DiceLog.pfDiceLog).GetComponent<DiceLog>().SetDice(m_nDices, m_bDoubleChance);
        m_DiceLog.gridDiceLog.Reposition();
    }

    /// <summary>
    /// Every balance write goes through here so the chip sequence changes, which tells a running
    /// prize animation its final balance is stale.
    /// </summary>
    void SetMyChip(int nChip)
    {
        ++m_nMyChipSeq;
        MonoSingleton<DataManager>.instance.pAsset.nChip = nChip;
        UpdateAsset();
    }

    public void UpdateAsset()
    {
        if(!MonoSingleton<DataManager>.instance.IS_GUEST)
        {
            if(m_bChipInPlaying == false)
                m_Top.labelMyChip.text = MonoSingleton<DataManager>.instance.pAsset.nChip.ToString("N0");

            // For cash users without the IS_TELEGRAM flag, the exchange push mark follows the
            // balance: it shows when chips drop below 1.
            if(!MonoSingleton<DataManager>.instance.IS_TELEGRAM && MonoSingleton<DataManager>.instance.IS_CASH_USER)
                m_PushMark.objExchange.SetActive(MonoSingleton<DataManager>.instance.pAsset.nChip < 1);
        }

        if(m_LottoPanel.gameObject.activeSelf)
            m_LottoPanel.UpdateAsset();

        if(m_GiftPanel.gameObject.activeSelf)
            m_GiftPanel.UpdateAsset();
    }

    /// <summary>
    /// All blocks are reset first, then only the listed winners are marked. Every listed number
    /// must be in the map.
    /// </summary>
    void ShowAnswer(List<int> blocks)
    {
        foreach (KeyValuePair<int, Block> item in m_mapBlock)
            item.Value.Answer(false);

        foreach (int item in blocks)
        {
            m_mapBlock[item].Answer(true);

            // Blocks 11 and 12 feed the balance history as -1 and +1, keeping the last 30. The sum
            // ranges from -30 to 30. For example, 18 of block 12 and 12 of block 11 give 6, which
            // turns the dealer only when item 73 is usable.
            if (item == 11 || item == 12)
            {
                m_queueBalance.Enqueue(item == 11 ? -1 : 1);
                if (m_queueBalance.Count > 30)
                    m_queueBalance.Dequeue();

                if (MonoSingleton<DataManager>.instance.IsItemUsable(73))
                    m_DealerControl.SetRotateBody(m_queueBalance.Sum());
            }
        }
    }

    public void OnClickAllBetClear()
    {
        // Clearing bets is refused during the result phase. At any other time each block sends its
        // own reset request.
        if(m_eStatus == PlayStatusType.S_Result)
            return;

        foreach(KeyValuePair<int, Block> item in m_mapBlock)
            item.Value.SendBetInit();
    }

    public void OnClickLogin()
    {
        if(InvalidButtonStatus())
            return;
        
        // The socket is closed before switching to the login scene.
        MonoSingleton<WebSocketManager>.instance.Close();
        MonoSingleton<CommonManager>.instance.GotoLogin(true);
    }

    public void RefreshItems()
    {                       
        // The dice log toggle only responds when item 61 is usable.
        m_DiceLog.tgBtn.enabled = MonoSingleton<DataManager>.instance.IsItemUsable(61);
    }

    public void OnClickDiceLog()
    {
        m_DiceLog.objLog.SetActive(!m_DiceLog.objLog.activeSelf);
    }

    public void OnClickMore()
    {
        // Ignored while a lotto or ranking show is running. Opening clears the More push mark only
        // if prefs accept the change.
        if(m_eStatus == PlayStatusType.S_Ranking || m_eStatus == PlayStatusType.S_Lotto)
            return;
                
        if(m_MorePanel.gameObject.activeSelf)
            m_MorePanel.OnClickClose();
        else
            m_MorePanel.gameObject.SetActive(true);

        if(m_PushMark.objMore.activeSelf)
        {
            if(PlayerPrefsManager.SetPushDisable(PushType.More))
                m_PushMark.objMore.SetActive(false);
        }
    }

    /// <summary>
    /// Blocks buttons during lotto or ranking shows, while the disconnect overlay is up, or when
    /// the socket is down outside emulation mode.
    /// </summary>
    bool InvalidButtonStatus()
    {
        if(m_eStatus == PlayStatusType.S_Ranking || m_eStatus == PlayStatusType.S_Lotto)
            return true;

        if(MonoSingleton<CommonManager>.instance.objDisconnect.activeSelf)
            return true;

        if(MonoSingleton<WebSocketManager>.instance.IS_CONNECT == false && MonoSingleton<Global>.instance.IS_EMUL_SERVER == false)
            return true;

        return false;
    }

    public void OnClickLotto()
    {
        if(InvalidButtonStatus())
            return;
        
        m_LottoPanel.gameObject.SetActive(true);

        if(m_PushMark.objLotto.activeSelf)
        {
            if(PlayerPrefsManager.SetPushDisable(PushType.Lotto))
                m_PushMark.objLotto.SetActive(false);
        }
    }

    public void OnClickRankerPanel()
    {
        if(InvalidButtonStatus())
            return;

        m_RankerPanel.ShowRankList();

        if (m_PushMark.objRanking.activeSelf)
        {
            if (PlayerPrefsManager.SetPushDisable(PushType.Ranker))
                m_PushMark.objRanking.SetActive(false);
        }
    }

    public void OnClickRanksPanel()
    {
        if(InvalidButtonStatus())
            return;
        
        m_RanksPanel.ShowRankList();
    }

    public void OnClickItemPanel()
    {
        if(MonoSingleton<DataManager>.instance.IS_GUEST)
        {
            MonoSingleton<MsgBox>.instance.ShowStatusBar("Log in and use it", 3f);
            return;
        }

        if(InvalidButtonStatus())
            return;

        m_MorePanel.OnClickClose();
        m_ItemPanel.Open();
    }

    public void OnClickMatePanel()
    {
        if(InvalidButtonStatus())
            return;

        m_MorePanel.OnClickClose();
        m_MatePanel.Open();
        ShowBlockCount();
    }

    public void OnClickAdminAssetRankPanel()
    {
        if(InvalidButtonStatus())
            return;

        m_Admin.m_AssetRankPanel.Open();
    }

    public void OnClickChargeChip()
    {
        // The exchange push mark is cleared for any logged-in tap, before the status check, so it
        // clears even when the panel then stays closed.
        if (!MonoSingleton<DataManager>.instance.IS_GUEST && m_PushMark.objExchange.activeSelf)
        {
            if (PlayerPrefsManager.SetPushDisable(PushType.Exchange))
                m_PushMark.objExchange.SetActive(false);
        }

        if (MonoSingleton<DataManager>.instance.IS_GUEST)
            return;

        if(InvalidButtonStatus())
            return;
        
        // The IS_TELEGRAM flag picks the exchange panel; otherwise the chip charge panel opens.
        if(MonoSingleton<DataManager>.instance.IS_TELEGRAM)
            m_ExchangeTonPanel.gameObject.SetActive(true);
        else
            m_ChargeChipPanel.gameObject.SetActive(true);
    }

    public void OnClickFriend()
    {
        if (MonoSingleton<DataManager>.instance.IS_GUEST)
            return;

        if(InvalidButtonStatus())
            return;
        
        m_FriendPanel.Open();
        m_MorePanel.OnClickClose();
    }

    public void OnClickRoomPanel()
    {
        if(InvalidButtonStatus())
            return;

        m_RoomPanel.Open();
    }

    public void OnClickGiftPanel()
    {
        if(MonoSingleton<DataManager>.instance.IS_GUEST)
        {
            MonoSingleton<MsgBox>.instance.ShowStatusBar("Log in and use it", 3f);
            return;
        }

        if(InvalidButtonStatus())
            return;

        m_GiftPanel.Open();
    }

    public void OnClickWeeklyMinePanel()
    {
        if(InvalidButtonStatus())
            return;

        m_EventRanksPanel.ShowRankList();
    }

    /// <summary>
    /// Used before a lotto or ranking show so that no panel is open over it.
    /// </summary>
    void ClosePanels()
    {
        m_ChargeChipPanel.OnClickClose();
        m_LottoPanel.OnClickClose();
        m_RankerPanel.OnClickClose();
        m_RanksPanel.OnClickClose();
        m_EventRanksPanel.OnClickClose();
        m_GiftPanel.OnClickClose();
        m_MorePanel.OnClickClose();
        m_MatePanel.OnClickClose();
        m_RoomPanel.OnClickClose();
        m_Admin.m_AssetRankPanel.OnClickClose();
    }

    void Awake_ChipIn()
    {
        // Pool of chip objects under the prize grid, created with 10 entries and reused by every
        // payout animation.
        m_UserPrize.m_poolChip = new GameObjectPool(m_UserPrize.pfChip, 10, m_UserPrize.gridChip.transform);
    }

    /// <summary>
    /// Builds a stack of chip sprites for the prize, drops them one every 0.1 s, waits 1.2 s, then
    /// flies the stack to the chip label. The label is frozen through m_bChipInPlaying until the
    /// end.
    /// </summary>
    IEnumerator coChipInPrize(double fPrizeChip, double fMyChip)
    {
        int nChipSeq = m_nMyChipSeq;
        m_bChipInPlaying = true;

        m_UserPrize.m_poolChip.ClearAllInstance();

        m_UserPrize.objRoot.SetActive(true);
        m_UserPrize.labelChip.text = fPrizeChip.ToString("N0");

        // Splits the prize into denominations of 10 to the power of each position. Every position
        // below the top takes its own digit, while the top one takes all that is left. For
        // example, 2350 with length 3 gives 0 ones, 5 tens and 23 hundreds, so 28 chips.
        int nRemain = (int)fPrizeChip;
        int nMaxLen = MonoSingleton<DataManager>.instance.pROOM.pInfo.nMaxChipLen;

        List<int> chipList = new List<int>();
        for (int figure = 0; figure < nMaxLen; figure++)
        {
            for (int i = 0; i < (figure < nMaxLen - 1 ? nRemain % 10 : nRemain); i++)
                chipList.Add((int)Mathf.Pow(10, figure));

            nRemain = nRemain / 10;
        }

        int cnt = 0;
        foreach (var item in chipList)
        {
            m_UserPrize.m_poolChip.GetNextObject().name = $"{item}";

            // The check sits after the fetch and counts up from zero, so at most 52 chips are
            // placed.
            if (cnt++ > 50)
                break;
        }
        m_UserPrize.gridChip.Reposition();

        List<Transform> chipChildren = m_UserPrize.gridChip.GetChildList();

        foreach (Transform item in chipChildren)
            item.gameObject.SetActive(false);

        int nIndex = 0;
        foreach(Transform item in chipChildren)
        {            
            TweenPosition   twPos = item.GetComponent<TweenPosition>();
            // Chips are stacked 10.6 units apart, with depth rising by one per chip so each covers
            // the one below. The sprite name comes from the denomination stored in the object
            // name.
            twPos.to = new Vector3(0.0f, nIndex * 10.6f, 0.0f);

            item.GetComponent<UISprite>().depth = nIndex + 10;
            item.GetComponent<UISprite>().spriteName = "Chip_" + item.name;

            item.gameObject.SetActive(true);

            twPos.ResetToBeginning();
            twPos.PlayForward();

            TweenAlpha twAlpha = item.GetComponent<TweenAlpha>();
            twAlpha.ResetToBeginning();
            twAlpha.PlayForward();

            SoundManager.instance.PlayEffect(eSound.CHIP_DROP);

            nIndex++;
            yield return new WaitForSeconds(0.1f);            
        }

        yield return new WaitForSeconds(1.2f);

        SoundManager.instance.PlayEffect(eSound.CHIP_FLY);

        m_UserPrize.objRoot.GetComponent<TweenPosition>().ResetToBeginning();
        m_UserPrize.objRoot.GetComponent<TweenPosition>().PlayForward();
        m_UserPrize.objRoot.GetComponent<TweenScale>().ResetToBeginning();
        m_UserPrize.objRoot.GetComponent<TweenScale>().PlayForward();

        yield return new WaitForSeconds(m_UserPrize.objRoot.GetComponent<TweenPosition>().duration);

        SoundManager.instance.PlayEffect(eSound.CHIP_STATCK);

        m_UserPrize.objRoot.SetActive(false);
        m_bChipInPlaying = false;

        // If no other balance arrived during the animation, the prize result's balance is written.
        // Otherwise the newer balance is kept and only redrawn.
        if(nChipSeq == m_nMyChipSeq)
            SetMyChip((int)fMyChip);
        else
            UpdateAsset();
    }

    void Awake_Lotto()
    {
        // The ticket count is hidden until lotto info arrives, and the prize starts at 0.
        m_Lotto.labelMyPaper.gameObject.SetActive(false);
        UpdateAmount(0);
    }

    public void UpdateLottoInfo()
    {
        m_Lotto.labelMyPaper.gameObject.SetActive(MonoSingleton<DataManager>.instance.nLottosList.Count > 0);
        // Counts of 100 tickets or more are shown as "~".
        m_Lotto.labelMyPaper.text = MonoSingleton<DataManager>.instance.nLottosList.Count >= MAX_STATGE ? "~" : MonoSingleton<DataManager>.instance.nLottosList.Count.ToString();
    }

    /// <summary>
    /// The countdown is frozen during the lotto show. The mm:ss format leaves out hours, so 4 min 7
    /// s reads "04:07".
    /// </summary>
    void Update_Lotto()
    {
        if(m_eStatus == PlayStatusType.S_Lotto)            
            return;

        var regular = MonoSingleton<DataManager>.instance.DT_LOTTO_ANNOUNCE;
        var diff = regular.Subtract(DateTime.Now);

        m_Lotto.labelRemainTime.text = diff.TotalSeconds > 0 ? diff.ToString(@"mm\:ss") : "Now";
    }

    public void OnLottoBroadBuy(pktLotto_BroadBuy pkt)
    {
        MonoSingleton<DataManager>.instance.LOTTO_INFO.nTotalPrize = pkt.nPrize;
        UpdateLottoInfo();
        UpdateAmount(pkt.nPrize);

        m_LottoPanel.OnLottoBroadBuy(pkt);
    }

    public void UpdateAmount(int nAmount)
    {
        // The frame widens from 209 to 255 once the prize reaches 1,000,000.
        m_Lotto.sprEdge.width      = nAmount >= 1000000 ? 255 : 209;
        m_Lotto.pPrize.UpdateAmount(nAmount);
    }

    public void OnLottoAnnounce(pktLotto_BroadAnnounce pkt)
    {
        m_dtAnnounce = DateTime.Now;

        // The show only starts if the fade finishes within 10 s of the latest announce, so a late
        // callback after a long stall does nothing.
        MonoSingleton<AutoFadeManager>.instance.SetFade(0.5f, 0.5f, Color.black, delegate
        {
            if(m_dtAnnounce.AddSeconds(10) > DateTime.Now)            
            {
                ClosePanels();

                m_ShowPanel.StartLottoShow(pkt);
                m_Lotto.pWinner.InitSet();

                m_eStatus = PlayStatusType.S_Lotto;
            }
        });

        if(MonoSingleton<DataManager>.instance.IS_CASH_USER)
        {
            m_ChatWindow.AddSystemMsg(string.Format("[{0}] My Asset : {1:N0} Chip, {2:N0} Mine", DateTime.Now.ToString("HH:mm:ss"), MonoSingleton<DataManager>.instance.pAsset.nChip, MonoSingleton<DataManager>.instance.pAsset.nMine));
        }   
    }

    public void OnLottoFinished()
    {
        // Repeated finish calls are ignored while the flag stays set.
        if(m_bLottoFinishing)            
            return;

        m_bLottoFinishing = true;

        UpdateDayTime();
        m_Lotto.labelMyPaper.gameObject.SetActive(false);
        MonoSingleton<DataManager>.instance.ClearLottoPaperList();
        
        MonoSingleton<AutoFadeManager>.instance.SetFade(0.5f, 0.5f, Color.black, delegate
        {            
            m_ShowPanel.gameObject.SetActive(false);
        });

        UpdateAmount(MonoSingleton<DataManager>.instance.LOTTO_INFO.nTotalPrize);

        if(m_LottoPanel.gameObject.activeSelf)
            m_LottoPanel.Clear();

        // Reopens the lotto panel when m_nLottoRegularBuy is positive.
        if(m_nLottoRegularBuy > 0)
            m_LottoPanel.gameObject.SetActive(true);        
    }

    /// <summary>
    /// Cash users only. When auto reset is enabled, a high score under 100 resets the high ranker
    /// and a negative low score resets the low ranker. If either reset happens, ResetRankerData
    /// redraws the label instead of the plain update.
    /// </summary>
    void JobRankerLive()
    {
        if (!MonoSingleton<DataManager>.instance.IS_CASH_USER)
            return;

        bool bUpdated = false;

        if (MonoSingleton<DataManager>.instance.IsChekRankerAutoReset())
        {
            if (MonoSingleton<DataManager>.instance.pRankerLives[0].nScore < MAX_STATGE)
                bUpdated = ResetRankerData(1);

            if (MonoSingleton<DataManager>.instance.pRankerLives[1].nScore < 0)
                bUpdated = ResetRankerData(2);            
        }

        if (!bUpdated)
            UpdateRankerLive();

        m_Ranker.objAutoResetMark.SetActive(bUpdated);

        // When auto stop is on, auto bet switches off only if both scores are valid and both stage
        // counts have reached 100.
        if (MonoSingleton<DataManager>.instance.IsChekRankerAutoStop())
        {
            pktRankLive[] lives = MonoSingleton<DataManager>.instance.pRankerLives;

            var isValidHigh = MonoSingleton<DataManager>.instance.ValidMyRankerScore(1);
            var isValidLow = MonoSingleton<DataManager>.instance.ValidMyRankerScore(2);
            var isValidHighStage = lives[0].nStageCnt >= MAX_STATGE;
            var isValidLowStage = lives[1].nStageCnt >= MAX_STATGE;

            if (isValidHigh && isValidLow && isValidHighStage && isValidLowStage)
                tgAutoBet.value = false;
        }
    }

    public void UpdateRankerLive()
    {
        if(MonoSingleton<DataManager>.instance.IS_GUEST)
            return;

        pktRankLive[] lives = MonoSingleton<DataManager>.instance.pRankerLives;
        // The high score is stored times 100 and shown with two decimals, so 1234 reads 12.34.
        // Values that pass ValidMyRankerScore or ValidMyRankerStage are wrapped in the
        // strike-through tags.
        string highScore   = string.Format("{0:0.00}",  lives[0].nScore / 100.0f);        
        if(MonoSingleton<DataManager>.instance.ValidMyRankerScore(1)) highScore = "[s]" + highScore + "[/s]";

        string lowScore    = string.Format("{0:N0}",    lives[1].nScore);
        if(MonoSingleton<DataManager>.instance.ValidMyRankerScore(2)) lowScore = "[s]" + lowScore + "[/s]";

        string highStage    = string.Format("{0:N0}", lives[0].nStageCnt);
        if(MonoSingleton<DataManager>.instance.ValidMyRankerStage(1)) highStage = "[s]" + highStage + "[/s]";

        string lowStage     = string.Format("{0:N0}", lives[1].nStageCnt);        
        if(MonoSingleton<DataManager>.instance.ValidMyRankerStage(2)) lowStage = "[s]" + lowStage + "[/s]";

        m_Ranker.labelLive.text = string.Format("{0}({1}) {2}({3}) ", highScore, highStage, lowScore, lowStage);

        // The label pulses once the high score reaches 2000, which is shown as 20.00.
        if (lives[0].nScore >= 2000)
        {
            m_Ranker.labelLive.GetComponent<TweenScale>().ResetToBeginning();
            m_Ranker.labelLive.GetComponent<TweenScale>().PlayForward();
        }
    }

    /// <summary>
    /// eType 1 maps to index 0 and eType 2 to index 1. The values are zeroed and redrawn locally
    /// before the server reset is sent, and its reply is ignored. The method always returns true.
    /// </summary>
    public bool ResetRankerData(int eType) // 1:High, 2:Low
    {
        MonoSingleton<DataManager>.instance.pRankerLives[eType - 1].nScore    = 0;
        MonoSingleton<DataManager>.instance.pRankerLives[eType - 1].nStageCnt = 0;

        UpdateRankerLive();
        
        MonoSingleton<WebSocketManager>.instance.Request_RankerReset(eType, bSuccess => { });

        return true;
    }

    void Update_Ranker()
    {
        if(m_eStatus == PlayStatusType.S_Ranking)            
            return;

        var regular = MonoSingleton<DataManager>.instance.DT_RANKER_ANNOUNCE;
        var diff = regular.Subtract(DateTime.Now);

        m_Ranker.labelRemainTime.text = diff.TotalSeconds > 0 ? diff.ToString(@"mm\:ss") : "Now";
    }

    public void OnRankerAnnounce(pktRanker_BroadAnnounce pkt)
    {
        m_dtAnnounce = DateTime.Now;
        // The live ranker label shows "-" from the announce until the show ends.
        m_Ranker.labelLive.text = "-";

        MonoSingleton<AutoFadeManager>.instance.SetFade(0.5f, 0.5f, Color.black, delegate
        {
            if(m_dtAnnounce.AddSeconds(10) > DateTime.Now)
            {
                ClosePanels();

                m_ShowPanel.StartRankingShow(pkt);

                m_eStatus = PlayStatusType.S_Ranking;
            }
        });

        m_Ranker.pPrize.UpdateAmount(pkt.pInfo.nTotalPrize);

        if(MonoSingleton<DataManager>.instance.IS_CASH_USER)
            m_ChatWindow.AddSystemMsg(string.Format("[{0}] My Asset : {1:N0} Chip, {2:N0} Mine", DateTime.Now.ToString("HH:mm:ss"), MonoSingleton<DataManager>.instance.pAsset.nChip, MonoSingleton<DataManager>.instance.pAsset.nMine));
    }

    public void OnRankerShowFinished()
    {
        m_Ranker.labelLive.text = "-";

        if(m_nLottoRegularBuy > 0)
            m_LottoPanel.gameObject.SetActive(true);
    }

    public void OnGiftReceived(int nSn)
    {
        UpdateGiftNew(false);
        UpdateAsset();

        if(m_GiftPanel.gameObject.activeSelf)
            m_GiftPanel.Received(nSn);
    }

    public void UseChatItem(pktUserChat pkt)
    {
        // The chat type packs the room and the item type as room × 10 + item. For example, 32 is
        // room 3, item 2. Emoticons (1 and 2) only show for the current room, while shouts (3) and
        // dealer emotions (4) are not filtered by room.
        int roomId = pkt.eType / 10;
        int itemType = pkt.eType % 10;
        int roomSeq = m_nRoomSeq;

        if (itemType == 1 || itemType == 2)
        {
            if (roomId != MonoSingleton<Global>.instance.ROOM_ID)
                return;

            EmoticonBoard.cEmoticon emoticon = new EmoticonBoard.cEmoticon();
            // The message text must be an integer icon number; Convert.ToInt32 throws otherwise.
            emoticon.nIconNo = System.Convert.ToInt32(pkt.szMsg);
            emoticon.szName = pkt.szName;
            emoticon.nType = itemType;

            m_EmoticonBoard.AddEmoticon(emoticon);
        }
        else if(itemType == 3)
        {
            m_DealerControl.Shout(pkt.szMsg);
            
            labelShouterName.text = pkt.szName;
            labelShouterName.transform.parent.gameObject.SetActive(true);

            // After 10 s the shouter name hides and the dealer's DoubleChance is called with an
            // empty string, unless the room visit has changed.
            CoroutineUtils.DelaySecondsRoutine(() =>
            {
                if(roomSeq != m_nRoomSeq)
                    return;

                m_DealerControl.m_Dealer.DoubleChance(string.Empty);
                labelShouterName.transform.parent.gameObject.SetActive(false);
            }, 10f);
        }
        else if(itemType == 4)
        {            
            m_DealerControl.Emotion(pkt.szMsg);

            labelShouterName.text = pkt.szName;
            labelShouterName.transform.parent.gameObject.SetActive(true);
            
            CoroutineUtils.DelaySecondsRoutine(() =>
            {
                if(roomSeq != m_nRoomSeq)
                    return;

                labelShouterName.transform.parent.gameObject.SetActive(false);
            }, 10f);
        }
    }

    public void Emotion2Effect(bool bShow)
    {
        // The effect is suppressed while the lotto or ranker panel is open.
        objEmotion2Effect.SetActive(bShow && !m_LottoPanel.gameObject.activeSelf && !m_RankerPanel.gameObject.activeSelf);
    }

    public void UpdateServerAdminInfo(pktServer_Info pkt)
    {
    }

    public void OnClickBlockCount()
    {
        ShowBlockCount();
    }

    public void HideBlockCount()
    {
        objMateBlock.SetActive(false);
        foreach(KeyValuePair<int, Block> item in m_mapBlock)
            item.Value.labelCount.gameObject.SetActive(false);
    }

    /// <summary>
    /// Asks the server for per-block player counts. Every block number in the reply must be in the
    /// map. The mate marker is placed on today's mate block and stays hidden while the mate panel
    /// is open.
    /// </summary>
    void ShowBlockCount()
    {
        MonoSingleton<WebSocketManager>.instance.Request_BlockCountList(pkt =>
        {
            if(pkt.pBlocks != null)
            {
                foreach(pktBlockCount data in pkt.pBlocks)
                    m_mapBlock[data.nBlockNo].ShowCount(data.nCount);
            }
    
            if(m_mapBlock.ContainsKey(MonoSingleton<DataManager>.instance.pTodayInfo.nMateBlockNo)) 
            {
                objMateBlock.SetActive(!m_MatePanel.gameObject.activeSelf);
                objMateBlock.transform.position = GetBlockCenterPos(MonoSingleton<DataManager>.instance.pTodayInfo.nMateBlockNo);
            } 
        });
    }

    public void OnLuckyAnnounce(pktLucky_BroadAnnounce pkt)
    {
        if(MonoSingleton<DataManager>.instance.bRevival_Profit && MonoSingleton<SoundManager>.instance.IS_JACKPOT_SOUND)
            SoundManager.instance.PlayEffect(eSound.LUCKYBAG_SHOW);

        m_LuckyBag.InitSet(pkt);

        int roomSeq = m_nRoomSeq;

        // The lucky bag closes on its own after 7 s in the same room visit.
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            if(roomSeq != m_nRoomSeq)
                return;

            m_LuckyBag.CloseBag();
        }, 7f);
    }

    public void OnLuckyReslut(pktLucky_BroadResult pkt)
    {
        m_LuckyBag.CloseBag();
        m_JackpotPanel.AddLuckyResult(pkt);
    }

    /// <summary>
    /// Only a cash user with a positive bet on at least one block counts.
    /// </summary>
    public bool IsValidLuckyUser()
    {
        if(MonoSingleton<DataManager>.instance.IS_CASH_USER == false)
            return false;

        foreach(KeyValuePair<int, Block> item in m_mapBlock)
        {
            if(item.Value.m_nMyBet > 0)
                return true;
        }

        return false;
    }

    public void OnClickFinishPractice()
    {

    }

    public void OnClickFinishPracticeYes()
    {

    }

    public void OnClickFinishPracticeNo()
    {

    }

    public void OnClickRechargGold()
    {
    }

    public void OnClickCloseTipPanel()
    {
    }
    
    /// <summary>
    /// Throws if the block number is not in the map.
    /// </summary>
    public Vector3 GetBlockCenterPos(int nBlockNo)
    {
        return m_mapBlock[nBlockNo].transCenter.position;
    }

    /// <summary>
    /// Admins open the panel by tapping four times, each within a second of the last, and then
    /// entering the expected text in the input dialog. Any other entry does nothing.
    /// </summary>
    public void OnClickAdminPanel()
    {
        if (!MonoSingleton<DataManager>.instance.IS_ADMIN_USER)
            return;
        
        m_fAdmin_ClickTimer  =  1f;
        ++m_nAdmin_ClickCnt;
        
        if(m_nAdmin_ClickCnt >= 4)
        {
            MonoSingleton<MsgBox>.instance.DialogInput("운영자 비번", true, str => 
            {
                if(str == "ADMIN_PIN_PLACEHOLDER")
                    m_Admin.m_AdminPanel.gameObject.SetActive(true);
            });            
        }
    }
}
