using System;
using System.Collections.Generic;
using Newtonsoft.Json;

#region Packets

/// <summary>
/// Newtonsoft maps each public field by its name, so renaming a field or changing its type changes
/// the JSON that both ends expect. Fields missing from incoming JSON keep their initializer or
/// their default value.
/// </summary>
[Serializable]
public class pktRankerResetReq
{
    public int eType;
}

[Serializable]
public class pktRankerResetAck
{
    public int nError;
    public int eType;
}

[Serializable]
public class pktMate_InfoReq
{

}

[Serializable]
public class pktMate_InfoAck
{
    /// <summary>
    /// The three days are created up front, so code reading pYesterday, pToday or pTomorrow gets an
    /// object even when the message leaves that section out. Only an explicit JSON null clears one.
    /// </summary>
    public pktMate pYesterday = new pktMate();
    public pktMate pToday = new pktMate();
    public pktMate pTomorrow = new pktMate();

    public string szWinner;
    public int nWinnerCount;
    public int nWinnerBet;
    public int nRound;
}

[Serializable]
public class pktMate
{
    public int nPrize;
    public int nBlockNo;
    public int nCount;
    public int nMyCount;
    public int nMyBet;
    public int nUserCnt;
}

[Serializable]
public class pktMate_BuyReq
{
    public int nMyCount; // loto paper count
    public int nMyBetChip;
}

[Serializable]
public class pktMate_BetAck
{
    public pktAsset pAsset;
}

[Serializable]
public class pktMate_BroadBet
{
    public int nPrize;
    public int nUserCnt;
}

[Serializable]
public class pktMate_HistoryReq
{
    public int nCount;
}

[Serializable]
public class pktMate_HistoryAck
{
    public pktMate_Result[] pRounds;
}

[Serializable]
public class pktMate_Result
{
    public int nRound;
    public string szDate;
    public int nPrize;
    public int nBlockNo;
    public int nCount;
    public string szWinner;
    public int nWinnerCount;
    public int nWinnerBet;
    public int nUserCnt;
    public int nNumberCnt;
    public int nPrize_Base;
}

[Serializable]
public class pktGift
{
    public int nSn;
    public string szDate;
    /// <summary>
    /// Under default settings Newtonsoft writes and reads GiftType as its number. Changing a
    /// member's numeric value therefore changes what is sent and how it is read.
    /// </summary>
    public GiftType eType;
    public int nPrize;
    public bool bUnitChip;
    public bool bReceived;
    public int nValidMin;
    public string szSender;
}

[Serializable]
public class pktGift_ListReq
{
    public int nCount;
    public int nFromSn; // Offset
}

[Serializable]
public class pktGift_ListAck
{
    public int nNewCnt;
    public pktGift[] pGifts;
}

[Serializable]
public class pktGift_ReceiveReq
{
    public int nSn;
}

[Serializable]
public class pktGift_ReceiveAck
{
    public int nSn;
    public int nNewCnt;
    public pktAsset pAsset;
}

[Serializable]
public class pktGift_New
{
    public int nNewCnt;
}

[Serializable]
public class pktNft_MintReq
{
    public int nSn;
    public int nItemNo;
}

[Serializable]
public class pktNft_MintAck
{
    public string tradeId;
    public string imageHash;
    public string metaHash;
}

[Serializable]
public class pktNft_MintFinished
{
    public int nSn;
    public int nItemNo;
    public int nMyChip;
}

[Serializable]
public class pktNft_RedeemReq
{
    public int tokenId;
}

[Serializable]
public class pktNft_RedeemAck
{
    public int tokenId;
}

[Serializable]
public class pktNft_RedeemFinished
{
    public pktItem addItem;
}

[Serializable]
public class pktItem
{
    public int nSn;
    public int nItemNo;
    /// <summary>
    /// Starts at 1, so an item built in code counts as one. Newtonsoft keeps this initializer when
    /// the incoming JSON has no nCount.
    /// </summary>
    public int nCount = 1;
    public int nRemainMin;

    /// <summary>
    /// JsonIgnore keeps this flag out of Newtonsoft output and input. It is therefore only ever set
    /// locally, and it starts false on every item that is received.
    /// </summary>
    [JsonIgnore]
    public bool bNft;

    /// <summary>
    /// Sealed means item numbers 11 through 49. Both bounds are exclusive, so 10 and 50 return
    /// false. Being a method, this is computed locally and never serialized.
    /// </summary>
    public bool IsSealed()
    {
        return nItemNo < 50 && nItemNo > 10;
    }
}

