/*
 * Drives the Lobby scene against the built-in emulated server and checks both what the player sees
 * and the emulator's own bookkeeping. The static Lobby helper starts a fresh host, logs in through
 * the emulator, waits on the lobby's play status, and reads labels or private fields by name.
 * LobbyJobTests go through button handlers and frame time the way a player would.
 * EmulatorRuleTests call the emulator's packet handlers and private calculators directly, with
 * chosen dice and statuses. Each test calls Lobby.Start first, because every other helper reaches
 * the server through the lobby singleton that Start brings up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// The Lobby as the host starts it, on the emulated server, with the betting time shortened in the inspector.
static class Lobby
{
    /// The emulator's cycles of 1 and 3 minutes or less draw the first lotto after 5 s and show the ranker after 15 s.
    public static void Start(int bettingSeconds = 3, int lottoMinutes = 100, int rankerMinutes = 100)
    {
        // Each start gets its own folder, named by a 32-digit hex GUID, so files one test writes
        // there are never seen by the next.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "SocialDiceTests", Guid.NewGuid().ToString("N"));
        GameHost.Start("Lobby");
        // The three inspector values are set after the scene is created but before Engine.Run
        // plays any frame. The 100-minute defaults are well above the short cycles that fire
        // within seconds.
        GameHost.Set("ServerManager.DURATION_SEC_BETTING", bettingSeconds.ToString());
        GameHost.Set("ServerManager.CYCLE_MIN_LOTTO", lottoMinutes.ToString());
        GameHost.Set("ServerManager.CYCLE_MIN_RANKER", rankerMinutes.ToString());
        Engine.Run(0.3f);
    }

    /// The emulator's record of the player.
    public static ServerManager.cUser Me => (ServerManager.cUser)Private<System.Collections.IDictionary>(Server, "m_mapDbUser")["User_1"];

    /// <summary>
    /// Calls the emulator's Connect toggle handler and gives the log-in half a second of frames.
    /// The job tests then expect the nickname User_1 and 10,000 chips.
    /// </summary>
    public static void Connect()
    {
        GameHost.Call("ServerManager.OnClickConnect", "Connect");
        Engine.Run(0.5f);
    }

    /// <summary>
    /// Server is reached through the lobby singleton, so both properties need Start to have loaded
    /// the Lobby scene first.
    /// </summary>
    public static LobbyManager Manager => MonoSingleton<LobbyManager>.instance;
    public static ServerManager Server => Manager.m_Admin.m_EmulServer;
    /// <summary>
    /// Blocks are found by the child name Block_&lt;no&gt; under transBlock, so Block(12) reads the
    /// Block component of Block_12.
    /// </summary>
    public static Block Block(int no) => Manager.transBlock.Find("Block_" + no).GetComponent<Block>();

    /// Waits for the next betting time to open to the player (S_Bet_User).
    public static void WaitForBetting()
    {
        // The first wait lets any betting time already in progress run out, so the second returns
        // at the start of a fresh one rather than partway through. Each wait is capped at 30 s.
        Engine.Run(30f, () => Manager.m_eStatus != PlayStatusType.S_Bet_User);
        Engine.Run(30f, () => Manager.m_eStatus == PlayStatusType.S_Bet_User);
    }

    public static void Bet(int block, int times = 1)
    {
        // Each plus click bets one chip unit. With a unit of 10 and times 2, the block holds 20
        // and 10,000 chips drop to 9,980. The 0.7 s afterwards lets the server's reply update the
        // labels.
        for (int i = 0; i < times; i++) GameHost.Call("Block.OnClickPlus", "Block_" + block);
        Engine.Run(0.7f);
    }

    /// Waits until the round's result has been shown and paid.
    public static void WaitForResult()
    {
        // Reaching S_Result is not enough, because the payout shows up later. A line in the bet
        // log is taken as the sign that the round has been paid.
        Engine.Run(30f, () => Manager.m_eStatus == PlayStatusType.S_Result);
        Engine.Run(20f, () => Manager.m_ChatWindow.tlBet.lines.Count > 0);
    }

    /// <summary>
    /// Only active objects count, and First throws if no active object has that name, so a hidden
    /// label fails the test instead of yielding stale text.
    /// </summary>
    public static string Text(string objectName) =>
        Engine.Objects.Where(g => g.name == objectName && g.activeInHierarchy).Select(g => g.GetComponent<UILabel>().text).First();

    /// <summary>
    /// Reads an instance field of any visibility by name. A wrong name makes GetField return null,
    /// and GetValue then throws.
    /// </summary>
    public static T Private<T>(object o, string field) =>
        (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    /// <summary>
    /// Only non-public instance methods are searched, so a public method of that name is not found.
    /// </summary>
    public static object Invoke(object o, string method, params object[] args) =>
        o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
}

public class LobbyJobTests
{
    [Fact]
    public void The_emulator_Connect_toggle_logs_in_and_sits_at_the_table()
    {
        Lobby.Start();
        Assert.Equal("Guest", Lobby.Text("labelNickname"));

        Lobby.Connect();

        Assert.Equal("User_1", Lobby.Text("labelNickname"));
        Assert.Equal("10,000", Lobby.Text("labelMyChip"));
        Assert.Equal("1", Lobby.Text("labelRoomNo"));
        Assert.Contains("Sit at Table 1", Lobby.Manager.m_ChatWindow.tlAll.lines.Last());
        // After log-in the chip-unit toggle named 1 is selected. That is why round tests that
        // never call OnClickBetChipUnit bet one chip per click.
        Assert.True(Lobby.Manager.gridChipUnit.transform.Find("1").GetComponent<UIToggle>().value);
    }

    [Fact]
    public void Choosing_a_chip_unit_keeps_it_in_PlayerPrefs()
    {
        Lobby.Start();
        Lobby.Connect();

        // The unit arrives as the name of the clicked toggle. The asserts check that it lands on
        // the manager, in PlayerPrefsManager and in the toggle group.
        GameHost.Call("LobbyManager.OnClickBetChipUnit", "100");

        Assert.Equal(100, Lobby.Manager.m_nBetChipUnit);
        Assert.Equal(100, PlayerPrefsManager.CHIP_UNIT);
        Assert.True(Lobby.Manager.gridChipUnit.transform.Find("100").GetComponent<UIToggle>().value);
        Assert.False(Lobby.Manager.gridChipUnit.transform.Find("1").GetComponent<UIToggle>().value);
    }

    [Fact]
    public void A_bet_in_the_betting_time_moves_my_chips_onto_the_block()
    {
        Lobby.Start();
        Lobby.Connect();
        GameHost.Call("LobbyManager.OnClickBetChipUnit", "10");
        Lobby.WaitForBetting();

        Lobby.Bet(12, 2);

        Assert.Equal(20, Lobby.Block(12).m_nMyBet);
        Assert.Equal("20", Lobby.Block(12).labelMyBet.text);
        Assert.Equal("20", Lobby.Text("labelMyBet"));
        Assert.Equal("9,980", Lobby.Text("labelMyChip"));
        Assert.Equal("Bet : 20", Lobby.Server.labelTotalBet.text);
    }

    [Fact]
    public void Cancelling_takes_back_a_blocks_bet_and_then_all_bets()
    {
        // The two bets and two cancels run 0.7 + 0.7 + 0.3 + 0.3 = 2.0 s of frames, which fits
        // inside this 4 s betting time.
        Lobby.Start(4);
        Lobby.Connect();
        GameHost.Call("LobbyManager.OnClickBetChipUnit", "10");
        Lobby.WaitForBetting();
        Lobby.Bet(11);
        Lobby.Bet(13);

        // Cancelling block 13 refunds its 10 chips while block 11 keeps its bet, leaving 10,000 −
        // 10 = 9,990.
        GameHost.Call("Block.SendBetInit", "Block_13");
        Engine.Run(0.3f);
        Assert.Equal(0, Lobby.Block(13).m_nMyBet);
        Assert.Equal(10, Lobby.Block(11).m_nMyBet);
        Assert.Equal("9,990", Lobby.Text("labelMyChip"));

        GameHost.Call("LobbyManager.OnClickAllBetClear", null);
        Engine.Run(0.3f);
        Assert.Equal(0, Lobby.Block(11).m_nMyBet);
        Assert.Equal("10,000", Lobby.Text("labelMyChip"));
        Assert.Equal("Bet : 0", Lobby.Server.labelTotalBet.text);
    }

    [Fact]
    public void Auto_bet_sends_last_rounds_bets_again_at_the_next_round()
    {
        Lobby.Start();
        Lobby.Connect();
        GameHost.Call("LobbyManager.OnClickBetChipUnit", "10");
        // The auto-bet toggle is turned on before the first betting time, so the block 14 bet
        // becomes the set that is resent at the next round.
        GameHost.Set("LobbyManager.tgAutoBet", "true");
        Lobby.WaitForBetting();
        Lobby.Bet(14);

        Lobby.WaitForBetting();
        // The extra second gives the resent bet and its reply time to show on the block and in the
        // server's total.
        Engine.Run(1f);

        Assert.True(PlayerPrefsManager.AUTO_BET);
        Assert.Equal(10, Lobby.Block(14).m_nMyBet);
        Assert.Equal("Bet : 10", Lobby.Server.labelTotalBet.text);
    }

    [Fact]
    public void A_round_pays_bet_times_nWinTimes_on_the_winning_blocks_and_logs_it()
    {
        Lobby.Start(4);
        Lobby.Connect();
        Lobby.WaitForBetting();
        // Sixteen blocks at the default unit of one chip cost 16, which gives the 9,984 checked
        // below.
        var blocks = new[] { 11, 16 }.Concat(Enumerable.Range(21, 14)).ToArray();   // small, any triple and every sum: a sum or the triple always wins
        foreach (var no in blocks) GameHost.Call("Block.OnClickPlus", "Block_" + no);
        Engine.Run(0.7f);
        Assert.Equal("9,984", Lobby.Text("labelMyChip"));

        Lobby.WaitForResult();

        var table = MonoSingleton<TableManager>.instance;
        var lit = blocks.Where(no => Lobby.Block(no).objAnswer.activeSelf).ToList();
        int jackpot = lit.Last();   // the sum block, or Any Triple on 1,1,1 and 6,6,6: a paid block of nWinTimes >= 6
        // Each lit block holds one chip, so the payout is the plain sum of GetTbBlockTimes over
        // the lit blocks, added to 9,984.
        int prize = lit.Sum(no => table.GetTbBlockTimes(no));
        // N0 formatting adds thousands separators, matching labels such as 10,000.
        Engine.Run(20f, () => Lobby.Text("labelMyChip") == (9984 + prize).ToString("N0"));
        Assert.Equal((9984 + prize).ToString("N0"), Lobby.Text("labelMyChip"));
        // The bet log line carries the total stake of 16 and the prize just summed.
        Assert.Contains($"( 16 -> {prize} )", Lobby.Manager.m_ChatWindow.tlBet.lines.Last());

        Engine.Run(20f, () => Lobby.Manager.m_ChatWindow.tlAll.lines.Any(l => l.Contains("User_1")));
        Assert.Contains(Lobby.Manager.m_ChatWindow.tlAll.lines, l => l.Contains("User_1") && l.Contains("chip - " + table.GetTbBlockExp(jackpot)));
    }

    [Fact]
    public void The_dice_log_gains_the_rounds_dice()
    {
        Lobby.Start();
        Lobby.Connect();
        Engine.Run(60f, () => Lobby.Manager.m_DiceLog.gridDiceLog.transform.childCount > 0);     // the first round's dice

        GameHost.Call("LobbyManager.OnClickDiceLog", null);

        Assert.True(Lobby.Manager.m_DiceLog.objLog.activeSelf);
        var log = Lobby.Manager.m_DiceLog.gridDiceLog.GetComponentsInChildren<DiceLog>();
        Assert.Single(log);
        // The emulator's dice, sorted ascending, are compared with the first six characters of
        // each sprite name (Dice_ plus one digit). The log row is therefore expected in ascending
        // order.
        var dice = Lobby.Private<int[]>(Lobby.Server, "m_nDices").OrderBy(d => d).ToArray();
        Assert.Equal(dice.Select(d => "Dice_" + d), log[0].sprDices.Select(s => s.spriteName.Substring(0, 6)));
    }
}

public class EmulatorRuleTests
{
    static List<int> Answer(params int[] dice)
    {
        // Writes the dice into the emulator's existing array in place, runs its private
        // CalcAnswerList, and returns the winning block list sorted so it can be compared with
        // fixed arrays.
        dice.CopyTo(Lobby.Private<int[]>(Lobby.Server, "m_nDices"), 0);
        Lobby.Invoke(Lobby.Server, "CalcAnswerList");
        return Lobby.Private<List<int>>(Lobby.Server, "m_AnswerBlockList").OrderBy(n => n).ToList();
    }

    [Fact]
    public void CalcAnswerList_picks_the_winning_blocks_of_the_dice()
    {
        Lobby.Start();

        Assert.Equal(new[] { 11, 17, 23 }, Answer(1, 2, 3));            // small, straight, sum 6
        Assert.Equal(new[] { 12, 14, 29 }, Answer(2, 4, 6));            // big, even, sum 12
        Assert.Equal(new[] { 11, 13, 26 }, Answer(1, 3, 5));            // small, odd, sum 9
        Assert.Equal(new[] { 11, 14, 15, 27, 44 }, Answer(4, 4, 2));    // small, even, any pair, sum 10, pair of 4
        Assert.Equal(new[] { 13, 15, 16, 41, 51 }, Answer(1, 1, 1));    // a triple is not small
        Assert.Equal(new[] { 14, 15, 16, 46, 56 }, Answer(6, 6, 6));    // nor big
    }

    static pktBettingAck Bet(int block, int chip)
    {
        pktBettingAck ack = null;
        // The ack is caught by a handler on the client's parser. It is set only if the reply
        // arrives during OnPacket_Betting; otherwise null is returned.
        MonoSingleton<WebSocketManager>.instance.m_Parser.On<pktBettingAck>("BlockBet", a => ack = a.Data);
        Lobby.Server.OnPacket_Betting(new pktBettingReq { nBlockNo = block, nBetChip = chip });
        return ack;
    }

    [Fact]
    public void A_bet_is_refused_outside_the_betting_time_and_beyond_the_players_chips()
    {
        Lobby.Start();
        Lobby.Connect();

        // Setting the status directly picks the case under test. An nMyBlockBet of -1 marks a
        // refused bet.
        Lobby.Server.m_eStatus = PlayStatusType.S_Result;
        Assert.Equal(-1, Bet(11, 10).nMyBlockBet);

        Lobby.Server.m_eStatus = PlayStatusType.S_Bet_Prolog;
        Assert.Equal(-1, Bet(11, ServerManager.INIT_CHIP + 1).nMyBlockBet);
        Assert.Equal(10, Bet(11, 10).nMyBlockBet);
        // INIT_CHIP plus the 10 already on block 11 is more than the player holds.
        Assert.Equal(-1, Bet(12, ServerManager.INIT_CHIP).nMyBlockBet);        // with the 10 already bet

        Lobby.Server.m_eStatus = PlayStatusType.T_Ready;
        Lobby.Server.OnPacket_AdminPlay(new pktAdminStopReq { bStop = true });     // the admin's stop holds the next round
        Engine.Run(0.3f);
        Assert.Equal(PlayStatusType.Stop, Lobby.Server.m_eStatus);
        Lobby.Server.OnPacket_AdminPlay(new pktAdminStopReq { bStop = false });    // and play starts it
        Engine.Run(0.3f);
        Assert.Equal(PlayStatusType.S_Bet_Prolog, Lobby.Server.m_eStatus);
    }

    [Fact]
    public void A_win_pays_bet_times_nWinTimes_and_a_loss_takes_the_stake()
    {
        Lobby.Start();
        Lobby.Connect();
        Lobby.Server.m_eStatus = PlayStatusType.S_Bet_Prolog;
        Bet(12, 100);       // big: wins 2x
        Bet(41, 10);        // pair of 1: loses

        Answer(6, 5, 4);
        // The dice 6, 5, 4 sum to 15 and count as big. CalcUsersPrize pays 100 × 2 = 200 onto
        // chips already reduced by 110 in stakes.
        Lobby.Invoke(Lobby.Server, "CalcUsersPrize");

        var users = Lobby.Private<System.Collections.IDictionary>(Lobby.Server, "m_mapDbUser");
        var me = (ServerManager.cUser)users["User_1"];
        Assert.Equal(ServerManager.INIT_CHIP - 110 + 200, me.myAsset.nChip);
        // The stake minus the payout: 110 − 200 = −90.
        Assert.Equal(-90, me.nLostChip);
    }
}
