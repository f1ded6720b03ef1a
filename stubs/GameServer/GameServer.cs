// Stand-in for the game's WebSocket server (the real one is not here). It listens on this machine at the address
// of the setting SOCIALDICE_URL_WSS (as Global.URL_WSS reads it; by default ws://127.0.0.1:8080) and answers each
// request {"Cmd","Data"} with {"Cmd","data","Error"}, computed from the request and one in-memory record a player.
// It starts no rounds: an operator's `push {json}` line on standard input sends a message to every client; a pushed
// BroadTimeDice then settles the round on the records (prizes by the game's block table, ranker lives, jackpots).
// The sign-ins it stands for (Telegram, e-mail) sign in whoever asks. The wallet (a sign-in and billing service) never
// acts on its own: a line `scan` signs the newest QR waiting in, and a pushed ChargeChipFinish / ItemMintQrFinish /
// ItemBurnQrFinish completes the open trade that it names, on the record that opened it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GameServer
{
    public class Player
    {
        public string szNickname;
        public int eUserType = 1;           // UserType.USER_NORMAL; 8 is USER_ADMIN_SUPER
        public int nChip = START_CHIP;
        public int nMine = 20;
        public string szMentorName = "";
        public string szReferrer = "";
        public Dictionary<int, int> mapBet = new Dictionary<int, int>();
        public int TotalBet => mapBet.Values.Sum();
        public Dictionary<int, Item> mapItem = new Dictionary<int, Item>();     // by item number
        public List<string> szLottos = new List<string>();
        public int[] nStageCnts = new int[2], nRankPrizes = new int[2], nRankBets = new int[2];   // each ranker list since its reset
        /// List 1: 100 x prizes / bets; list 2: prizes less bets.
        public int RankScore(int i) => i == 1 ? nRankPrizes[1] - nRankBets[1] : nRankBets[0] == 0 ? 0 : (int)(100L * nRankPrizes[0] / nRankBets[0]);
        public int nMateCount, nMateBet;
        public double fNumi;
        public List<Item> nfts = new List<Item>();                            // minted: nSn is the token id
        public List<object> pSendLogs = new List<object>();                   // newest first
        public List<(int nPrize, DateTime dt)> jackpots = new List<(int, DateTime)>(), lottoWins = new List<(int, DateTime)>();
        public List<(int nBet, DateTime dt)> jackpotBets = new List<(int, DateTime)>();   // each jackpot's bet: its prize / the block's nWinTimes
        public int nStageCnt;                                                   // the settled rounds it bet in
        public int Profit => nChip - START_CHIP;
    }

    public class Item { public int nSn, nItemNo, nCount; }

    /// The item table that the game ships (src/Assets/Resources/Table/tb_Dice_Item.xml): price, amount, type.
    static readonly Dictionary<int, XElement> ITEMS = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "tb_Dice_Item.xml"))
        .Descendants("Object").ToDictionary(o => (int)o.Attribute("nNo"));
    /// The block table (src/Assets/Resources/Table/tb_Dice_Block.xml): what each block pays, bet x nWinTimes.
    static readonly Dictionary<int, int> BLOCK_TIMES = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "tb_Dice_Block.xml"))
        .Descendants("Object").ToDictionary(o => (int)o.Attribute("nNo"), o => (int)o.Attribute("nWinTimes"));
    static readonly int[] SHOP_ITEMS = ITEMS.Values.Where(o => (int)o.Attribute("nPrice") > 0).Select(o => (int)o.Attribute("nNo")).ToArray();
    const int LOTTO_PRICE = 30, MINT_PRICE = 300, START_CHIP = 10000, NUMI_TO_CHIP = 100, TON_TO_POINT = 1000;
    int m_nLottoPool;
    JObject m_luckyRound;       // the last lucky bag pushed, until someone shoots it
    int m_nRankerPool = 1000;   // the ranker's pool and next show, as the last pushed BroadRankerAnnounce set them
    DateTime m_dtRanker = DateTime.UtcNow.AddHours(1);
    readonly Dictionary<string, (Player player, double fIn)> m_mapTrades = new Dictionary<string, (Player, double)>();     // the wallet's open trades
    int m_nTradeNo, m_nTokenId = 1000;
    readonly Dictionary<DateTime, int> m_mapMateWins = new Dictionary<DateTime, int>();     // rounds the day's mate block won

    class Client
    {
        public WebSocket socket;
        public Task sending = Task.CompletedTask;   // the messages go out in the order they were sent
        public Player player;               // null: a guest
        public int nRoom = -1;
    }

    static readonly string[] ROOM_NAMES = { "Table_1", "Table_2" };
    const int MAX_USER = 10;

    readonly object m_lock = new object();
    readonly List<Client> m_clients = new List<Client>();
    readonly Dictionary<string, Player> m_mapToken = new Dictionary<string, Player>();      // token -> record
    readonly Dictionary<string, string> m_mapQid = new Dictionary<string, string>();        // qid -> token
    HttpListener m_listener;
    public Action<string> Log = Console.WriteLine;

    public Player Find(string szNickname)
    {
        lock (m_lock) return m_mapToken.Values.FirstOrDefault(p => p.szNickname == szNickname);
    }

    /// Listens at a ws:// address on this machine.
    public void Start(string url)
    {
        m_listener = new HttpListener();
        m_listener.Prefixes.Add(url.Replace("ws://", "http://").TrimEnd('/') + "/");
        m_listener.Start();
        Task.Run(AcceptLoop);
    }

    public void Stop()
    {
        m_listener?.Close();
        lock (m_lock)
            foreach (var c in m_clients) c.socket.Abort();
    }

    async Task AcceptLoop()
    {
        while (m_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await m_listener.GetContextAsync(); }
            catch (Exception) { return; }
            if (!ctx.Request.IsWebSocketRequest) { ctx.Response.StatusCode = 400; ctx.Response.Close(); continue; }
            var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            var client = new Client { socket = ws };
            lock (m_lock) m_clients.Add(client);
            _ = Task.Run(() => Receive(client));
        }
    }

    async Task Receive(Client client)
    {
        var buffer = new byte[64 * 1024];
        var sb = new StringBuilder();
        try
        {
            while (client.socket.State == WebSocketState.Open)
            {
                var r = await client.socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) break;
                sb.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
                if (!r.EndOfMessage) continue;
                var text = sb.ToString();
                sb.Clear();
                lock (m_lock) Handle(client, JObject.Parse(text));
            }
        }
        catch (Exception e) { Log("# closed: " + e.Message); }
        lock (m_lock) m_clients.Remove(client);
    }

    void Send(Client client, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        client.sending = client.sending.ContinueWith(async _ =>
        {
            try { await client.socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { }
        }).Unwrap();
    }

    static string Pack(string cmd, object data, string error = "") =>
        JsonConvert.SerializeObject(new { Cmd = cmd, data, Error = error });

    /// The operator's push: sends the message as it is to every client.
    /// The winners it names (jackpots, lotto, a lucky bag) go into the records, for the rank lists; dice settle the round.
    public void Push(string json)
    {
        lock (m_lock)
        {
            var msg = JObject.Parse(json);
            var data = msg["data"] as JObject;
            switch ((string)msg["Cmd"])
            {
                case "BroadJackpotList":
                    foreach (var j in data?["pJackpots"] ?? new JArray())
                    {
                        var winner = Named((string)j["szName"]);
                        winner.jackpots.Add(((int)j["nPrizeChip"], DateTime.UtcNow));
                        winner.jackpotBets.Add(((int)j["nPrizeChip"] / BLOCK_TIMES.GetValueOrDefault((int)j["nBlockNo"], 1), DateTime.UtcNow));
                    }
                    break;
                case "BroadLottoAnnounce":
                    var next = data?["pNextInfo"];
                    foreach (var name in ((string)next?["szWinners"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                        Named(name).lottoWins.Add(((int?)next["nWinPrize"] ?? 0, DateTime.UtcNow));
                    break;
                case "BroadLuckyAnnounce":
                    m_luckyRound = data;
                    break;
                case "ChargeChipFinish":
                case "ItemMintQrFinish":
                case "ItemBurnQrFinish":
                    Finish((string)msg["Cmd"], data);
                    return;
                case "BroadRankerAnnounce":
                    m_nRankerPool = (int?)data?["pInfo"]?["nTotalPrize"] ?? 0;
                    m_dtRanker = DateTime.UtcNow.AddSeconds((int?)data?["pInfo"]?["nSecToOpen"] ?? 0);
                    break;
            }
            foreach (var c in m_clients) Send(c, json);
            if ((string)msg["Cmd"] == "BroadTimeDice") Settle(data["blocks"].Select(b => (int)b).ToList());
        }
    }

    /// The server's part of a round (the game's emulator: CalcUsersPrize, trySendJackpot): each bet on a winning
    /// block pays bet x nWinTimes, a prize of 6 times or more is a jackpot; the bets are cleared and each bettor's
    /// clients get their UserResult.
    void Settle(List<int> blocks)
    {
        if (blocks.Contains(MateBlock(DateTime.UtcNow))) m_mapMateWins[DateTime.UtcNow.Date] = m_mapMateWins.GetValueOrDefault(DateTime.UtcNow.Date) + 1;
        foreach (var p in m_mapToken.Values.Where(p => p.TotalBet > 0).ToList())
        {
            int nBet = p.TotalBet, nPrize = 0;
            foreach (var bet in p.mapBet.Where(b => b.Value > 0 && blocks.Contains(b.Key)))
            {
                int times = BLOCK_TIMES.GetValueOrDefault(bet.Key);
                nPrize += bet.Value * times;
                if (times >= 6) Push(Pack("BroadJackpotList", new { pJackpots = new[] { new { szName = p.szNickname, nBlockNo = bet.Key, nPrizeChip = bet.Value * times } } }));
            }
            p.nChip += nPrize - nBet;
            p.mapBet.Clear();
            p.nStageCnt++;
            for (int i = 0; i < 2; i++) { p.nStageCnts[i]++; p.nRankPrizes[i] += nPrize; p.nRankBets[i] += nBet; }
            var result = Pack("UserResult", new { nPrizeChip = nPrize, nMyChip = p.nChip, nTotalProfit = p.Profit, pRankLives = Lives(p) });
            ToPlayer(p, result);
        }
    }

    /// The wallet's payment for the open trade that the pushed packet names: applied to the record that opened it
    /// and sent to that player, its other fields from the record.
    void Finish(string cmd, JObject data)
    {
        string key = cmd == "ChargeChipFinish" ? (string)data["szTradeId"] : cmd == "ItemMintQrFinish" ? "mint_" + data["nSn"] : "burn_" + data["addItem"]?["nSn"];
        if (!m_mapTrades.Remove(key ?? "", out var trade)) { Log("# no open trade " + key); return; }
        var p = trade.player;
        object result;
        if (cmd == "ChargeChipFinish")
        {
            p.fNumi -= trade.fIn;
            p.nChip += (int)(trade.fIn * NUMI_TO_CHIP);
            result = new { szTradeId = key, szMyChip = p.nChip.ToString(), szAmountIn = trade.fIn.ToString(), szAmountOut = ((int)(trade.fIn * NUMI_TO_CHIP)).ToString() };
        }
        else if (cmd == "ItemMintQrFinish")
        {
            if (!p.mapItem.Remove((int)data["nSn"], out var item)) { Log("# the item is gone: " + key); return; }
            p.nfts.Add(new Item { nSn = ++m_nTokenId, nItemNo = item.nItemNo, nCount = item.nCount });
            p.nChip -= MINT_PRICE;
            result = new { item.nSn, item.nItemNo, nMyChip = p.nChip };
        }
        else
        {
            var nft = p.nfts.First(n => n.nSn == (int)data["addItem"]["nSn"]);
            p.nfts.Remove(nft);
            result = new { addItem = AddItem(p, nft.nItemNo, nft.nCount) };
        }
        ToPlayer(p, Pack(cmd, result));
    }

    /// The wallet's scan (the operator's `scan` line): signs the newest QR waiting in, as a new record.
    public void Scan()
    {
        lock (m_lock)
        {
            var qid = m_mapQid.LastOrDefault(q => q.Value == null).Key;
            if (qid == null) { Log("# no QR waiting"); return; }
            m_mapQid[qid] = SignIn("qr_" + qid, NewPlayer);
        }
    }

    static object Lives(Player p) => new[] { 0, 1 }.Select(i => new { nStageCnt = p.nStageCnts[i], nScore = p.RankScore(i) });

    /// The record of a player that a push names (one it does not hold yet is added).
    Player Named(string szName) => Find(szName) ?? m_mapToken[SignIn("name_" + szName, () => NewPlayer(szName))];

    /// Players ranked by a score (highest first, or lowest when reversed), from a rank on.
    IEnumerable<(int nRank, Player p, int nScore)> Ranked(Func<Player, int> score, bool bReverse = false, int nFromRank = 0, int nCount = 50, Func<Player, bool> where = null)
    {
        var players = m_mapToken.Values.Where(where ?? (_ => true));
        var ordered = bReverse ? players.OrderBy(score) : players.OrderByDescending(score);
        return ordered.Select((p, i) => (i + 1, p, score(p))).Where(r => r.Item1 > nFromRank).Take(nCount);
    }

    static int Since(List<(int nPrize, DateTime dt)> wins, TimeSpan span) => wins.Where(w => DateTime.UtcNow - w.dt < span).Sum(w => w.nPrize);

    static readonly TimeSpan[] PERIODS = { TimeSpan.FromDays(1), TimeSpan.FromDays(30), TimeSpan.FromDays(365), TimeSpan.FromHours(1) };  // PeriodType

    /// An event ranking: its end date, my line and the ranks, by a score.
    object EventRank(Player me, bool bReverse, int nCount, DateTime end, Func<Player, int> score) => new
    {
        szDate = end.ToString("yyyy-MM-ddTHH:mm:ssZ"),
        bHide = false,
        pMyRank = me == null ? null : new { nRank = Ranked(score, nCount: int.MaxValue).First(r => r.p == me).nRank, szName = me.szNickname, nPoint = score(me), nPrize = 0 },
        pRanks = Ranked(score, bReverse && me?.eUserType >= 8, 0, nCount).Select(r => new { r.nRank, szName = r.p.szNickname, nPoint = r.nScore, nPrize = 0 }),
    };

    void SendChip(Client client, Player me, string szName, int nChip)
    {
        var to = Find(szName);
        string error = me == null ? "Not Logged In" : to == null || to == me ? "User Not Found"
            : nChip < 1 || nChip > me.nChip - me.TotalBet ? "Insufficient Chip" : "";
        if (error == "")
        {
            me.nChip -= nChip;
            to.nChip += nChip;
            var date = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            me.pSendLogs.Insert(0, new { szName, szDate = date, nChip });
            to.pSendLogs.Insert(0, new { szName = me.szNickname, szDate = date, nChip });
        }
        Send(client, Pack("SendChip", new { nMyChip = me?.nChip ?? 0 }, error));
    }

    void Answer(Client client, string cmd, object data) => Send(client, Pack(cmd, data));
    void Refuse(Client client, string cmd, string error) => Send(client, Pack(cmd, null, error));

    void ToRoom(int nRoom, string text)
    {
        foreach (var c in m_clients.Where(c => c.nRoom == nRoom)) Send(c, text);
    }

    /// To each client that a player is signed in on.
    void ToPlayer(Player p, string text)
    {
        foreach (var c in m_clients.Where(c => c.player == p)) Send(c, text);
    }

    string SignIn(string key, Func<Player> create)
    {
        var token = "token_" + key;
        if (!m_mapToken.ContainsKey(token)) m_mapToken[token] = create();
        return token;
    }

    /// A new record: chips, mine and a few of each kind of item the game names (chip boxes, chat items, tickets).
    Player NewPlayer(string szNickname)
    {
        var p = new Player { szNickname = szNickname };
        foreach (var no in new[] { 1, 2, 51, 52, 53, 61, 62, 71, 72 }) AddItem(p, no, 3);
        return p;
    }

    Player NewPlayer() => NewPlayer("Player_" + (m_mapToken.Count + 1));

    Item AddItem(Player p, int nItemNo, int nCount)
    {
        if (!p.mapItem.TryGetValue(nItemNo, out var item)) p.mapItem[nItemNo] = item = new Item { nSn = nItemNo, nItemNo = nItemNo };   // one stack a kind
        item.nCount += nCount;
        return item;
    }

    /// Takes one of an item: the item as it is left, or null when there is none.
    static Item UseItem(Player p, int nItemNo)
    {
        if (p == null || !p.mapItem.TryGetValue(nItemNo, out var item) || item.nCount <= 0) return null;
        if (--item.nCount == 0) p.mapItem.Remove(nItemNo);
        return item;
    }

    static int Table(int nItemNo, string key) => ITEMS.TryGetValue(nItemNo, out var o) ? (int)o.Attribute(key) : 0;

    static int MateBlock(DateTime day) => 11 + day.DayOfYear % 4;

    object Rooms() => ROOM_NAMES.Select((name, i) => new
    {
        eType = i + 1,
        nUser = m_clients.Count(c => c.nRoom == i),
        nMaxUser = MAX_USER,
        szName = name,
    }).ToArray();

    object LoginAck(Player p) => new
    {
        p.szNickname,
        p.eUserType,
        pAsset = Asset(p),
        nTotalProfit = p.Profit,
        szLottosList = p.szLottos,
        pRankLives = Lives(p),
        pRooms = Rooms(),
        nShopItems = SHOP_ITEMS,
        pInvens = p.mapItem.Values,
        szReferralCode = p.szNickname,
        p.szMentorName,
    };

    static object Asset(Player p) => new { p.nChip, p.nMine };

    void Handle(Client client, JObject msg)
    {
        string cmd = (string)msg["Cmd"];
        var data = msg["Data"] as JObject ?? new JObject();
        var me = client.player;
        switch (cmd)
        {
            case "GuestIn":
                client.player = null;
                Answer(client, cmd, new { pRooms = Rooms() });
                break;
            case "GetQid":
                var qid = Guid.NewGuid().ToString("N");
                m_mapQid[qid] = null;
                Answer(client, cmd, new { szQid = qid });
                break;
            case "QrPolling":   // no token until the wallet has scanned the QR
                var polled = (string)data["szQid"] ?? "";
                if (!m_mapQid.ContainsKey(polled)) { Refuse(client, cmd, "Invalid Qid"); break; }
                Answer(client, cmd, new { szToken = m_mapQid[polled] ?? "" });
                break;
            case "GetTokenTelegram":
                Answer(client, cmd, new { accessToken = SignIn("tg_" + (string)data["initData"], NewPlayer), refreshToken = "" });
                break;
            case "GetTokenEmail":
                var email = (string)data["szEmail"] ?? "";
                var byEmail = SignIn("mail_" + email, () => NewPlayer(email.Split('@')[0]));
                Answer(client, cmd, new { szAccessToken = byEmail, m_mapToken[byEmail].szNickname });
                break;
            case "LoginToken":     // a token it does not hold (a restart forgets them) gets a new record
                var token = (string)data["szToken"];
                if (string.IsNullOrEmpty(token)) { Refuse(client, cmd, "Invalid Token"); break; }
                client.player = me = m_mapToken[SignIn(token.Replace("token_", ""), NewPlayer)];
                if (!string.IsNullOrEmpty((string)data["szReferrer"])) me.szReferrer = (string)data["szReferrer"];
                Answer(client, cmd, LoginAck(me));
                break;
            case "AdminLogin":
                client.player = m_mapToken[SignIn("admin", () => { var admin = NewPlayer("Admin"); admin.eUserType = 8; return admin; })];
                Answer(client, cmd, LoginAck(client.player));
                break;
            case "MentorSet":
                if (me == null) { Refuse(client, cmd, "Not Logged In"); break; }
                me.szMentorName = (string)data["szMentorName"];
                Answer(client, cmd, new { });
                break;
            case "RoomInfo":
                Answer(client, cmd, new { pRooms = ((object[])Rooms()).Select(info => new { pInfo = info, szTriple = "", szSum = "" }) });
                break;
            case "GotoRoom":
                int nRoom = Array.IndexOf(ROOM_NAMES, (string)data["szName"]);
                if (nRoom < 0) { Refuse(client, cmd, "Invalid Room"); break; }
                client.nRoom = nRoom;
                Answer(client, cmd, new
                {
                    eStatus = 1,    // T_Ready: no round runs until one is pushed
                    nSecondToBet = 0,
                    nGiftNewCnt = 0,
                    myBet = Bets(me == null ? new Dictionary<int, int>() : me.mapBet),
                    TotalBet = Bets(RoomBets(nRoom)),
                    pLottoInfo = new { nRound = 1, nPriceChip = 30, nPriceMine = 30 },
                    pRankerInfo = new { nTotalPrize = m_nRankerPool, nSecToOpen = (int)(m_dtRanker - DateTime.UtcNow).TotalSeconds },
                });
                break;
            case "LeaveRoom":
                client.nRoom = -1;
                break;
            case "TodayInfo":
                Answer(client, cmd, new { szDate = DateTime.UtcNow.ToString("yyyy-MM-dd"), nMateBlockNo = MateBlock(DateTime.UtcNow) });
                break;
            case "BlockCountList":  // how many players bet on each block at the table
                var counts = m_clients.Where(c => c.nRoom == client.nRoom && c.player != null).SelectMany(c => c.player.mapBet.Where(b => b.Value > 0).Select(b => b.Key));
                Answer(client, cmd, new { pBlocks = counts.GroupBy(no => no).Select(g => new { nBlockNo = g.Key, nCount = g.Count() }) });
                break;
            case "ItemUse":
                var used = UseItem(me, (int)data["nItemNo"]);
                if (used == null) { Refuse(client, cmd, "Item Empty"); break; }
                Answer(client, cmd, used);
                break;
            case "ItemBuy":
                int nBuyNo = (int)data["nItemNo"], nBuyCount = (int)data["nCount"], nCost = Table(nBuyNo, "nPrice") * nBuyCount;
                if (me == null || !SHOP_ITEMS.Contains(nBuyNo) || nBuyCount < 1) { Refuse(client, cmd, "Invalid Item"); break; }
                if (nCost > me.nChip - me.TotalBet) { Refuse(client, cmd, "Insufficient Chip"); break; }
                me.nChip -= nCost;
                Answer(client, cmd, new { pItem = AddItem(me, nBuyNo, nBuyCount), nMyChip = me.nChip });
                break;
            case "ChipboxUnpack":
                int nBoxNo = (int)data["nItemNo"];
                var box = Table(nBoxNo, "eType") == 1 ? UseItem(me, nBoxNo) : null;
                if (box == null) { Refuse(client, cmd, "Item Empty"); break; }
                me.nChip += Table(nBoxNo, "nAmount");
                Answer(client, cmd, new { pItem = box, nMyChip = me.nChip });
                break;
            case "ItemMintQrStart":     // a trade for the wallet to mint and pay (the operator's ItemMintQrFinish)
                if (me == null || !me.mapItem.ContainsKey((int)data["nItemNo"])) { Refuse(client, cmd, "Item Empty"); break; }
                if (me.nChip - me.TotalBet < MINT_PRICE) { Refuse(client, cmd, "Insufficient Chip"); break; }
                Answer(client, cmd, new { tradeId = Open("mint_" + data["nSn"], me), imageHash = "", metaHash = "" });
                break;
            case "ItemBurnQrStart":     // an NFT of mine for the wallet to burn (the operator's ItemBurnQrFinish)
                int nToken = (int)data["tokenId"];
                if (me == null || !me.nfts.Any(n => n.nSn == nToken)) { Send(client, Pack(cmd, new { tokenId = 0 }, "Nft Not Found")); break; }
                Answer(client, cmd, new { tokenId = nToken });
                Open("burn_" + nToken, me);
                break;
            case "UserNftItemList":
                Answer(client, cmd, new { pItems = me?.nfts ?? new List<Item>() });
                break;
            case "RankList":    // the two ranker lists (1: profit rate, 2: profit) from the records' live scores, 6:4 of the pool
                Answer(client, cmd, new
                {
                    ranklists = new[] { 1, 2 }.Select(type => new
                    {
                        eType = type,
                        nTotalPrize = type == 1 ? m_nRankerPool * 6 / 10 : m_nRankerPool - m_nRankerPool * 6 / 10,
                        nMinStage = 100,
                        pRanks = m_mapToken.Values.OrderByDescending(p => p.RankScore(type - 1))
                            .Select((p, i) => new { nRank = i + 1, szName = p.szNickname, nScore = p.RankScore(type - 1), nStageCnt = p.nStageCnts[type - 1] }).Take((int?)data["nCount"] ?? 50),
                        pMyRank = me == null ? null : new { nRank = 0, szName = me.szNickname, nScore = me.RankScore(type - 1), nStageCnt = me.nStageCnts[type - 1] },
                    }),
                });
                break;
            case "RankerReset":
                int eType = (int)data["eType"];
                if (me == null || eType < 1 || eType > 2) { Refuse(client, cmd, "Invalid Type"); break; }
                me.nStageCnts[eType - 1] = me.nRankPrizes[eType - 1] = me.nRankBets[eType - 1] = 0;
                Answer(client, cmd, new { data = new { nError = 0, eType } });
                break;
            case "LottoBuy":
                if (me == null) { Refuse(client, cmd, "Not Logged In"); break; }
                if ((bool)data["bByChip"] ? me.nChip - me.TotalBet < LOTTO_PRICE : me.nMine < LOTTO_PRICE) { Refuse(client, cmd, "Insufficient Chip"); break; }
                if ((bool)data["bByChip"]) me.nChip -= LOTTO_PRICE; else me.nMine -= LOTTO_PRICE;
                me.szLottos.Add((string)data["szLottoNumber"]);
                m_nLottoPool += LOTTO_PRICE;
                Answer(client, cmd, new { szLottoNumber = me.szLottos.Last(), pAsset = Asset(me) });
                var sold = Pack("BroadLottoBuy", new { nRound = 1, nPrize = m_nLottoPool, nPriceChip = LOTTO_PRICE, nPriceMine = LOTTO_PRICE, nSellPaper = m_mapToken.Values.Sum(p => p.szLottos.Count) });
                foreach (var c in m_clients.Where(c => c.nRoom >= 0)) Send(c, sold);
                break;
            case "LottoBuyerList":
                Answer(client, cmd, new { pBuyers = m_mapToken.Values.Where(p => p.szLottos.Count > 0).Select(p => new { szName = p.szNickname, nCount = p.szLottos.Count }) });
                break;
            case "MateInfo":    // tomorrow's mate block: players guess how often it wins, with chips for the pool
                var mates = m_mapToken.Values.Where(p => p.nMateBet > 0).ToList();
                Answer(client, cmd, new
                {
                    pToday = new { nBlockNo = MateBlock(DateTime.UtcNow), nCount = m_mapMateWins.GetValueOrDefault(DateTime.UtcNow.Date) },
                    pTomorrow = new { nBlockNo = MateBlock(DateTime.UtcNow.AddDays(1)), nPrize = mates.Sum(p => p.nMateBet), nMyCount = me?.nMateCount ?? 0, nMyBet = me?.nMateBet ?? 0, nUserCnt = mates.Count },
                });
                break;
            case "MateBet":
                int nMateBet = (int)data["nMyBetChip"], nMateCount = (int)data["nMyCount"];
                if (me == null || me.nMateBet > 0 || nMateBet < 1) { Refuse(client, cmd, "Invalid Bet"); break; }
                if (nMateBet > me.nChip - me.TotalBet) { Refuse(client, cmd, "Insufficient Chip"); break; }
                me.nChip -= nMateBet;
                (me.nMateBet, me.nMateCount) = (nMateBet, nMateCount);
                Answer(client, cmd, new { pAsset = Asset(me) });
                var pool = m_mapToken.Values.Where(p => p.nMateBet > 0).ToList();
                Push(Pack("BroadMateBet", new { nPrize = pool.Sum(p => p.nMateBet), nUserCnt = pool.Count }));
                break;
            case "ProfitRankList":
                bool bAdmin = me?.eUserType >= 8;
                Answer(client, cmd, new
                {
                    pMyRank = me == null ? null : Ranked(p => p.Profit, nCount: int.MaxValue).Where(r => r.p == me).Select(r => new { szName = me.szNickname, r.nRank, me.nStageCnt, nProfit = r.nScore }).First(),
                    pRanks = Ranked(p => p.Profit, bAdmin && (bool)data["bAdminReverse"], 0, (int)data["nCount"]).Select(r => new { szName = r.p.szNickname, r.nRank, r.p.nStageCnt, nProfit = r.nScore }),
                });
                break;
            case "JackpotRankList":     // jackpots won in the period, from the pushed jackpot lists
                var period = PERIODS[(int)data["eType"]];
                var jackpotRanks = Ranked(p => Since(p.jackpots, period), false, 0, (int)data["nCount"], p => Since(p.jackpots, period) > 0)
                    .Select(r => new { szName = r.p.szNickname, r.nRank, nBetting = Since(r.p.jackpotBets, period), nReward = r.nScore, szDate = r.p.jackpots.Last().dt.ToString("yyyy-MM-ddTHH:mm:ssZ") }).ToArray();
                Answer(client, cmd, new { pRanks = jackpotRanks.Length > 0 ? jackpotRanks : null });     // none: null, as the lotto's
                break;
            case "LottoRankList":       // lotto prizes of the week (0) or the month (1), a page from a rank on
                var days = TimeSpan.FromDays((int)data["eType"] == 1 ? 30 : 7);
                var lottoRanks = Ranked(p => Since(p.lottoWins, days), false, (int)data["nFromRank"], (int)data["nCount"], p => Since(p.lottoWins, days) > 0)
                    .Select(r => new { szName = r.p.szNickname, r.nRank, nPrize = r.nScore, szDate = r.p.lottoWins.Last().dt.ToString("yyyy-MM-ddTHH:mm:ssZ") }).ToArray();
                Answer(client, cmd, new { pRanks = lottoRanks.Length > 0 ? lottoRanks : null });     // none: null, the end of the list
                break;
            case "AdminUserRank":       // by 1 chips, 2 mine, 3 profit, 4 items; live: the connected players
                if ((me?.eUserType ?? 0) < 8) { Refuse(client, cmd, "Not Admin"); break; }
                var online = m_clients.Select(c => c.player).ToList();
                Func<Player, int>[] keys = { p => p.nChip, p => p.nMine, p => p.Profit, p => p.mapItem.Values.Sum(i => i.nCount) };
                Answer(client, cmd, new
                {
                    pRanks = Ranked(keys[Math.Clamp((int)data["eType"], 1, 4) - 1], (bool)data["bAdminReverse"], (int)data["nFromRank"], (int)data["nCount"], p => !(bool)data["bLive"] || online.Contains(p))
                        .Select(r => new { szName = r.p.szNickname, r.nRank, r.p.nChip, r.p.nMine, r.p.nStageCnt, nProfit = r.p.Profit, nItem = r.p.mapItem.Values.Sum(i => i.nCount), szCountryCode = "", bLive = online.Contains(r.p) }),
                });
                break;
            case "DailyJackpotRank":
                Answer(client, cmd, EventRank(me, (bool)data["bAdminReverse"], (int)data["nCount"], DateTime.UtcNow.Date.AddDays(1), p => Since(p.jackpots, DateTime.UtcNow - DateTime.UtcNow.Date)));
                break;
            case "WeeklyMineRank":
                Answer(client, cmd, EventRank(me, (bool)data["bAdminReverse"], (int)data["nCount"], DateTime.UtcNow.Date.AddDays(7 - (int)DateTime.UtcNow.DayOfWeek), p => p.nMine));
                break;
            case "MonthlyMentorRank":   // how many players named each as their mentor
                var month = DateTime.UtcNow.Date.AddDays(1 - DateTime.UtcNow.Day).AddMonths(1);
                Answer(client, cmd, EventRank(me, (bool)data["bAdminReverse"], (int)data["nCount"], month, p => m_mapToken.Values.Count(q => q.szMentorName == p.szNickname)));
                break;
            case "FriendList":          // who named me as mentor or came by my referral code, and my mentor
                if (me == null) { Refuse(client, cmd, "Not Logged In"); break; }
                var invited = m_mapToken.Values.Where(p => p != me && (p.szMentorName == me.szNickname || p.szReferrer == me.szNickname)).ToList();
                var friends = invited.Select(p => new { szName = p.szNickname, eType = 0 }).ToList();
                if (Find(me.szMentorName) != null) friends.Add(new { szName = me.szMentorName, eType = 1 });
                Answer(client, cmd, new
                {
                    nInviteCnt = invited.Count,
                    nRewardChip = 0,
                    pFriends = friends.Select(f => new { f.szName, f.eType, szLastLogout = m_clients.Any(c => c.player == Find(f.szName)) ? "" : DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") }),
                });
                break;
            case "SearchUser":
                if (Find((string)data["szName"]) == null) { Refuse(client, cmd, "User Not Found"); break; }
                Answer(client, cmd, new { });
                break;
            case "SendChip":
                SendChip(client, me, (string)data["szName"], (int)data["nChip"]);
                break;
            case "SendChipLog":
                Answer(client, cmd, new { pLogs = me?.pSendLogs.Take((int)data["nCount"]) ?? Enumerable.Empty<object>() });
                break;
            case "LuckyShot":           // the first shot at the pushed lucky bag wins its mine
                if (me == null || m_luckyRound == null || client.nRoom < 0) break;
                me.nMine += (int?)m_luckyRound["nPrizeMine"] ?? 0;
                ToRoom(client.nRoom, Pack("BroadLuckyResult", new { pUsers = new[] { new { nRank = 1, szName = me.szNickname, nPrizeMine = (int?)m_luckyRound["nPrizeMine"] ?? 0 } } }));
                m_luckyRound = null;
                break;
            case "GetPoint":            // the admin's test event: 100 NUMI into the wallet record
                if ((me?.eUserType ?? 0) < 8) { Refuse(client, cmd, "Not Admin"); break; }
                me.fNumi += 100;
                Answer(client, cmd, new { eventCode = (string)data["eventCode"] });
                break;
            case "NumiBalance":
                Answer(client, cmd, new { fNumi = me?.fNumi ?? 0, nMyChip = me?.nChip ?? 0, fExRate = NUMI_TO_CHIP });
                break;
            case "ChargeChipQr":        // a trade for the wallet to pay (the operator's ChargeChipFinish)
                if (me == null || !double.TryParse((string)data["szAmountIn"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var fIn) || fIn <= 0 || fIn > me.fNumi) { Refuse(client, cmd, "Invalid Amount"); break; }
                Answer(client, cmd, new { szTradeId = Open("charge_" + ++m_nTradeNo, me, fIn) });
                break;
            case "AdminCheat":          // "Chip N" sets my chips; "FreeUser N" frees user N (the client then exits)
                var cheat = ((string)data["szCheat"] ?? "").Split(' ');
                if ((me?.eUserType ?? 0) < 8 || cheat.Length != 2 || !int.TryParse(cheat[1], out int nArg) || (cheat[0] != "Chip" && cheat[0] != "FreeUser"))
                { Send(client, Pack(cmd, new { szResult = "" }, "Invalid Cheat")); break; }
                if (cheat[0] == "Chip") me.nChip = nArg;
                Answer(client, cmd, new { szResult = string.Join(" ", cheat) + " : OK" });
                break;
            case "GetAmountOut":        // TON to points
                Answer(client, cmd, new { type = (string)data["type"], amountOut = (double)data["quantity"] * TON_TO_POINT, exRate = TON_TO_POINT });
                break;
            case "BuyPointWithTonToken":    // a trade for the wallet to pay: its stand-in never does
                Answer(client, cmd, new { tradeId = "ton_" + Guid.NewGuid().ToString("N"), exRate = TON_TO_POINT, point = (double)data["amountOut"], receiveAddress = "0:" + new string('0', 64) });
                break;
            case "MateHistory":     // no mate round has ended here
                Answer(client, cmd, new { pRounds = new object[0] });
                break;
            case "BlockBet":
                Bet(client, (int)data["nBlockNo"], (int)data["nBetChip"]);
                break;
            case "Chat":
                var chat = Pack("BroadChat", data);
                foreach (var c in m_clients.Where(c => c.nRoom >= 0)) Send(c, chat);
                break;
            case "TraceClient":
                Log("> TraceClient : " + data["szMsg"]);
                break;
            default:
                Log("# no answer for " + cmd);
                break;
        }
    }

    /// Opens a trade for the wallet (logged for the operator, who pays it with a push).
    string Open(string key, Player p, double fIn = 0)
    {
        m_mapTrades[key] = (p, fIn);
        Log("> open trade " + key + " (" + p.szNickname + ")");
        return key;
    }

    static object Bets(Dictionary<int, int> bets) => bets.Where(b => b.Value > 0).Select(b => new { nBlockNo = b.Key, nBetChip = b.Value }).ToArray();

    Dictionary<int, int> RoomBets(int nRoom)
    {
        var sum = new Dictionary<int, int>();
        foreach (var c in m_clients.Where(c => c.nRoom == nRoom && c.player != null))
            foreach (var b in c.player.mapBet) sum[b.Key] = sum.GetValueOrDefault(b.Key) + b.Value;
        return sum;
    }

    /// A bet of nAdd chips on a block (a negative one takes the block's bet back), from the chips not yet bet.
    void Bet(Client client, int nBlock, int nAdd)
    {
        var me = client.player;
        if (me == null || client.nRoom < 0) { Refuse(client, "BlockBet", "Not At A Table"); return; }
        if (nAdd > me.nChip - me.TotalBet) { Refuse(client, "BlockBet", "Insufficient Chip"); return; }
        me.mapBet[nBlock] = nAdd < 0 ? 0 : me.mapBet.GetValueOrDefault(nBlock) + nAdd;
        Answer(client, "BlockBet", new { nBlockNo = nBlock, nMyBlockBet = me.mapBet[nBlock], nMyTotalBet = me.TotalBet, nMyChip = me.nChip - me.TotalBet });

        var bets = RoomBets(client.nRoom);
        int nUsers = m_clients.Count(c => c.nRoom == client.nRoom && c.player != null && c.player.TotalBet > 0);
        ToRoom(client.nRoom, Pack("BroadBlockBet", new { szBet = string.Join(",", me.szNickname, nBlock, nAdd, bets.GetValueOrDefault(nBlock), bets.Values.Sum(), nUsers) }));
    }

    public static void Main()
    {
        var url = Environment.GetEnvironmentVariable("SOCIALDICE_URL_WSS") ?? "ws://127.0.0.1:8080";
        var server = new GameServer();
        server.Start(url);
        Console.WriteLine("> Game server stand-in at " + url + " (push {json} sends a message to the clients, scan signs the newest QR in)");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.StartsWith("push ")) server.Push(line.Substring(5));
            else if (line.Trim() == "scan") server.Scan();
            else if (line.Trim().Length > 0) Console.WriteLine("unknown command: " + line);
        }
        Thread.Sleep(Timeout.Infinite);
    }
}