[Serializable]
public class pktItemBuyReq
{
    public int nItemNo;
    public int nCount;
}

[Serializable]
public class pktItemBuyAck
{
    public pktItem pItem;
    public int nMyChip;
}

[Serializable]
public class pktItemUseReq
{
    public int nItemNo;
}

[Serializable]
public class pktChipboxUnpackAck
{
    public pktItem pItem;
    public int nMyChip;
}

[Serializable]
public class pktItemSealReq
{
    public bool bSeal;
    public int nSn;
    public int nItemNo;
}

[Serializable]
public class pktItemSealAck
{
    public int logId;
    public int bonusChip;
    public pktItem updatedSource;
    public pktItem[] addItems;
}

[Serializable]
public class pktItemNft
{
    public pktItem[] pItems;
}

[Serializable]
public class pktItemMintFinished
{
    public int nSn;
    /// <summary>
    /// The chip balance here is a double, unlike the int nMyChip in pktNft_MintFinished and
    /// pktItemBuyAck.
    /// </summary>
    public double fMyChip;
}

[Serializable]
public class pktLucky_BroadAnnounce
{
    public int nRound;
    public int nPrizeMine;
}

[Serializable]
public class pktLucky_Shot
{
    /// <summary>
    /// This initializer runs on every construction, including when Newtonsoft creates an instance
    /// to deserialize into. The DataManager singleton is therefore read each time, and a name
    /// present in received JSON then replaces the value.
    /// </summary>
    public string szName = MonoSingleton<DataManager>.instance.USER_NICKNAME;
}

[Serializable]
public class pktLucky_BroadResult
{
    public pktLucky_User[] pUsers;
}

[Serializable]
public class pktLucky_User
{
    public int nRank;
    public string szName;
    public int nPrizeMine;
}

[Serializable]
public class pktJackpotList
{
    public pktJackpot[] pJackpots;
}

[Serializable]
public class pktJackpot
{
    public string szName;
    public int nBlockNo;
    public int nPrizeChip;
}

[Serializable]
public class pktNotice
{
    public string szMsg;
}

[Serializable]
public class pktProfitRankReq
{
    public int nCount;
    public int nFromRank; // Offset
    public bool bAdminAll = false;
    public bool bAdminReverse;
}

[Serializable]
public class pktProfitRankAck
{
    public pktProfitRank pMyRank;
    public pktProfitRank[] pRanks;
}

[Serializable]
public class pktProfitRank
{
    public string szName;
    public int nRank;
    public int nStageCnt;
    public int nProfit;
}

[Serializable]
public class pktJackpotRankReq
{
    public int nCount;
    public int nFromRank; // Offset
    public int eType; // 0: today, 1: daily, 2: weekly, 3: monthly
}

[Serializable]
public class pktJackpotRankAck
{
    public pktJackpotRank[] pRanks;
    /// <summary>
    /// This is an auto-property rather than a field like the other members. Newtonsoft writes
    /// public properties as well, so it still travels with the packet.
    /// </summary>
    public DateTime dtLast { get; set; }
}

[Serializable]
public class pktJackpotRank
{
    public string szName;
    public int nRank;
    public int nBetting;
    public int nReward;
    public string szDate;
}

[Serializable]
public class pktLottoRankReq
{
    public int nCount;
    public int nFromRank; // Offset
    public int eType; // LottoRankType
}

[Serializable]
public class pktLottoRankAck
{
    public pktLottoRank[] pRanks;
}

[Serializable]
public class pktLottoRank
{
    public string szName;
    public int nRank;
    public int nPrize;
    public string szDate;
}

[Serializable]
public class pktFriendListReq
{

}

[Serializable]
public class pktFriendListAck
{
    public int nInviteCnt;
    public int nRewardChip;
    public pktFriend[] pFriends;
}

[Serializable]
public class pktFriend
{
    public string szName;
    public string szLastLogout;
    public int eType; // UserType
}

[Serializable]
public class pktSearchUserReq
{
    public string szName;
}

[Serializable]
public class pktSendChipReq
{
    public string szName;
    public int nChip;
}

[Serializable]
public class pktSendChipAck
{
    public int nMyChip;
}

[Serializable]
public class pktSendChipLogReq
{
    public int nCount;
}

[Serializable]
public class pktSendChipLogAck
{
    public pktSendChip[] pLogs;
}

[Serializable]
public class pktSendChip
{
    public string szName; // nType 1(받은거) 면 보낸사람, 2(보낸거) 면 받는사람
    public string szDate;
    public int nChip;
}

