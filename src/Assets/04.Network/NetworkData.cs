/*
 * Defines the serializable packet shapes exchanged with the server, grouped by feature: generic
 * envelopes, token exchange, login, rooms, play, betting, lotto and rankings. Most are plain data;
 * a few fill defaults at construction from Global.instance or HttpManager, so those singletons or
 * statics must be ready before the packets are built. Newtonsoft.Json skips the fields marked
 * JsonIgnore, which pktRoomInfo.InitSet fills locally. pktLotto_Result turns its comma-separated
 * winning-number text into integers.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Envelope with an action name and an untyped JObject payload that the receiver reads by key.
/// </summary>
[System.Serializable]
public class pktReq
{
    public string action;
    public JObject data;
}


#region ----------------------- 네트워크간 공통 -----------------------
/// <summary>
/// Typed reply envelope; because result starts at 1, a reply that omits it deserializes as the
/// normal-pass case.
/// </summary>
[System.Serializable]
public class pktPack<T>
{
    public string action;
    public string message;

    //0:검증 실패로 연결 끊어버림. 
    //1:정상 통과
    //2:오류발생. errmsg 전달. 클라는 종료
    public int result = 1;
    public T data;
}

/// <summary>
/// Second request envelope form using Cmd and Data as member names.
/// </summary>
[System.Serializable]
public class pktReq2
{
    public string Cmd;
    public JObject Data;
}
/// <summary>
/// Same header as pktPack&lt;T&gt; without a payload, so it can be read when only action, message
/// and result are needed.
/// </summary>
public class pktPack
{
    public string action;
    public string message;

    //0:검증 실패로 연결 끊어버림. 
    //1:정상 통과
    //2:오류발생. errmsg 전달. 클라는 종료
    public int result = 1;
}
/// <summary>
/// Success flag, error text and typed payload in one reply.
/// </summary>
[System.Serializable]
public class pAck<T> //pAck 로도 공통 response 사용
{
    public bool bSuccess;
    public string szError;
    public T Data;
}


#endregion
#region -------------------------------------------- Token --------------------------------------------
[System.Serializable]
public class pktNumiBalanceReq
{
    public string szIdToken;
}
[System.Serializable]
public class pktNumiBalanceAck
{
    /// <summary>
    /// Holds the balance, chip count and exchange rate together, so one reply can refresh all
    /// three.
    /// </summary>
    public double fNumi;
    public int nMyChip;
    public double fExRate;
}
[System.Serializable]
public class pktExchangeRateReq
{
    public string type;  //toNumi, toChip
    public double quantity;
}
[System.Serializable]
public class pktExchangeRateAck
{
    public string type;  //toNumi, toChip
    public double amountOut;
    public double exRate;
}
[System.Serializable]
public class pktBuyChipStartReq
{
    /// <summary>
    /// Amounts travel as strings here, unlike the double fields in the other exchange packets.
    /// </summary>
    public string szAmountIn;
    public string szAmountOut;
}
[System.Serializable]
public class pktBuyChipStartAck
{
    public string szTradeId;
}
[System.Serializable]
public class pktBuyChipFinishReq
{
    public string tradeId;
    public string txHash;
    public string address;
}
[System.Serializable]
public class pktBuyChipFinishAck
{
    public string tradeId;
    public double point;
    public double amountIn;
    public double amountOut;
    public string txHash;
}
/// <summary>
/// Every field is a string, including the chip count and amounts.
/// </summary>
[System.Serializable]
public class pktBuyChipFinish
{
    public string szTradeId;
    public string szMyChip;
    public string szAmountIn;
    public string szAmountOut;
    public string szTxHash;
}
[System.Serializable]
public class pktAdminGetPointReq
{
    /// <summary>
    /// Default event code sent when the caller does not assign one.
    /// </summary>
    public string eventCode = "test-GetPointEvent";
}
[System.Serializable]
public class pktAdminGetPointAck
{
    public string eventCode;
}
#endregion
#region -------------------------------------------- Login --------------------------------------------
//텔레그램 로그인
[System.Serializable]
public class pktGetTokenWithTelegramReq
{
    public string initData;
}
//텔레그램 로그인
[System.Serializable]
public class pktGetTokenWithTelegramAck
{
    public string accessToken;
    public string refreshToken;

    /// <summary>
    /// These defaults stay if the reply leaves the expiry fields out.
    /// </summary>
    public int accessExpire = 60;
    public int refreshExpire = 10840;
}
//이메일 맥어드레스 검사
[System.Serializable]
public class pktGetTokenWithEmailReq
{
    public string szEmail;
}
//이메일 맥어드레스 검사
[System.Serializable]
public class pktGetTokenWithEmailAck
{
    public string szAccessToken;
    public string szNickname;
    public string szRefreshToken;

    /// <summary>
    /// Same fallback expiry values as the Telegram login ack.
    /// </summary>
    public int nAccessExpire = 60;
    public int nRefreshExpire = 10840;
}


//지갑연동
[System.Serializable]
public class pktTonTokenReq
{
    public double amountIn;
    public double amountOut;
}
//지갑연동
[System.Serializable]
public class pktTonTokenAck
{
    public string tradeId;
    public double exRate;
    public double point;
    public string receiveAddress;
}


//웹지급 중복
[System.Serializable]
public class pktKickOut
{
    public string szMsg;
}
//wallet QR
[System.Serializable]
public class pktGetQidReq
{
}
//wallet QR
[System.Serializable]
public class pktGetQidAck
{
    public string szQid;
}
//wallet QR
[System.Serializable]
public class pktQrPollingReq
{
    public string szQid;
}
//wallet QR
[System.Serializable]
public class pktQrPollingAck
{
    public string szToken;
}
[System.Serializable]
public class pktRechargeGoldAck
{
    public int nMyChip;
}
#endregion
#region -------------------------------------------- Game Start --------------------------------------------
[System.Serializable]
public class pktGuestInReq
{
    public string szDeviceId;
    public int ePlatform;
    /// <summary>
    /// Global.instance.PACKET_VER is read at construction, so Global must exist before this packet
    /// is built.
    /// </summary>
    public int nPacketVer = Global.instance.PACKET_VER;
}
[System.Serializable]
public class pktGuestInAck
{
    public pktRoomInfo[] pRooms;
}
[System.Serializable]
public class pktLoginTokenReq
{
    public int ePlatform;
    public string szReferrer;
    public int nPacketVer = Global.instance.PACKET_VER;
    /// <summary>
    /// Copies HttpManager.META_TOKEN at construction; assigning the token afterwards does not
    /// update an existing request.
    /// </summary>
    public string szToken = HttpManager.META_TOKEN;
}
[System.Serializable]
public class pktLoginAck
{
    public string szNickname;
    public int eUserType;
    public pktAsset pAsset;
    public int nTotalProfit;
    public List<string> szLottosList;
    public pktRankLive[] pRankLives;
    public pktRoomInfo[] pRooms;
    public int[] nShopItems;
    public pktItem[] pInvens;
    public string szReferralCode;
    public string szMentorName;
}

/// <summary>
/// eType, nUser, nMaxUser, nChipList and szName are serialized; nMaxChip, nMaxBet and nRoomId are
/// JsonIgnore and stay 0 until InitSet runs.
/// </summary>
[System.Serializable]
public class pktRoomInfo
{
    public RoomType eType = RoomType.Min_1_10_100;
    public int nUser = 1;
    public int nMaxUser = 10;
    [Newtonsoft.Json.JsonIgnore]
    public int nMaxChip = 0;
    public List<int> nChipList = new List<int>();
    [Newtonsoft.Json.JsonIgnore]
    public int nMaxBet = 0;
    [Newtonsoft.Json.JsonIgnore]
    public int nRoomId = 0;
    public string szName = null;
    /// <summary>
    /// Returns true while the room still has space; for example 1 of 10 users gives true, and 10 of
    /// 10 gives false.
    /// </summary>
    public bool IsEmpty()
    {
        return nUser < nMaxUser;
    }
    /// <summary>
    /// Number of digits in the largest chip; 100 gives 3, 1000 gives 4, and 0 before InitSet gives
    /// 1.
    /// </summary>
    public int nMaxChipLen
    {
        get { return nMaxChip.ToString().Length; }
    }

    /// <summary>
    /// Appends to nChipList without clearing it, so each call adds three more entries; a room type
    /// other than the two handled leaves the list and nMaxChip unchanged.
    /// </summary>
    public void InitSet(int k)
    {
        nRoomId = k;
        if(eType == RoomType.Min_1_10_100)
        {
            nChipList.Add(1);
            nChipList.Add(10);
            nChipList.Add(100);
            nMaxChip = 100;
        }
        else if(eType == RoomType.Min_10_100_1000)
        {
            nChipList.Add(10);
            nChipList.Add(100);
            nChipList.Add(1000);
            nMaxChip = 1000;
        }
        // The bet cap is nine times the largest chip: 100 gives 900 and 1000 gives 9000, while an
        // unhandled type with nMaxChip 0 gives 0.
        nMaxBet = nMaxChip * 9;
    }
}
[System.Serializable]
public class pktRoomDataReq
{
    /// <summary>
    /// Flags asking the server to include the triple and sum text for each room in pktRoomDataAck.
    /// </summary>
    public bool bTriple = false;
    public bool bSum = false;
}
[System.Serializable]
public class pktRoomDataAck
{
    public pktRoom[] pRooms;
}
[System.Serializable]
public class pktRoom
{
    public pktRoomInfo pInfo;
    public string szTriple;
    public string szSum;
}

[System.Serializable]
public class pktAsset
{
    public int nChip;
    public int nMine;
}
#endregion
#region -------------------------------------------- Room --------------------------------------------
[System.Serializable]
public class pktGotoRoomReq
{
    public string szName;
    public int nPacketVer = Global.instance.PACKET_VER;
}
[System.Serializable]
public class pktGotoRoomAck
{
    public PlayStatusType eStatus;   //재입장 시 현재 게임 진행 상태
    public int nSecondToBet;
    public int nGiftNewCnt;     //새로 도착한 선물 개수

    /// <summary>
    /// Starts empty so that a reply leaving these out still gives empty lists instead of null.
    /// </summary>
    public List<pktBlockBet> myBet = new List<pktBlockBet>();
    public List<pktBlockBet> TotalBet = new List<pktBlockBet>();
    public pktLotto_Brief pLottoInfo = new pktLotto_Brief();
    public int nMyLottoCnt;
    public pktRanker_Brief pRankerInfo = new pktRanker_Brief();
}
[System.Serializable]
public class pktTodayInfoReq
{
}
[System.Serializable]
public class pktTodayInfoAck
{
    public string szDate;       //현재 날짜
    public int nMateBlockNo;      //오늘의 조합 블록 번호

    public bool bEventNow;        //오늘의 미션 진행 중 여부
    public int nMissionTarget;
    public int nMissionCurrent;
}
#endregion
#region -------------------------------------------- Game Play --------------------------------------------
[System.Serializable]
public class pktBlockBet
{
    public int nBlockNo;
    public int nBetChip;
}
[System.Serializable]
public class pktLeaveRoom
{
}

[System.Serializable]
public class pktBroadPlayBet
{
    public int nSecondToBet;
    public int nUserCnt;
    public int nLoginCnt;
    public int nGuestCnt;
    public int nTotalUserCnt;
}
[System.Serializable]
public class pktBroadPlayDice
{
    public List<int> blocks;
    public int nTotalBet;
    public int nBetUserCnt;
    public int nEventBlockNo;      //event 블락 번호(from. today's block)
    public string szDiceRand;
    /// <summary>
    /// Starts as three zeros; deserialization replaces the whole array with whatever length the
    /// server sends.
    /// </summary>
    public int[] nDices = new int[3];
}
#endregion
#region -------------------------------------------- Result --------------------------------------------
[System.Serializable]
public class pktRankLive
{
    public int nStageCnt;
    public int nScore;
}
[System.Serializable]
public class pktUserResult
{
    public int nPrizeChip;     //라운드 배팅 당첨금
    public int nMyChip;    //나의 보유 칩
    public int nTotalProfit;
    public pktRankLive[] pRankLives;
}
#endregion
#region -------------------------------------------- Betting Proc. --------------------------------------------
[System.Serializable]
public class pktBettingReq
{
    public int nBlockNo;
    public int nBetChip;
}
[System.Serializable]
public class pktBettingAck
{
    public int nBlockNo;
    public int nMyBlockBet;
    public int nMyTotalBet;
    public int nMyChip;     //보유칩
}
[System.Serializable]
public class pktBroadBetting
{
    public string szName;
    public int nBlockNo;
    public int nAddBet;     //베팅된 칩
    public int nBlockBet;    //해당 블록 베팅 개수
    public int nTotalBet;    //total 베팅 개수
    public int nBetUserCnt;
}
[System.Serializable]
public class pktBroadBlockBet
{
    public string szBet;        //blockNo(index) #Bet
}
#endregion

#region -------------------------------------------- Mine Lotto --------------------------------------------
[System.Serializable]
public class pktLotto_Brief
{
    public int nTotalPrize;
    public int nSecToOpen;
    public string szWinners;
    public int nWinPrize;
    public int nRound;
    public int nPriceChip;
    public int nPriceMine;     
    public int nTransferCnt;

    /// <summary>
    /// Picks the price for the chosen currency: the mine price when bByChip is false, otherwise the
    /// chip price.
    /// </summary>
    public int GetPrince(bool bByChip)
    {
        if (!bByChip) return nPriceMine;
        else return nPriceChip;
    }
}
[System.Serializable]
public class pktLotto_BroadAnnounce
{
    public int nSecShowTime;
    public int nBallSet;
    /// <summary>
    /// Created up front so a reply without these objects still has non-null instances to read.
    /// </summary>
    public pktLotto_Result pResult = new pktLotto_Result();
    public pktLotto_Brief pNextInfo = new pktLotto_Brief();
}
[System.Serializable]
public class pktLotto_BuyReq
{
    public string szLottoNumber;
    public bool bByChip;  //Chip ? mine
    public int nPrice;   //현재가. 검증용
}
[System.Serializable]
public class pktLotto_BuyAck
{
    public string szLottoNumber;
    public pktAsset pAsset;
}
[System.Serializable]
public class pktLotto_BroadBuy
{
    public int nRound;
    public int nPrize;
    public int nPriceChip;
    public int nPriceMine;
    public int nSellPaper;
    public int nBuyUser;
    public int nSumChipMine;
}
[System.Serializable]
public class pktLotto_HistoryReq
{
    public int nCount;
}
[System.Serializable]
public class pktLotto_HistoryAck
{
    public pktLotto_Result[] pRounds;
    public int[] nMyWinRounds;
}

[System.Serializable]
public class pktLotto_Result
{
    public int nRound;
    public string szDate;
    public int nTotalPrize;
    public int nPrize_1;
    public int nWinCnt_1;
    public int nPrize_2;
    public int nWinCnt_2;
    public string szWinNumber;
    public int nSellPaperCnt;
    public int nBuyUserCnt;
    /// <summary>
    /// Converts the first four comma-separated entries; "3,15,22,40" gives [3,15,22,40]. Extra
    /// entries are ignored, fewer than four throws IndexOutOfRangeException, non-numeric text
    /// throws FormatException, and a null string throws before the split.
    /// </summary>
    public int[] GetWInNumber()
    {
        var list = szWinNumber.Split(',');
        var ret = new int[4];
        for (int i = 0; i < 4; i++)
        {
            ret[i] = System.Convert.ToInt32(list[i]);
        }
        return ret;
    }
}

[System.Serializable]
public class pktLottoBuyerListReq
{
}
[System.Serializable]
public class pktLottoBuyerListAck
{
    public pktLottoBuyer[] pBuyers;
}
[System.Serializable]
public class pktLottoBuyer
{
    public string szName;
    public int nCount;
}
#endregion

#region -------------------------------------------- Ranker Summit --------------------------------------------
[System.Serializable]
public class pktRankerReq
{
    public int nCount;
}
[System.Serializable]
public class pktRankerAck
{
    /// <summary>
    /// One list per ranking type, each carrying the caller's own rank next to the shown ranks.
    /// </summary>
    public pktRankerList[] ranklists;
}
[System.Serializable]
public class pktRankerList
{
    public int eType;
    public int nTotalPrize;
    public int nMinStage;
    public pktRanker pMyRank;
    public pktRanker[] pRanks;
}
[System.Serializable]
public class pktRanker
{
    public int nRank;
    public string szName;
    public int nStageCnt;
    public int nScore;
    public int nPrize;
    public bool bValid;
}
[System.Serializable]
public class pktRanker_Brief
{
    /// <summary>
    /// Zero defaults mean an announcement without a brief shows no prize and no countdown.
    /// </summary>
    public int nTotalPrize = 0;
    public int nSecToOpen = 0;
}
[System.Serializable]
public class pktRanker_BroadAnnounce
{
    public int nSecShowTime;
    public int nTotalPrize = 0;
    public pktRanker_Brief pInfo = new pktRanker_Brief();
    public pktRanker[] pRankers_1;
    public pktRanker[] pRankers_2;
    public int nProfitServer;
    public int nProfitFund;
}
#endregion
