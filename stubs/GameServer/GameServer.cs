// Stand-in for the game's WebSocket server (the real one is not here). It listens on this machine at the address
// of the setting SOCIALDICE_URL_WSS (as Global.URL_WSS reads it; by default ws://127.0.0.1:8080) and answers each
// request {"Cmd","Data"} with {"Cmd","data","Error"}, computed from the request and one in-memory record a player.
// It starts no rounds: an operator's `push {json}` line on standard input sends a message to every client.
// The sign-ins it stands for (the wallet's QR, Telegram, e-mail) sign in whoever asks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GameServer
{
    public class Player
    {
        public string szNickname;
        public int eUserType = 1;           // UserType.USER_NORMAL; 8 is USER_ADMIN_SUPER
        public int nChip = 10000;
        public int nMine = 20;
        public string szMentorName = "";
        public string szReferrer = "";
        public Dictionary<int, int> mapBet = new Dictionary<int, int>();
        public int TotalBet => mapBet.Values.Sum();
    }

    class Client
    {
        public WebSocket socket;
        public readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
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
        Task.Run(async () =>
        {
            await client.sendLock.WaitAsync();
            try { await client.socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { }
            finally { client.sendLock.Release(); }
        });
    }

    static string Pack(string cmd, object data, string error = "") =>
        JsonConvert.SerializeObject(new { Cmd = cmd, data, Error = error });

    /// The operator's push: sends the message as it is to every client.
    public void Push(string json)
    {
        lock (m_lock)
            foreach (var c in m_clients) Send(c, json);
    }

    void Answer(Client client, string cmd, object data) => Send(client, Pack(cmd, data));
    void Refuse(Client client, string cmd, string error) => Send(client, Pack(cmd, null, error));

    void ToRoom(int nRoom, string text)
    {
        foreach (var c in m_clients.Where(c => c.nRoom == nRoom)) Send(c, text);
    }

    string SignIn(string key, Func<Player> create)
    {
        var token = "token_" + key;
        if (!m_mapToken.ContainsKey(token)) m_mapToken[token] = create();
        return token;
    }

    Player NewPlayer() => new Player { szNickname = "Player_" + (m_mapToken.Count + 1) };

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
        nTotalProfit = 0,
        szLottosList = new string[0],
        pRankLives = new[] { new { nStageCnt = 0, nScore = 0 }, new { nStageCnt = 0, nScore = 0 } },
        pRooms = Rooms(),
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
            case "QrPolling":   // the wallet signs the QR's qid in
                var polled = (string)data["szQid"] ?? "";
                if (!m_mapQid.ContainsKey(polled)) { Refuse(client, cmd, "Invalid Qid"); break; }
                m_mapQid[polled] ??= SignIn("qr_" + polled, NewPlayer);
                Answer(client, cmd, new { szToken = m_mapQid[polled] });
                break;
            case "GetTokenTelegram":
                Answer(client, cmd, new { accessToken = SignIn("tg_" + (string)data["initData"], NewPlayer), refreshToken = "" });
                break;
            case "GetTokenEmail":
                var email = (string)data["szEmail"] ?? "";
                var byEmail = SignIn("mail_" + email, () => new Player { szNickname = email.Split('@')[0] });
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
                client.player = m_mapToken[SignIn("admin", () => new Player { szNickname = "Admin", eUserType = 8 })];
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
                    pRankerInfo = new { },
                });
                break;
            case "LeaveRoom":
                client.nRoom = -1;
                break;
            case "TodayInfo":
                Answer(client, cmd, new { szDate = DateTime.UtcNow.ToString("yyyy-MM-dd"), nMateBlockNo = 11 + DateTime.UtcNow.DayOfYear % 4 });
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
        Console.WriteLine("> Game server stand-in at " + url + " (push {json} sends a message to the clients)");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.StartsWith("push ")) server.Push(line.Substring(5));
            else if (line.Trim().Length > 0) Console.WriteLine("unknown command: " + line);
        }
        Thread.Sleep(Timeout.Infinite);
    }
}