[Serializable]
public class pktMentorSetReq
{
    public string szMentorName;
}

[Serializable]
public class pktMentorRankReq
{
    public int nCount; // 보여줄 N
}

[Serializable]
public class pktMentorRankAck
{
    public string szKingName;
    public int nKingReward;
    public pktMentorRank pMyRank;
    public pktMentorRank[] pRanks;
}

[Serializable]
public class pktMentorRank
{
    public int nRank;
    public string szName;
    public int nPoint;
    public int nReward;
}

[Serializable]
public class pktAdminAssetRankReq
{
    public int nCount;  // 보여줄 N
    public int nFromRank; // Offset
    public int eType; // AdminRankType
    public bool bAdminReverse;
    public bool bLive;
}

[Serializable]
public class pktAdminAssetRankAck
{
    public pktAdminAssetRank[] pRanks;
}

[Serializable]
public class pktAdminAssetRank
{
    public string szName;
    public int nRank;
    public int nChip;
    public int nMine;
    public int nStageCnt;
    public int nProfit;
    public int nItem;
    public string szCountryCode;
    public bool bLive;
}

[Serializable]
public class pktUserChat
{
    public int eType;
    public string szName;
    public string szMsg;
}

[Serializable]
public class pktMissionDaily
{
    public int nTarget;
    public int nCurrent;

    /// <summary>
    /// The only constructor takes both values, target first and then current, so there is no
    /// parameterless way to build this type.
    /// </summary>
    public pktMissionDaily(int nMissionTarget, int nMissionCurrent)
    {
        nTarget = nMissionTarget;
        nCurrent = nMissionCurrent;
    }
}

[Serializable]
public class pktDailyJackpotReq
{
    public int nCount;
    public bool bAdminReverse;
}

[Serializable]
public class pktDailyJackpotAck
{
    public string szDate;
    public bool bHide;
    public pktDailyJackpot pMyRank;
    public pktDailyJackpot[] pRanks;
}

[Serializable]
public class pktDailyJackpot
{
    public int nRank;
    public string szName;
    public int nPoint;
    public int nPrize;
}

[Serializable]
public class pktWeeklyMineReq
{
    public int nCount;
    public bool bAdminReverse;
}

[Serializable]
public class pktWeeklyMineAck
{
    public string szDate;
    public bool bHide;
    public pktWeeklyMine pMyRank;
    public pktWeeklyMine[] pRanks;
}

[Serializable]
public class pktWeeklyMine
{
    public int nRank;
    public string szName;
    public int nPoint;
    public int nPrize;
}

[Serializable]
public class pktMonthlyMentorReq
{
    public int nCount;
    public bool bAdminReverse;
}

[Serializable]
public class pktMonthlyMentorAck
{
    public string szDate;
    public bool bHide;
    public pktMonthlyMentor pMyRank;
    public pktMonthlyMentor[] pRanks;
}

[Serializable]
public class pktMonthlyMentor
{
    public int nRank;
    public string szName;
    public int nPoint;
    public int nPrize;
}

[Serializable]
public class pktBlockCountListReq
{
}

[Serializable]
public class pktBlockCountListAck
{
    public pktBlockCount[] pBlocks;
}

[Serializable]
public class pktBlockCount
{
    public int nBlockNo;
    public int nCount;
}

[Serializable]
public class pktTraceClient
{
    public int nType;
    public string szMsg;
}

[Serializable]
public class pktServer_Lotto
{
    public int nSellPaper; // 로또종이 판매수
    public int nTotalUser; // 판매 참여수
    public int nSumChipMine; // 로또 총 차익(칩 - 광부소각) : 판매금 - 그 판매로 생성된 의적
}

[Serializable]
public class pktServer_Ranker
{
    public int nProfitChip; // 이익금
    public int nProfitFund; // 수익금(일별은 현재 펀드, 이번주 이번달은 월초기준 펀드)
}

[Serializable]
public class pktServer_Info
{
    public pktServer_Ranker pRanker;
    public pktServer_Lotto pLotto;
    public int nPcWebCnt;
    public int nAosWebCnt;
    public int nIosWebCnt;
    public int nAosApkCnt;
}

[Serializable]
public class pktServer_CRM
{
    // 회차시간 / 날짜(Db년월일)
    public string szDate;
    // 방문
    public int nHau; // (DB) 현재 msp being played
    public int nDau; //(DB) 오늘 msp played

    // 신규가입
    public int nNewUser; // (DB) 신규 가입

    // 재화이동
    public int nDbMine; // 광부이동 db에서 유태표 걸어오기 (빈지출)
    public int nDbChip; // 의적이동 db에서 유태표 걸어오기

