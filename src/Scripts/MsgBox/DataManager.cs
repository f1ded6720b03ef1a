/*
 * Holds the signed-in user's session state for the rest of the game: identity and referral code,
 * room list, inventory, shop, gifts, lotto tickets, and ranker and jackpot rankings. Awake seeds
 * the identity from the device ID and the Telegram init data, and restores a pending referral from
 * the launch URL or PlayerPrefs. Network handlers replace the cached data through the Set and
 * Update methods, and the IsNeedDownLoad checks tell callers when a cached ranking is stale. The
 * current room comes from Global.ROOM_ID, which SetRoomInfo and GetLoginRoomNo keep pointing at a
 * usable entry of m_pRoomList.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Daily, Monthly and Annually are the first three values in that order, which the CheckJackpotRank
/// loop relies on; Hourly comes after them and is left out of that loop.
/// </summary>
public enum PeriodType
{
	Daily,
	Monthly,
	Annually,
	Hourly,
}

public class DataManager : MonoSingleton<DataManager>
{
	public DateTime DT_LOTTO_ANNOUNCE;
	public DateTime DT_RANKER_ANNOUNCE;

    /// <summary>
    /// Each entry holds the four numbers of one lotto ticket, as filled in by AddLottoPaper.
    /// </summary>
    public List<int[]> nLottosList = new List<int[]>();
    public pktLotto_Brief LOTTO_INFO = new pktLotto_Brief();
    public pktRanker_Brief RANKER_INFO = new pktRanker_Brief();
    public pktTodayInfoAck pTodayInfo = new pktTodayInfoAck();
    [NonSerialized] public Dictionary<int, pktGift> mapGift = new Dictionary<int, pktGift>();
    [NonSerialized] public Dictionary<int, pktItem> mapShop = new Dictionary<int, pktItem>();
    [NonSerialized] public Dictionary<int, pktItem> mapInven = new Dictionary<int, pktItem>();
    [NonSerialized] public Dictionary<string, pktFriend> mapFriends = new Dictionary<string, pktFriend>();
    public List<pktSendChip> m_pSendChipList = new List<pktSendChip>();
    public List<pktRoom> m_pRoomList = new List<pktRoom>();

	public string GOOGLE_USER_TOKEN { get; set; }	// 구글 로그인에서 사용할 사용자 UID
    public string USER_ACCOUNT { get; set; }
    public string USER_NICKNAME { get; set; }
    public string REFERRAL_CODE { get; set; }
    public string PENDING_REFERRER { get; set; }
    public bool LOGIN_WITH_REFERRER { get; set; }
    public string USER_DEVICE_ID { get; set; }
    public string COUNTRY_CODE { get; set; }
    public double NumiAmount { get; set; }
    public double TonAmount { get; set; }
    public pktAsset pAsset { get; set; }
    public bool bRevival_Profit { get; set; }
    public string MENTOR { get; set; }
    public int nGiftNewCnt { get; set; }
	public bool IS_GIFT_REQUEST_NEED { get; set; }

    /// <summary>
    /// Indexes m_pRoomList by Global.ROOM_ID, so it is valid only while ROOM_ID is between 0 and
    /// Count-1; the -1 that CommonManager sets during a room change would make it throw.
    /// </summary>
    public pktRoom pROOM { get { return m_pRoomList[MonoSingleton<Global>.instance.ROOM_ID]; } }
    public bool m_bRankerAutoReset;
    public bool m_bRankerAutoStop;

    public bool IS_GUEST { get; set; }
	public bool IS_CASH_USER { get { return !IS_GUEST; } }
	public bool IS_RUN_WALLET_APP { get; set; }
    public bool IS_TELEGRAM { get; set; }

    public double MY_BET_CHIP { get; set; }
    public int MY_STAGE_COUNT { get; set; }

#region Admin
    public int ADMIN_TRIPLE_NO { get; set; }
    public UserType eUSER_TYPE { get; set; }

    /// <summary>
    /// Relies on enum order: every UserType value at or above USER_ADMIN_SUPER counts here, while
    /// IS_ADMIN_SUPER below matches exactly two values.
    /// </summary>
    public bool IS_ADMIN_USER
    {
        get { return eUSER_TYPE >= UserType.USER_ADMIN_SUPER; }
    }

    public bool IS_ADMIN_SUPER
    {
		get { return eUSER_TYPE == UserType.USER_ADMIN_SUPER || eUSER_TYPE == UserType.USER_ADMIN_USER; }
    }
#endregion

    /// <summary>
    /// The user starts as a guest with an empty token and the nickname Guest until login replaces
    /// them. The ranker auto-reset flag is read back from PlayerPrefs, while auto-stop always
    /// starts off.
    /// </summary>
    void Awake()
    {
        USER_DEVICE_ID = SystemInfo.deviceUniqueIdentifier;

        // Telegram Web App 초기화 → USER_ACCOUNT에 Telegram userId 저장
        USER_ACCOUNT = TelegramPlugin.getInitData();
        IS_TELEGRAM = !String.IsNullOrEmpty(USER_ACCOUNT);

        GOOGLE_USER_TOKEN = string.Empty;
        IS_GUEST = true;
        USER_NICKNAME = "Guest";

        m_bRankerAutoReset = PlayerPrefsManager.RANKER_AUTO_RESET;
        m_bRankerAutoStop = false;

        IS_GIFT_REQUEST_NEED = true;

        ADMIN_TRIPLE_NO = 0;

        InitReferrer();
    }

    /// <summary>
    /// A referral code in the launch URL wins and is written to PlayerPrefs; otherwise the stored
    /// one is used. The deep-link handler is attached after this first parse, so only later URL
    /// changes go through OnDeepLinkReferrer.
    /// </summary>
    void InitReferrer()
    {
        // Android/iOS 웹 링크: 앱 시작 시 URL 파라미터(?ref=) 또는 Start App Parameter(?startapp=ref_) 파싱
        PENDING_REFERRER = ParseReferrer(Application.absoluteURL);
        // Android Chrome 등: 로그인 진행 중 URL 변경(풀 네비게이션) 시
        Application.deepLinkActivated += OnDeepLinkReferrer;

        if (!String.IsNullOrEmpty(PENDING_REFERRER))
        {
            PlayerPrefsManager.PENDING_REFERRER = PENDING_REFERRER;
        }
        else
        {
            // URL에 ref가 없으면 PlayerPrefs에 저장된 값 복원 (새로고침 시 대비)
            PENDING_REFERRER = PlayerPrefsManager.PENDING_REFERRER;
        }
    }

    // PENDING_REFERRER와 저장된 값을 초기화한다.
    public void ClearPendingReferrer()
    {
        PENDING_REFERRER = string.Empty;
        PlayerPrefsManager.PENDING_REFERRER = string.Empty;
    }

    /// <summary>
    /// Overwrites the pending referral only when the new URL carries one, so a link without a code
    /// keeps the earlier value.
    /// </summary>
    void OnDeepLinkReferrer(string url)
    {
        string refCode = ParseReferrer(url);
        if (!string.IsNullOrEmpty(refCode))
        {
            PENDING_REFERRER = refCode;
            PlayerPrefsManager.PENDING_REFERRER = refCode;
        }
    }

    /// <summary>
    /// URL에서 referral code를 파싱한다.
    /// - https://site/?ref=CODE
    /// - https://t.me/bot/path?startapp=ref_CODE
    /// </summary>
    public static string ParseReferrer(string url)
    {
        // Splits the part after the first '?' on '&' and returns the value of the first matching
        // pair: ?a=1&ref=ABC gives ABC, and startapp=ref_XYZ gives XYZ. Pairs without exactly one
        // '=' are skipped, values are not URL-decoded, and anything after a '#' stays in the
        // value. An empty URL, a URL without '?' or a query with no match gives an empty string.
        if (string.IsNullOrEmpty(url))
            return string.Empty;

        int qIdx = url.IndexOf('?');
        if (qIdx < 0)
            return string.Empty;

        string query = url.Substring(qIdx + 1);
        string[] pairs = query.Split('&', StringSplitOptions.None);

        foreach (string pair in pairs)
        {
            string[] kv = pair.Split('=', StringSplitOptions.None);
            if (kv.Length != 2)
                continue;

            if (kv[0] == "ref")
                return kv[1];

            // Telegram Mini App Start App Parameter – "ref_" + referralCode 형식
            if (kv[0] == "startapp" && kv[1].StartsWith("ref_"))
                return kv[1].Substring("ref_".Length);
        }

        return string.Empty;
    }

    public string GetAdminAccount()
    {
        string DEVICE_ID = SystemInfo.deviceUniqueIdentifier;
        string ADMIN_ACCOUNT = DEVICE_ID == "ADMIN_DEVICE_ID_PLACEHOLDER" ? "admin.beta@mail.example" : "admin.alpha@mail.example";

        return ADMIN_ACCOUNT;
    }

    public static string DEVICE_UID
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    // 이름이 13글자를 넘으면 11글자 이후 ...로 표시
    public static string GetShortName(string szName)
    {
        // A name of exactly 13 characters is returned whole; a null name throws at the Length
        // check.
        if (szName.Length <= 13)
            return szName;

        return szName.Substring(0, 11) + "...";
    }

    /// <summary>
    /// Keeps the first and last four characters around an ellipsis, so the 10-character address
    /// 0x12345678 becomes 0x12...5678; anything under 8 characters is returned as is.
    /// </summary>
    public string ShortName(string address)
    {
        if (address.Length < 8)
            return address;

        string pre = address.Substring(0, 4);
        string suffix = address.Substring(address.Length - 4, 4);

        return $"{pre}...{suffix}";
    }

    /// <summary>
    /// Appends to m_pRoomList without clearing it and numbers the new rooms from 0 in array order
    /// through InitSet. It then checks that ROOM_ID still points at an allowed room.
    /// </summary>
    public void SetRoomInfo(pktRoomInfo[] pRoomInfos)
    {
        int nRoomId = 0;
        foreach (pktRoomInfo pInfo in pRoomInfos)
        {
            pktRoom pRoom = new pktRoom();
            pRoom.pInfo = pInfo;
            pRoom.pInfo.InitSet(nRoomId++);
            m_pRoomList.Add(pRoom);
        }

        ValidRoomId();
    }

    /// <summary>
    /// Replaces the whole list with a copy of pRooms and renumbers each room by its new index.
    /// </summary>
    public void SetRoomData(pktRoom[] pRooms)
    {
        int nRoomId = 0;
        m_pRoomList = pRooms.ToList();
        foreach (pktRoom pRoom in m_pRoomList)
        {
            pRoom.pInfo.InitSet(nRoomId++);
        }
    }

    /// <summary>
    /// A ROOM_ID past the end falls back to room 0. If the room there is not allowed for this user,
    /// ROOM_ID moves to the first room whose type's numeric value equals ROOM_ID + 1, and it stays
    /// put when none matches.
    /// </summary>
    void ValidRoomId()
    {
        if (MonoSingleton<Global>.instance.ROOM_ID >= m_pRoomList.Count)
            MonoSingleton<Global>.instance.ROOM_ID = 0;

        RoomType eType = pROOM.pInfo.eType;
        if (!ValidRoom(eType))
        {
            foreach (var pRoom in m_pRoomList)
            {
                if ((int)pRoom.pInfo.eType == MonoSingleton<Global>.instance.ROOM_ID + 1)
                {
                    MonoSingleton<Global>.instance.ROOM_ID = pRoom.pInfo.nRoomId;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Guests and the Min_1_10_100 room type are always allowed; any other type depends on
    /// IsItemUsable for item 62.
    /// </summary>
    public bool ValidRoom(RoomType eType)
    {
        if (IS_GUEST)
            return true;

        if (eType == RoomType.Min_1_10_100)
            return true;

        return IsItemUsable(62);
    }

    /// <summary>방 가득찬 여부를 리턴한다.</summary>
    public bool IsRoomFull(int nId)
    {
        // Reports full as the inverse of pInfo.IsEmpty for the room at index nId.
        return !m_pRoomList[nId].pInfo.IsEmpty();
    }

    /// <summary>
    /// Keeps the current ROOM_ID when it is in range and its room passes IsEmpty; otherwise it
    /// returns the first room that passes, or -1 when none does. For example, ROOM_ID 2 with rooms
    /// 2 and 0 failing and room 1 passing returns 1.
    /// </summary>
    public int GetLoginRoomNo()
    {
        int nRoomNo = MonoSingleton<Global>.instance.ROOM_ID;
        if (nRoomNo < 0 || nRoomNo >= m_pRoomList.Count || !m_pRoomList[nRoomNo].pInfo.IsEmpty())
        {
            for (int i = 0; i < m_pRoomList.Count; ++i)
            {
                if (m_pRoomList[i].pInfo.IsEmpty())
                {
                    nRoomNo = i;
                    return nRoomNo;
                }
            }

            nRoomNo = -1;
        }
        return nRoomNo;
    }

    // 랭킹보상 다시받을 필요 있다.
    public bool IsChekRankerAutoReset()
	{
        // True only when both flags are set and the ranker announcement is still at least 30
        // minutes away: 45 minutes ahead gives true, 20 minutes gives false.
        if (bRevival_Profit && m_bRankerAutoReset)
            return DT_RANKER_ANNOUNCE.Subtract(DateTime.Now).TotalMinutes >= 30;

        return false;
	}

	public bool IsChekRankerAutoStop()
	{
        return bRevival_Profit && m_bRankerAutoStop;
	}

    // 데이터 초기화
    public void ClearDatas()
    {
        ClearLottoPaperList();
        mapGift.Clear();
    }

    // 복권 번호 정리
    public void ClearLottoPaperList()
    {
        nLottosList.Clear();
    }

    // 랭킹 정보 불러오기
    public void SetRankerInfo(pktRanker_Brief pInfo)
    {
        // Converts the server's seconds-until-open into a local announcement time, clamping
        // negative values so that a past opening becomes now.
        DT_RANKER_ANNOUNCE = DateTime.Now.AddSeconds(Mathf.Max(pInfo.nSecToOpen, 0));
        RANKER_INFO = pInfo;
    }

    // 랭커 점수 유효한지
    public bool ValidMyRankerScore(int nType)
    {
		// nType is 1-based, so type 1 reads pRankerLives[0].
		return bRevival_Profit && ValidRankerScore(nType, pRankerLives[nType - 1].nScore);
    }

    // 랭크 스테이지 유효한지
    public bool ValidMyRankerStage(int nType)
    {
        // A stage count is valid at MAX_STATGE (100) or more.
        return bRevival_Profit && pRankerLives[nType - 1].nStageCnt >= MAX_STATGE;
    }

    /// <summary>
    /// Type 1 compares the score divided by 100 with 0.00008 times the prize pool plus 1, never
    /// less than 1: a pool of 50000 needs more than 5, which means a score above 500. Other types
    /// need more than 30 percent of the pool, so a pool of 1000 needs a score above 300.
    /// </summary>
    public bool ValidRankerScore(int nType, int nScore)
    {
        if (nType == 1)
             return ((nScore / 100f) > Mathf.Max((0.00008f * RANKER_INFO.nTotalPrize + 1f), 1f));

        return nScore > Mathf.Max((0.3f * RANKER_INFO.nTotalPrize), 0f);
    }

    // 복권 정보 불러오기
    public void SetLottoInfo(pktLotto_Brief pInfo)
    {
        LOTTO_INFO = pInfo;
        DT_LOTTO_ANNOUNCE = DateTime.Now.AddSeconds(Mathf.Max(pInfo.nSecToOpen, 0));
    }

    public void SetLottoPaperList(List<string> szPaperList)
    {
        foreach(var szPaper in szPaperList)
        {
            AddLottoPaper(szPaper);
        }
    }

    /// <summary>
    /// Parses one comma-separated ticket into a four-slot array. Fewer values leave the rest at 0,
    /// and a fifth value throws IndexOutOfRangeException. An empty or non-numeric field makes
    /// Convert.ToInt32 throw FormatException.
    /// </summary>
    public void AddLottoPaper(string szPaper)
    {
        string[] paper = szPaper.Split(',');
        int[] nNumbers = new int[4];
        for(int i = 0; i < paper.Length; i++)
        {
            nNumbers[i] = Convert.ToInt32(paper[i]);
        }
        nLottosList.Add(nNumbers);
    }

    /// <summary>
    /// Marks the gift list for a fresh request and, only in the lobby, refreshes the lobby's
    /// new-gift indicator one second later.
    /// </summary>
    public void UpdateGiftNew(int nNewCnt)
    {
        IS_GIFT_REQUEST_NEED = true;
        nGiftNewCnt = nNewCnt;

        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            CoroutineUtils.DelaySecondsRoutine(delegate ()
            {
                MonoSingleton<LobbyManager>.instance.UpdateGiftNew(true);
            }, 1f);
        }
    }

    /// <summary>
    /// When a prize is at least the reward of the last listed rank for a period, that period's
    /// dtLast is set to DateTime.MinValue. IsNeedDownLoad_JackpotRank then returns true on the next
    /// check, for Daily, Monthly and Annually alike. Periods never downloaded are skipped.
    /// </summary>
    public void CheckJackpotRank(int nPrize)
    {
        if (m_mapJackpotRank.Count == 0)
            return;

        for (PeriodType eType = PeriodType.Daily; eType <= PeriodType.Annually; eType++)
        {
            if (m_mapJackpotRank.ContainsKey(eType))
            {
                if (m_mapJackpotRank[eType].pRanks != null
                    && nPrize >= m_mapJackpotRank[eType].pRanks.Last().nReward)
                    m_mapJackpotRank[eType].dtLast = DateTime.MinValue;
            }
        }
    }

    [NonSerialized] public Dictionary<PeriodType, pktJackpotRankAck> m_mapJackpotRank = new Dictionary<PeriodType, pktJackpotRankAck>();
    /// <summary>
    /// A period with no cached entry always needs a download. Daily data goes stale after 30
    /// seconds, Monthly once the UTC month or year differs from dtLast, and Annually once the UTC
    /// year differs; a cached Hourly entry is never reported stale here.
    /// </summary>
    public bool IsNeedDownLoad_JackpotRank(PeriodType eType)
    {
        if (!m_mapJackpotRank.ContainsKey(eType))
            return true;

        if (eType == PeriodType.Daily)
        {
            if (DateTime.UtcNow.Subtract(m_mapJackpotRank[eType].dtLast).TotalSeconds > 30)
                return true;
        }

        if (eType == PeriodType.Monthly)
        {
            if (DateTime.UtcNow.Month != m_mapJackpotRank[eType].dtLast.Month || DateTime.UtcNow.Year != m_mapJackpotRank[eType].dtLast.Year)
                return true;
        }

        if (eType == PeriodType.Annually)
        {
            if (DateTime.UtcNow.Year != m_mapJackpotRank[eType].dtLast.Year)
                return true;
        }

        return false;
    }

    public DateTime dtLast_MentorRank { get; set; }
    // 멘토 복구된 멤버 명단 다운로드 유효성 체크
    public bool IsNeedDownLoad_MentorRank()
    {
        // The default dtLast_MentorRank is year 1, so the first check returns true; after that it
        // returns true again once the UTC month changes.
        if (DateTime.UtcNow.Month != dtLast_MentorRank.Month || DateTime.UtcNow.Year != dtLast_MentorRank.Year)
            return true;

        return false;
    }

    public const int MAX_STATGE = 100;
    public pktRankLive[] pRankerLives;
    /// <summary>
    /// Both slots start as null lists.
    /// </summary>
    public List<pktLottoRank>[] m_mapLottoRank = new List<pktLottoRank>[2];

    // 아이템관련
    public void UpdateInven(pktItem pItem)
    {
        // An item with both nCount and nRemainMin at 0 is dropped from the inventory; any other
        // item inserts or replaces the entry keyed by nSn.
        if (pItem.nCount == 0 && pItem.nRemainMin == 0)
        {
            mapInven.Remove(pItem.nSn);
            return;
        }
        mapInven[pItem.nSn] = pItem;
    }

    public void RemoveItem(int nItemSn)
    {
        if (mapInven.ContainsKey(nItemSn))
        {
            mapInven.Remove(nItemSn);
        }
    }

    public bool IsItemUsable(int nSn)
    {
        return true;
    }

    /// <summary>
    /// A null array leaves the current shop untouched, while any other array replaces it; a
    /// duplicate item number makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public void SetShopItem(int[] nItems)
    {
        if (nItems == null)
            return;

        mapShop.Clear();
        foreach (int nItem in nItems)
        {
            mapShop.Add(nItem, new pktItem() { nItemNo = nItem });
        }
    }

    /// <summary>
    /// Rebuilds the inventory from scratch; two items with the same nSn make Dictionary.Add throw
    /// ArgumentException.
    /// </summary>
    public void SetInven(pktItem[] pItems)
    {
        mapInven.Clear();
        foreach (pktItem pItem in pItems)
        {
            mapInven.Add(pItem.nSn, pItem);
        }
    }

    /// <summary>
    /// Formats the stock count as X plus the number, for example X3, and returns X0 when the item
    /// is not in the inventory.
    /// </summary>
    public string GetItemCountStr(int nSn)
    {
        if (!mapInven.ContainsKey(nSn))
            return "X0";

        return "X" + mapInven[nSn].nCount.ToString();
    }
}