    // 베팅수
    public int nTotalBetChip; // 라운드 최종 베팅칩 . (userMsp.BetChip)
    public int nRoundBetChip; // 라운드별 합산 베팅칩 - 라운드가 끝났을 때, 그 라운드에 베팅된 모든 베팅 칩을 Summation . 라운드 칩이동에서 베팅으로 소비된칩의 절대값으로 확인할 수 있음.
    public int nBetChipAvg_U; // 평균 베팅칩(유저)

    // 접속
    public int nPcWebCnt; // PCW 웹 방문자 수 (todayPlayRoom.PcWebCnt)
    public int nAosWebCnt; // MBW 웹 방문자 수 (todayPlayRoom.AosWebCnt)
    public int nAosApkCnt; // MBA 접속자 수 (todayPlayRoom.AosApkCnt)

    // 수익
    public int nProfitFund; // 광부수익 RoundManager.instance.fFund
    public int nProfitChip_U; // 유저별 수익(유저랭킹 수익으로 대체) TotalChip_D - TotalChip_I (유저칩은 수익으로 잡지 않습니다 - rule 지표용)
    public int nGiveUser_M; // 광부 차감된 유저 인원수

    // 로또
    public int nTotalPrize; // 실지급 1등 총 상금
    public int nSellAll; // 로또구매
    public int nSellCnt; // 로또 구매수
    public int nBuyUser; // 로또 구매자 수
    public int nTotalPrize_L; // 상금합계(1등,2등)
    public int nPrize_1; // 1등 상금
    public int nWinCnt_1; // 1등 당첨자 수
}

[Serializable]
public class pktServer_RankerResult
{
    // 회차
    public int nRound;

    // 회차시간
    public string szDate;

    // 수익
    public int nProfitFund; // 광부수익(PREF_FUND)
    public int nProfitChip; // 의적수익(PREF_PROFIT) ==>qSET_ROUND_PROFIT
    public int nProfitChip_U; // BIG_RANKER_USER 하나의 레코드에서 유저칩잔고(pUser.Chip) - 자샹한 유저 PREF_BET_CHIP합산
    public int nProfitChip_B; // BIG_RANKER_BANK 하나의 레코드에서 유저칩잔고(TI)(pUser.Chip) - 은행_칩(pBank.Chip) 잔고

    // 지급내역
    public int nTotalPrize;
    public int nGiveUser_M; // 광부 차감된 유저 인원수
    public int nGiveCnt_1; // 1등 당첨자 수
    public int nGiveCnt_2; // 2등 당첨자 수

    // 광부
    public int nDbMine; // 광부이동 db에서 유태표 걸어오기 (빈지출)

    // 배팅
    public int nDbChip; // 의적이동 db에서 유태표 걸어오기

    // 베팅수
    public int nTotalBetChip; // 라운드 최종 베팅칩 . (userMsp.BetChip)
    public int nRoundBetChip; // 라운드별 합산 베팅칩 - 라운드가 끝났을 때, 그 라운드에 베팅된 모든 베팅 칩을 Summation . (라운드 칩이동에서 베팅으로 소비된칩의 절대값으로 확인할 수 있음.
    public int nBetChipAvg_U; // 평균 베팅칩(유저)

    // 방문
    public int nHau; // (DB) 현재 msp being played
    public int nDau; //(DB) 오늘 msp played

    // 신규가입
    public int nNewUser; // (DB) 신규 가입

    // 접속
    public int nPcWebCnt; // PCW 웹 방문자 수 (todayPlayRoom.PcWebCnt)
    public int nAosWebCnt; // MBW 웹 방문자 수 (todayPlayRoom.AosWebCnt)
    public int nAosApkCnt; // MBA 접속자 수 (todayPlayRoom.AosApkCnt)
}

[Serializable]
public class pktServer_LottoResult
{
    // 회차
    public int nRound;

    // 회차시간 / 날짜(Db년월일)
    public string szDate;

    // 로또당첨번호
    public string szNumber;

    // 이월
    public int nTransfer; // 이월금(LOTTO.TransferChip)

    // 판매
    public int nPrice_C; // 판매단가(의적) = 100
    public int nPrice_M; // 판매단가(광부) = 1

    // 상금
    public int nInitPrize; // 초기상금 = 0

    // 로또구매
    public int nSellAll; // 구매금 총계
    public int nSellCnt; // 구매수 총계

    // 로또구매횟수
    public int nBuyUser; // 복권 구매 유저 수

    // 지급내역 (pBigRanker)
    public int nTotalPrize;
    public int nPrize_1; // 1등 상금
    public int nWinCnt_1; // 1등 당첨자 수
    public int nPrize_2; // 2등 상금
    public int nWinCnt_2; // 2등 당첨자 수

    // 사용한 응모권
    public int nTakeChip; // 피라미드에 받은 금액 사용한 복권
    public int nTake_M; // 피라미드에 적체 된 광부칩 (이월금)
    public int nLotto_M; // 유저가 복권으로 지급 받은 광부칩
    public int nLost_M; // 당첨 실패로 소각처리된 광부칩

    // 광부
    public int nDbMine; // 광부이동 db에서 유태표 걸어오기 (빈지출)
}

[Serializable]
public class pktServer_ResultReq
{
    public int nCount;
}

[Serializable]
public class pktServer_ResultAck
{
    public pktServer_RankerResult[] pRankers;
    public pktServer_LottoResult[] pLottos;
}

[Serializable]
public class pktAdminCheatReq
{
    public string szCheat;
}

[Serializable]
public class pktAdminCheatAck
{
    public string szResult;
}

[Serializable]
public class pktAdminCheat2Ack
{
    public string szResult;
}

[Serializable]
public class pktAdminSimulateReq
{
    /// <summary>
    /// A request built without setting nAmount asks for 100000.
    /// </summary>
    public int nAmount = 100000;

}

[Serializable]
public class pktAdminSetBetTimeReq
{
    public int nSecondToBet;
}

[Serializable]
public class pktAdminSimulateAck
{
    public int nAmount;
    public List<pktAdminSimulateResult> results;
}

[Serializable]
public class pktAdminSimulateResult
{
    public int nNum;
    public int nCount;
}

[Serializable]
public class pktAdminStopReq
{
    public bool bStop;
}

[Serializable]
public class pktAdminStopAck
{
    public bool bStop;
}
#endregion

#region CRM
/// <summary>
/// Request for CRM period data. Fill szFrom through SetFrom and then szTo through SetTo, in that
/// order, so the range never starts before the floor date and never ends before it starts.
/// </summary>
[Serializable]
public class pktCrmListReq
{
    public int eType;// PeriodType
    public string szFrom;
    public string szTo;
    public int nAgo;

    public void SetFrom(string _szFrom)
    {
        // Dates before the fixed floor in this line are raised to that floor. Later ones are
        // stored exactly as passed, so the caller's own format is kept. DateTime.Parse reads the
        // text with the current culture and throws on null or on a string it cannot read.
        szFrom = DateTime.Parse(_szFrom) < DateTime.Parse("2022-07-01") ? "2022-07-01" : _szFrom;
    }

    public void SetTo(string _szTo)
    {
        // This clamps against szFrom, so SetFrom has to run first; while szFrom is still null,
        // DateTime.Parse throws. An end before the start becomes the start, which gives a
        // one-point range instead of an inverted one.
        szTo = DateTime.Parse(_szTo) < DateTime.Parse(szFrom) ? szFrom : _szTo;
    }
}

[Serializable]
public class pktCrmPeriods
{
    public int nReturnCode;
    public int eType; // PeriodType 
    public int nAgo; // 0 이번달, 1 지난달, 2 지난지난달
    public pktCrmDice[] pDices;
}

[Serializable]
public class pktCrmDice
{
    public string szDate;

    // 방문
    public int nDau; // (DB) 오늘 msp played
    public int nNewUser; // (DB) 신규 가입
    public int nTotalUser; // (DB) 총 유저수
    public int nLoginCnt; // PCW 웹 방문자 수 (todayPlayRoom.MbwLogins)
    public int nGuestinCnt; // MBW 웹 방문자 수 (todayPlayRoom.MbwGuestins)

    // 재화유출, 광부, 의적구
    public int nInOutChip; // chip 유출입액 (pMspChipLog)
    public int nTotalInOutChip; // chip 유출입액 (pMspChipLog)
    public int nDbChip;
    public int nDbChipGift;
    public int nDbMine;
    public int nDbMineGift;
    /// <summary>
    /// Net flow after the database movements of both currencies, gifts included. Example:
    /// nTotalInOutChip 1000, nDbChip 200, nDbChipGift 50, nDbMine 100 and nDbMineGift 30 give 1000
    /// - (250 + 130) = 620. int arithmetic is unchecked by default, so very large totals wrap
    /// instead of throwing. These are methods, not fields, so Newtonsoft never writes them; each
    /// side recomputes them from the fields it received.
    /// </summary>
    public int nProfit()
    {
        return nTotalInOutChip - (nDbChipTotal() + nDbMineTotal());
    }
    public int nDbChipTotal()
    {
        return nDbChip + nDbChipGift;
    }
    public int nDbMineTotal()
    {
        return nDbMine + nDbMineGift;
    }

    // 베팅수
    public int nBetChip; // 라운드 최종 베팅칩 . (userMsp.BetChip)
    public double fBetEarningRate;

    // 로또구매횟수
    public int nLottoBuyMine; // 로또 구매 광부칩
    public int nLottoBuyChip; // 로또 구매 의적칩

    public double fLottoEarningRate;

    // 접속
    public int nPcWebCnt;
    public int nAosApkCnt;
    public int nAosWebCnt;
    public int nIosWebCnt;

    // 기타
    public int nMateInitMine;
    public int nGiftTotalChip;
    public int nGiftAttendC;
    public int nGiftLottoC;
    public int nGiftMissionC;
    public int nGiftSystemC;
    public int nGiftTotalMine;
    public int nGiftLostM;
    public int nGiftRankerM;
    public int nGiftAttendM;
    public int nGiftMissionM;
    public int nGiftSystemM;
    public int nGiftMentorM;
    public int nGiftMateM;

    /// <summary>
    /// Chip gifts with the lotto share taken out. Example: nGiftTotalChip 500 and nGiftLottoC 120
    /// give 380.
    /// </summary>
    public int nGiftChip()
    {
        return nGiftTotalChip - nGiftLottoC;
    }
    /// <summary>
    /// Remainder after the mission, system and lotto chip gifts. nGiftAttendC is not subtracted, so
    /// attendance gifts stay inside it. Example: 500 - (100 + 80 + 120) = 200.
    /// </summary>
    public int nGiftChipEtc()
    {
        return nGiftTotalChip - (nGiftMissionC + nGiftSystemC + nGiftLottoC);
    }
    /// <summary>
    /// Remainder after the lost, ranker, attendance and mission mine gifts. nGiftSystemM,
    /// nGiftMentorM and nGiftMateM are not subtracted, so they stay inside this remainder. Example:
    /// 900 - (100 + 200 + 150 + 50) = 400.
    /// </summary>
    public int nGiftMineEtc()
    {
        return nGiftTotalMine - (nGiftLostM + nGiftRankerM + nGiftAttendM + nGiftMissionM);
    }
    /// <summary>
    /// Annually gives a four-digit year, Monthly gives "yy-MM", and every other period type falls
    /// through to "MM-dd". szDate is parsed again on each call, so a null or unreadable value
    /// throws here rather than when the packet arrives.
    /// </summary>
    public string GetDateStr(PeriodType eSelType)
    {
        string szDateF = DateTime.Parse(szDate).ToString("MM-dd");
        if (eSelType == PeriodType.Annually)
        {
            szDateF = DateTime.Parse(szDate).ToString("yyyy");
        }
        else if (eSelType == PeriodType.Monthly)
        {
            szDateF = DateTime.Parse(szDate).ToString("yy-MM");
        }
        return szDateF;
    }
}

/// <summary>
/// Same field names and types as pktServer_RankerResult, so JSON for one fills the other. Under
/// Newtonsoft's default settings, a field added to only one of them is ignored when reading into
/// the other.
/// </summary>
[Serializable]
public class pktCrmDice_Ranker
{
    // 회차
    public int nRound;

    // 회차시간
    public string szDate;

    // 수익
    public int nProfitFund; // 광부수익(PREF_FUND)
    public int nProfitChip; // 의적수익(PREF_PROFIT) ==>qSET_ROUND_PROFIT
    public int nProfitChip_U; // BIG_RANKER_USER 하나의 레코드에서 유저칩잔고(pUser.Chip) - 자샹한 유저 PREF_BET_CHIP합산
    public int nProfitChip_B; // BIG_RANKER_BANK 하나의 레코드에서 유저칩잔고(TI)(pUser.Chip) - 은행_칩(pBank.Chip) 잔고

    // 지급내역
    public int nTotalPrize;
    public int nGiveUser_M; // 광부 차감된 유저 인원수
    public int nGiveCnt_1; // 1등 당첨자 수
    public int nGiveCnt_2; // 2등 당첨자 수

    // 광부
    public int nDbMine; // 광부이동 db에서 유태표 걸어오기 (빈지출)

    // 배팅
    public int nDbChip; // 의적이동 db에서 유태표 걸어오기

    // 베팅수
    public int nTotalBetChip; // 라운드 최종 베팅칩 . (userMsp.BetChip)
    public int nRoundBetChip; // 라운드별 합산 베팅칩 - 라운드가 끝났을 때, 그 라운드에 베팅된 모든 베팅 칩을 Summation . (라운드 칩이동에서 베팅으로 소비된칩의 절대값으로 확인할 수 있음.
    public int nBetChipAvg_U; // 평균 베팅칩(유저)

    // 방문
    public int nHau; // (DB) 현재 msp being played
    public int nDau; //(DB) 오늘 msp played

    // 신규가입
    public int nNewUser; // (DB) 신규 가입


    // 접속
    public int nPcWebCnt; // PCW 웹 방문자 수 (todayPlayRoom.PcWebCnt)
    public int nAosWebCnt; // MBW 웹 방문자 수 (todayPlayRoom.AosWebCnt)
    public int nAosApkCnt; // MBA 접속자 수 (todayPlayRoom.AosApkCnt)
}

/// <summary>
/// Same field names and types as pktServer_LottoResult, so JSON for one fills the other. A field
/// added to only one of them is ignored when reading into the other.
/// </summary>
[Serializable]
public class pktCrmDice_Lotto
{
    // 회차
    public int nRound;

    // 회차시간 / 날짜(Db년월일)
    public string szDate;

    // 로또당첨번호
    public string szNumber;

    // 이월
    public int nTransfer; // 이월금(LOTTO.TransferChip)

    // 판매
    public int nPrice_C; // 판매단가(의적) = 100
    public int nPrice_M; // 판매단가(광부) = 1

    // 상금
    public int nInitPrize; // 초기상금 = 0

    // 로또구매
    public int nSellAll; // 구매금 총계
    public int nSellCnt; // 구매수 총계

    // 로또구매횟수
    public int nBuyUser; // 복권 구매 유저 수

    // 지급내역 (pBigRanker)
    public int nTotalPrize;
    public int nPrize_1; // 1등 상금
    public int nWinCnt_1; // 1등 당첨자 수
    public int nPrize_2; // 2등 상금
    public int nWinCnt_2; // 2등 당첨자 수

    // 사용한 응모권
    public int nTakeChip; // 피라미드에 받은 금액 사용한 복권
    public int nTake_M; // 피라미드에 적체 된 광부칩 (이월금)
    public int nLotto_M; // 유저가 복권으로 지급 받은 광부칩
    public int nLost_M; // 당첨 실패로 소각처리된 광부칩

    // 광부
    public int nDbMine; // 광부이동 db에서 유태표 걸어오기 (빈지출)
}
#endregion

/// <summary>
/// Command names held as const strings. Their values are copied into calling code at compile time,
/// so changing one requires every user to be rebuilt.
/// </summary>
public class PacketCmd
{
    public const string GET_TOKEN_EMAIL = "GetTokenEmail";
    public const string GET_QID_LOGIN = "GetQid";
    public const string POLLING_QR_LOGIN = "QrPolling";
    public const string GUEST_IN = "GuestIn";
    public const string LOGIN_TOKEN = "LoginToken";
    public const string ADMIN_LOGIN = "AdminLogin";
    public const string GUEST2LOGIN = "Guest2Login";
    public const string ROOM_DATA = "RoomInfo";
    public const string TODAY_INFO = "TodayInfo";
    public const string GOTO_ROOM = "GotoRoom";
    public const string LEAVE_ROOM = "LeaveRoom";
    public const string KICKOUT = "KickOut";
    public const string USER_ASSET = "UserAsset";

    public const string BROAD_TIME_BET = "BroadTimeBet";
    public const string BROAD_TIME_DICE = "BroadTimeDice";

    public const string BETTING_BLOCK = "BlockBet";
    public const string BROAD_BLOCK_BET = "BroadBlockBet";
    public const string USER_RESULT = "UserResult";

    public const string USER_CHAT = "Chat";
    public const string BROAD_USER_CHAT = "BroadChat";

    public const string BROAD_JACKPOTLIST = "BroadJackpotList";
    public const string BROAD_NOTICE = "BroadNotice";

    public const string GIFT_LIST = "GiftList";
    public const string GIFT_RECEIVE = "GiftReceive";
    public const string GIFT_NEW = "GiftNew";

    public const string RANKER_ANNOUNCE_B = "BroadRankerAnnounce";
    public const string RANKER_LIST = "RankList";
    public const string RANKER_RESET = "RankerReset"; // 관리자용 초기화

    public const string LOTTO_ANNOUNCE_B = "BroadLottoAnnounce";
    public const string LOTTO_BUY = "LottoBuy";
    public const string LOTTO_BUY_BROAD = "BroadLottoBuy";
    public const string LOTTO_RESULT = "LottoResult";
    public const string LOTTO_HISTORY = "LottoHistory";

    public const string MATE_INFO = "MateInfo";
    public const string MATE_BET = "MateBet";
    public const string MATE_BET_BROAD = "BroadMateBet";
    public const string MATE_HISTORY = "MateHistory";

    public const string PROFIT_RANK_LIST = "ProfitRankList";
    public const string JACKPOT_RANK_LIST = "JackpotRankList";
    public const string LOTTO_RANK_LIST = "LottoRankList";

    public const string MENTOR_SET = "MentorSet";

    public const string ADMIN_USER_RANK = "AdminUserRank";
    public const string DAILY_JACKPOT_RANK = "DailyJackpotRank";
    public const string WEEKLY_MINE_RANK = "WeeklyMineRank";
    public const string MONTHLY_MENTOR_RANK = "MonthlyMentorRank";

    public const string MISSION_DAILY = "MissionDaily";

    public const string LOTTO_BUYER_LIST = "LottoBuyerList";

    public const string BLOCK_COUNT_LIST = "BlockCountList";

    public const string LUCKY_ANNOUNCE_B = "BroadLuckyAnnounce";
    public const string LUCKY_SHOT = "LuckyShot";
    public const string LUCKY_RESULT_B = "BroadLuckyResult";

    // 친구
    public const string FRIEND_LIST = "FriendList";
    public const string SEARCH_USER = "SearchUser";
    public const string SEND_CHIP = "SendChip";
    public const string SEND_CHIP_LOG = "SendChipLog";

    public const string ITEM_BUY = "ItemBuy";
    public const string ITEM_USE = "ItemUse";
    public const string CHIPBOX_UNPACK = "ChipboxUnpack";

    public const string ITEM_NFT_INVEN = "UserNftItemList";

    // Admin Logger
    public const string TRACE_CLIENT = "TraceClient";
    public const string ADMIN_CHEAT = "AdminCheat";
    /// <summary>
    /// Holds the same string as ADMIN_CHEAT, so both constants denote one command and cannot be
    /// told apart by value.
    /// </summary>
    public const string ADMIN_CHEAT2 = "AdminCheat";

    // Token Telegram
    public const string GET_TOKEN_TELEGRAM = "GetTokenTelegram";
    public const string TON_TRADE_TOKEN = "BuyPointWithTonToken";

    public const string NUMI_BALANCE = "NumiBalance";
    public const string EXCHANGE_RATE = "GetAmountOut";
    public const string CHARGECHIP_QR = "ChargeChipQr";
    public const string CHARGECHIP_FINISH = "ChargeChipFinish";

    public const string NFT_MINT_GET_QR = "ItemMintQrStart";
    public const string NFT_MINT_FINISHED = "ItemMintQrFinish";

    public const string NFT_REDEEM_GET_QR = "ItemBurnQrStart";
    public const string NFT_REDEEM_FINISHED = "ItemBurnQrFinish";

    // Telegram Admin
    public const string ADMIN_GET_POINT = "GetPoint";
}

/// <summary>
/// These codes are mutable static ints, not const. They can be reassigned at run time and cannot be
/// used as switch case labels.
/// </summary>
public class ReturnCode
{
    /// <summary>
    /// Two different values are defined: 0 here and 1 in OK. A test against one does not match the
    /// other.
    /// </summary>
    public static int RERURN_SUCCESS = 0;
    public static int OK = 1;

    public static int Invalid_IP = 20404;
    public static int USERNAME_EMPTY = 20502;
    public static int UserStatusError = 30001;
    public static int UserUpdateError = 30002;
    public static int Duplicated_Account = 30003;
    public static int Invalid_Account = 30004;
    public static int Invalid_Version = 30008;
    public static int Invalid_Token = 30009;
    public static int Max_User = 30010;
    public static int Max_Room_User = 30025;
    /// <summary>
    /// Out of numeric order: 30006 and 30007 sit after 30025. Check the whole list for a clash
    /// before adding a code, not just the last entry.
    /// </summary>
    public static int Insufficient_Chip = 30006;
    public static int Invalid_Betting_Time = 30007;
    public static int Not_Admine = 30018;

    public static int GiftEmptyError = 30044;
    public static int GiftReceiveError = 30045;
    public static int GiftReceiveLimitTimeError = 30046;

    public static int Mentor_Already_Registed = 30051;
}
