/*
 * Drives the Lobby against the emulated server the way the host would. Each test begins with
 * Lobby.Start and usually Lobby.Connect. GameHost.Call and GameHost.Set press buttons and fill
 * fields by their paths, and Engine.Run advances time, optionally until a condition holds.
 * LobbyPanelJobTests checks what the panels show after each action. LobbyRuleTests calls the
 * server's handlers and private methods through reflection to check its rules directly: the lotto
 * draw and its prices, ranker prizes, notice times and referrer parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// The Lobby's panels on the emulated server, from the start as the host joins them.
public class LobbyPanelJobTests
{
    /// <summary>
    /// The client's copy of the player's state, such as assets, tickets and gift count, that the
    /// tests check.
    /// </summary>
    static DataManager Data => MonoSingleton<DataManager>.instance;
    static LottoPanel LottoPanel => Lobby.Manager.m_LottoPanel;
    /// <summary>
    /// The text of the message box's status bar, where refusals such as "Not Enough Chip" appear.
    /// </summary>
    static string StatusBar => MonoSingleton<MsgBox>.instance.m_Bar.labelText.text;

    /// <summary>
    /// Presses the toggle named Num_n for each number, in the order given; each press goes through
    /// the LottoPanel's handler just as a click would.
    /// </summary>
    static void Pick(params int[] numbers)
    {
        foreach (var n in numbers) GameHost.Call("LottoPanel.OnToggleSelectNum", "Num_" + n);
    }

    [Fact]
    public void A_submitted_chat_line_comes_back_from_the_table_into_the_chat_window()
    {
        Lobby.Start();
        Lobby.Connect();

        GameHost.Set("ChatWindow.inputChat_N", "hello table");
        GameHost.Call("ChatWindow.OnSubmit_Ngui", null);
        // Gives the line time to travel to the table and back before it is read.
        Engine.Run(0.2f);

        // The line comes back with the sender's name, User_1 being this player, and the input
        // field is cleared after submitting.
        Assert.Equal("> User_1 : hello table", Lobby.Manager.m_ChatWindow.tlChat.lines.Last());
        Assert.Equal("", Lobby.Manager.m_ChatWindow.inputChat_N.value);
    }

    [Fact]
    public void Four_picked_numbers_buy_a_ticket_and_the_panel_lists_it_with_the_chips_and_prize_pool()
    {
        Lobby.Start();
        Lobby.Connect();
        GameHost.Call("LobbyManager.OnClickLotto", null);
        Engine.Run(0.2f);

        // Three numbers leave the buy button off; it only turns on once the fourth number is
        // picked.
        Pick(3, 1, 4);
        Assert.False(LottoPanel.m_Buy.objBuyActiveBtn.activeSelf);
        Pick(2);
        Assert.True(LottoPanel.m_Buy.objBuyActiveBtn.activeSelf);
        GameHost.Call("LottoPanel.OnClickBuy", null);
        Engine.Run(0.2f);

        // The ticket is listed in ascending, zero-padded order, even though the numbers were
        // picked as 3, 1, 4, 2.
        Assert.Equal("- 01 02 03 04 ", LottoPanel.m_Buy.tlPaper.lines.Single());
        // IsUniqueNumber compares the set of numbers rather than their order, so an owned ticket's
        // numbers in another order count as not unique.
        Assert.False((bool)Lobby.Invoke(LottoPanel, "IsUniqueNumber", new[] { 4, 2, 3, 1 }));   // the same numbers drawn in another order
        Assert.Equal("1 ea", LottoPanel.labelMyPaperCnt.text);
        Assert.Equal("9,970", LottoPanel.labelChip.text);       // 20 mine do not pay the 30 of a ticket: chips do
        // The pool read from the server's private lotto state matches the client's copy, and its
        // tens digit appears in the second prize sprite: a pool of 1,230 would show digital_Num_3.
        int pool = Lobby.Private<int>(Lobby.Private<object>(Lobby.Server, "m_Lotto"), "nTotalPrize");
        Assert.Equal(pool, Data.LOTTO_INFO.nTotalPrize);
        Assert.Equal("digital_Num_" + pool / 10 % 10, LottoPanel.m_Prize.sprPrizes[1].spriteName);

        GameHost.Call("LottoPanel.OnClickAuto", null);
        // Auto picks exactly four numbers.
        Assert.Equal(4, LottoPanel.m_Buy.transNumbers.GetComponentsInChildren<UIToggle>().Count(t => t.value));
        GameHost.Call("LottoPanel.OnToggleUniqueNumber", "tgUniqueNumber");
        Assert.Equal("33", LottoPanel.labelPriceChip.text);     // 30 and a tenth, for one owned ticket
        // A random buy adds a second ticket whose numbers differ from the first.
        GameHost.Call("LottoPanel.OnClickRandomBuy", null);
        Engine.Run(0.2f);

        Assert.Equal(2, Data.nLottosList.Count);
        Assert.False(Data.nLottosList[0].SequenceEqual(Data.nLottosList[1]));
    }

    [Fact]
    public void Without_the_price_in_chips_or_mine_the_panel_refuses_and_a_refused_buy_adds_no_ticket()
    {
        Lobby.Start();
        // The chips are set on the server before connecting, so the client starts with 10.
        Lobby.Me.myAsset.nChip = 10;
        Lobby.Connect();
        GameHost.Call("LobbyManager.OnClickLotto", null);
        Engine.Run(0.2f);
        Pick(1, 2, 3, 4);

        GameHost.Call("LottoPanel.OnClickBuy", null);
        // The panel refuses on its own, before any request is sent, because 10 chips and 20 mine
        // each fall short of the price of 30.
        Assert.Equal("Not Enough Chip", StatusBar);

        Lobby.Me.myAsset.nMine = 0;         // the panel still counts 20 mine: the emulator refuses
        // The client is given 30 mine so its panel allows the buy, while the server has 0 mine and
        // 10 chips and refuses it.
        Data.pAsset.nMine = 30;
        LottoPanel.UpdateAsset();
        GameHost.Call("LottoPanel.OnClickBuy", null);
        Engine.Run(0.2f);
        // After the refusal no ticket is added and the chips stay at 10.
        Assert.Empty(Data.nLottosList);
        Assert.Equal("10", LottoPanel.labelChip.text);
    }

    [Fact]
    public void Regular_buying_buys_on_the_panels_timer_until_the_count_is_reached()
    {
        Lobby.Start();
        Lobby.Connect();
        GameHost.Call("LobbyManager.OnClickLotto", null);
        // Increase sets the regular-buy count to 1 and shows its mark.
        GameHost.Call("LottoPanel.OnClickRegularBuy", "Increase");
        Assert.Equal("1", LottoPanel.m_AutoBuy.labelCount.text);
        Assert.True(LottoPanel.m_AutoBuy.objMark.activeSelf);

        typeof(LottoPanel).GetField("m_fRegularBuyTimer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(LottoPanel, 29.5f);   // its 30 s nearly past
        // Runs until the ticket arrives, then half a second more: only one ticket is bought, and
        // once the count is reached the mark goes off.
        Engine.Run(20f, () => Data.nLottosList.Count > 0);
        Engine.Run(0.5f);

        Assert.Single(Data.nLottosList);
        Assert.False(LottoPanel.m_AutoBuy.objMark.activeSelf);
    }

    [Fact]
    public void The_draw_shows_its_balls_pays_my_ticket_ends_on_its_timer_and_is_in_the_history()
    {
        // A one-minute lotto round, so the draw starts within the waits below.
        Lobby.Start(lottoMinutes: 1);
        Lobby.Connect();
        GameHost.Call("LobbyManager.OnClickLotto", null);
        Pick(1, 2, 3, 4);                   // the emulator draws 3, 1, 4, 2
        GameHost.Call("LottoPanel.OnClickBuy", null);
        // Setting 200 lost chips on the server leads to the lost-chip gift that is later counted
        // as the second gift.
        Lobby.Me.nLostChip = 200;
        var show = Lobby.Manager.m_ShowPanel;

        Engine.Run(30f, () => show.gameObject.activeSelf);
        Assert.Equal(PlayStatusType.S_Lotto, Lobby.Manager.m_eStatus);
        Assert.False(LottoPanel.gameObject.activeSelf);
        Assert.Equal(1, Data.nGiftNewCnt);  // the winner's gift

        // each chosen ball falls through the gate: what LottoGoal.OnTriggerEnter2D is called with
        var goal = show.GetComponentInChildren<LottoGoal>();
        // Each ball is waited for until it reaches the Gate layer, and then the goal's trigger
        // handler is called directly with its collider, in the order of the draw.
        int gate = LayerMask.NameToLayer("Gate");
        foreach (var no in new[] { 3, 1, 4, 2 })
        {
            var ball = show.m_Lotto.transBallRoot.Find("Ball_" + no).gameObject;
            Engine.Run(20f, () => ball.layer == gate);
            Lobby.Invoke(goal, "OnTriggerEnter2D", ball.GetComponent<Collider2D>());
        }
        Engine.Run(2f);
        // Four balls appear in the win grid and a first prize is shown, because the ticket holds
        // all four drawn numbers.
        Assert.Equal(4, show.m_Lotto.gridWinBall.transform.childCount);
        Assert.StartsWith("No.1", show.m_Lotto.labelWinCount.text);
        Assert.True(show.objMyWin.activeSelf);

        Engine.Run(25f, () => !show.gameObject.activeSelf);
        Assert.False(show.gameObject.activeSelf);
        // The finished round clears the client's ticket list.
        Assert.Empty(Data.nLottosList);
        Engine.Run(20f, () => Lobby.Manager.m_Top.labelGiftCnt.text == "2");
        Assert.Equal("2", Lobby.Manager.m_Top.labelGiftCnt.text);     // and the lost-chip gift
        // Waits for the status to leave S_Lotto before the lotto panel is opened again.
        Engine.Run(15f, () => Lobby.Manager.m_eStatus != PlayStatusType.S_Lotto);

        GameHost.Call("LobbyManager.OnClickLotto", null);
        GameHost.Call("LottoPanel.OnToggleHistory", "Tab_History");
        Engine.Run(0.2f);
        var round = LottoPanel.m_History.grid.GetComponentsInChildren<LottoHistorySlot>().Single();
        // The history lists the round's numbers in drawn order rather than sorted, and marks the
        // round as a win.
        Assert.Equal("03 01 04 02 ", round.labelWinNumber.text);
        Assert.True(round.objWin.activeSelf);
    }

    [Fact]
    public void The_ranker_panel_lists_the_emulators_two_ranker_lists()
    {
        Lobby.Start();
        Lobby.Connect();

        GameHost.Call("LobbyManager.OnClickRankerPanel", null);
        // Opening the panel requests both ranker lists; 0.3 s gives their answers time to arrive.
        Engine.Run(0.3f);

        var lists = Lobby.Manager.m_RankerPanel.ranklist;
        Assert.True(Lobby.Manager.m_RankerPanel.gameObject.activeSelf);
        Assert.Equal("600", lists[0].labelPrize.text);
        var first = lists[0].grid.GetComponentsInChildren<Ranker_Slot>().First();
        Assert.Equal("User_1", first.labelName.text);
        Assert.Equal((0f, 1f, 1f), (first.labelName.color.r, first.labelName.color.g, first.labelName.color.b));   // cyan: mine
        // The second list shows five rows.
        Assert.Equal(5, lists[1].grid.transform.childCount);
        Assert.Equal("0.99", first.labelScore.text);       // list 1 reads its score as a rate
    }

    [Fact]
    public void The_ranker_show_opens_on_the_announce_closes_on_its_timer_and_gifts_the_ranked_player()
    {
        // A three-minute ranker round, so its announcement comes within the 30 s wait.
        Lobby.Start(rankerMinutes: 3);
        Lobby.Connect();
        var show = Lobby.Manager.m_ShowPanel;

        Engine.Run(30f, () => show.gameObject.activeSelf);
        Assert.True(show.m_Ranking.objRoot.activeSelf);
        Assert.Equal(PlayStatusType.S_Ranking, Lobby.Manager.m_eStatus);
        // The slot named "1" in the first list shows a stage count of 180.
        Assert.Equal("180", show.m_Ranking.ranklist[0].grid.transform.Find("1").GetComponent<Ranker_Slot>().labelStageCnt.text);
        // My win mark appears about four seconds into the show.
        Engine.Run(4f);
        Assert.True(show.objMyWin.activeSelf);

        Engine.Run(15f, () => !show.gameObject.activeSelf);
        Assert.False(show.gameObject.activeSelf);
        // Once the show closes, the live ranker label shows a dash and one new gift is counted for
        // me.
        Assert.Equal("-", Lobby.Manager.m_Ranker.labelLive.text);
        Assert.Equal(1, Data.nGiftNewCnt);
    }

    [Fact]
    public void A_received_gift_adds_to_my_mine_and_lowers_the_badge_and_a_second_receive_is_refused()
    {
        Lobby.Start();
        Lobby.Connect();
        // The server's MakeSendNewGift is called through reflection with a gift type and an
        // amount; 1.2 s lets the new gift reach the top badge.
        Lobby.Invoke(Lobby.Server, "MakeSendNewGift", GiftType.Ranker, 180);
        Engine.Run(1.2f);
        Assert.Equal("1", Lobby.Manager.m_Top.labelGiftCnt.text);

        GameHost.Call("LobbyManager.OnClickGiftPanel", null);
        Engine.Run(0.2f);
        var slot = Lobby.Manager.m_GiftPanel.grid.transform.Find("1").GetComponent<GiftSlot>();
        Assert.Equal("180", slot.labelPrize.text);
        GameHost.Call("GiftPanel.OnClickReceiveSlot", "gridGift/1/ReceiveBtn");
        Engine.Run(0.2f);

        // Mine becomes 200, the 180 of the gift plus the 20 held at the start, and the slot is
        // marked as received.
        Assert.Equal("200", Lobby.Manager.m_GiftPanel.labelMyMileage.text);
        Assert.True(slot.objReceived.activeSelf);
        Assert.False(Lobby.Manager.m_Top.labelGiftCnt.gameObject.activeSelf);

        pAck<pktGift_ReceiveAck> refused = null;
        var socket = MonoSingleton<WebSocketManager>.instance;
        // This handler keeps the answer and then passes it on to the socket's own handler, so the
        // refusal can be read while the app still handles it as usual.
        socket.m_Parser.On<pktGift_ReceiveAck>("GiftReceive", a => { refused = a; socket.OnAck_GiftReceive(a); });
        GameHost.Call("GiftPanel.OnClickReceiveSlot", "gridGift/1/ReceiveBtn");
        Engine.Run(0.2f);
        // Receiving the same gift a second time is refused with "Gift Empty", and the mine stays
        // at 200.
        Assert.Equal("Gift Empty", refused.szError);
        Assert.Equal(200, Data.pAsset.nMine);
        Assert.Single(Lobby.Manager.m_GiftPanel.grid.GetComponentsInChildren<GiftSlot>());   // listed again

        Lobby.Invoke(Lobby.Server, "MakeSendNewGift", GiftType.Lotto_C, 50);
        Lobby.Invoke(Lobby.Server, "MakeSendNewGift", GiftType.Lost, 10);
        GameHost.Call("LobbyManager.OnClickGiftPanel", null);
        Engine.Run(0.2f);
        string Look(GiftSlot s) => s.sprType.spriteName + " " + s.labelExpire.text;
        // Sorted by name, the slots show each type's icon and its time left: the Ranker and Lost
        // gifts have 2 days, Lotto_C has 3.
        Assert.Equal(new[] { "Icon_Rank 2d 0h", "Icon_Lotto 3d 0h", "Icon_BonusM 2d 0h" },
            Lobby.Manager.m_GiftPanel.grid.GetComponentsInChildren<GiftSlot>().OrderBy(g => g.name).Select(Look));
    }

    [Fact]
    public void The_room_panel_lists_the_tables_and_a_change_leaves_one_and_sits_at_the_other()
    {
        Lobby.Start();
        Lobby.Connect();

        GameHost.Call("LobbyManager.OnClickRoomPanel", null);
        // Runs until both tables are listed.
        Engine.Run(20f, () => Lobby.Manager.m_RoomPanel.gridRooms.transform.childCount == 2);
        var slots = Lobby.Manager.m_RoomPanel.gridRooms.GetComponentsInChildren<RoomSlot>();
        Assert.Equal(new[] { "1", "2" }, slots.Select(s => s.labelRoomNo.text));
        // The first slot is marked as current, because the player sits at table 1.
        Assert.True(slots[0].objCurrent.activeSelf);

        // "#1" is the second slot: ROOM_ID becomes 1, which the chat shows as Table 2, after
        // rising from Table 1.
        GameHost.Call("RoomSlot.OnClickChangeRoom", "gridRooms/#1");
        Engine.Run(1.5f);

        Assert.Equal(1, MonoSingleton<Global>.instance.ROOM_ID);
        var chat = Lobby.Manager.m_ChatWindow.tlAll.lines;
        Assert.Contains("Rise from the Table 1", chat[chat.Count - 2]);
        Assert.Contains("Sit at Table 2", chat.Last());
        Lobby.WaitForBetting();             // the new table's rounds reach me
    }

    [Fact]
    public void The_Telegram_app_going_to_the_background_leaves_the_table_and_coming_back_returns()
    {
        Lobby.Start();
        Lobby.Connect();

        GameHost.Call("TelegramPlugin.onEvent", "Deactivated");
        Engine.Run(0.2f);
        Assert.Contains("Rise from the Table 1", Lobby.Manager.m_ChatWindow.tlAll.lines.Last());
        // Going to the background also removes User_1 from the server's private user map.
        Assert.False(Lobby.Private<System.Collections.IDictionary>(Lobby.Server, "m_mapUser").Contains("User_1"));

        GameHost.Call("TelegramPlugin.onEvent", "Activated");
        Engine.Run(0.2f);
        Assert.Contains("Sit at Table 1", Lobby.Manager.m_ChatWindow.tlAll.lines.Last());
        Lobby.WaitForBetting();
    }

    [Fact]
    public void Settings_reach_the_sound_and_are_kept_for_the_next_start()
    {
        Lobby.Start();
        GameHost.Call("LobbyManager.OnClickMore", null);
        Engine.Run(0.1f);
        var sound = MonoSingleton<SoundManager>.instance;

        // Each setting reaches the SoundManager at once: BGM muted, effects volume at 0.4 and
        // jackpot sound off.
        GameHost.Call("MorePanel.OnToggleBgm", "tgBgm");
        GameHost.Set("MorePanel.pbSound", "0.4");
        GameHost.Call("MorePanel.OnToggleJackpot", "tgJackpot");
        GameHost.Call("MorePanel.OnToggleTableColor", "Blue");
        Assert.True(sound.m_audioBgm.mute);
        Assert.Equal(0.4f, sound.m_audioEffect.volume);
        Assert.False(sound.IS_JACKPOT_SOUND);
        Assert.False(Lobby.Manager.m_PushMark.objMore.activeSelf);
        GameHost.Execute("key Escape");
        Engine.Run(0.1f);
        Assert.False(Lobby.Manager.m_MorePanel.gameObject.activeSelf);

        GameHost.Start("Lobby");            // the next start, with the same PlayerPrefs
        Engine.Run(0.3f);
        GameHost.Call("LobbyManager.OnClickMore", null);
        var more = Lobby.Manager.m_MorePanel;
        // After the restart, the settings are read back from PlayerPrefs: BGM still muted, the
        // toggles and slider restored, and the blue table background shown instead of the green
        // one.
        Assert.True(MonoSingleton<SoundManager>.instance.m_audioBgm.mute);
        Assert.False(more.tgBgm.value);
        Assert.Equal(0.4f, more.pbSound.value);
        Assert.False(more.tgJackpot.value);
        Assert.True(Lobby.Manager.objTableBg_Blue.activeSelf);
        Assert.False(Lobby.Manager.objTableBg_Green.activeSelf);
        Assert.False(Lobby.Manager.m_PushMark.objMore.activeSelf);
    }

    [Fact]
    public void Dialogs_answer_their_callers_and_Escape_closes_the_top_panel_then_twice_quits()
    {
        Lobby.Start(4);
        Lobby.Connect();
        Lobby.WaitForBetting();
        // A bet is placed before the room change, which then asks for confirmation.
        Lobby.Bet(11);
        GameHost.Call("LobbyManager.OnClickRoomPanel", null);
        Engine.Run(20f, () => Lobby.Manager.m_RoomPanel.gridRooms.transform.childCount == 2);
        var box = MonoSingleton<MsgBox>.instance;

        GameHost.Call("RoomSlot.OnClickChangeRoom", "gridRooms/#1");
        Assert.Equal("Do you really want to move?", box.m_Box.labelMsgText.text);
        // Cancel closes the box and the player stays in room 0.
        GameHost.Call("MsgBox.OnClickCancel", null);
        Engine.Run(1.5f);
        Assert.False(box.objMsgRoot.activeSelf);
        Assert.Equal(0, MonoSingleton<Global>.instance.ROOM_ID);
        MsgBox.TIME_WAIT_SERVER_REPLY = 0.3f;       // a server wait that the dialog replaces does not hide it
        box.Waiting();
        GameHost.Call("RoomSlot.OnClickChangeRoom", "gridRooms/#1");
        Engine.Run(0.6f);
        // The static wait is put back to 6 s, so the tests that follow keep the usual wait.
        MsgBox.TIME_WAIT_SERVER_REPLY = 6f;
        // The box is still open after the 0.3 s wait has passed; OK then moves the player to room
        // 1.
        Assert.True(box.objMsgRoot.activeSelf);
        GameHost.Call("MsgBox.OnClickOk", null);
        Engine.Run(1.5f);
        Assert.Equal(1, MonoSingleton<Global>.instance.ROOM_ID);

        Data.eUSER_TYPE = UserType.USER_ADMIN_SUPER;      // the input dialog's caller: the admin PIN
        // Four clicks on the admin button by a super admin open the input tab for the PIN.
        for (int i = 0; i < 4; i++) GameHost.Call("LobbyManager.OnClickAdminPanel", null);
        Assert.True(box.objTab[(int)eBoxTabType.INPUT].activeSelf);
        GameHost.Set("MsgBox.m_Input.inputStr", "1234");
        // The PIN entered here does not open the admin panel.
        GameHost.Call("MsgBox.OnClickOk_Input", null);
        Assert.False(Lobby.Manager.m_Admin.m_AdminPanel.gameObject.activeSelf);
        GameHost.Call("LobbyManager.OnClickAdminPanel", null);
        // Cancelling the input closes the box without anything else happening.
        GameHost.Call("MsgBox.OnClickCancel_Input", null);
        Assert.False(box.objMsgRoot.activeSelf);

        GameHost.Call("LobbyManager.OnClickLotto", null);
        // The first Escape closes the top panel, the lotto panel, without quitting; two more
        // Escapes after that request quit.
        GameHost.Execute("key Escape");
        Engine.Run(0.1f);
        Assert.False(LottoPanel.gameObject.activeSelf);
        Assert.False(Engine.QuitRequested);
        GameHost.Execute("key Escape");
        Engine.Run(0.1f);
        GameHost.Execute("key Escape");
        Engine.Run(0.1f);
        Assert.True(Engine.QuitRequested);
    }
}

public class LobbyRuleTests
{
    /// <summary>
    /// Reads a private field by name through Lobby.Private.
    /// </summary>
    static object Field(object o, string name) => Lobby.Private<object>(o, name);

    /// <summary>
    /// GetField without binding flags only finds public fields, so every field set this way must be
    /// public.
    /// </summary>
    static void SetField(object o, string name, object value) => o.GetType().GetField(name).SetValue(o, value);

    /// <summary>
    /// Calls the server's buy handler directly as the named user, without going through the client.
    /// </summary>
    static void Buy(string user, string numbers) =>
        Lobby.Server.OnPacket_LottoBuy(new pktLotto_BuyReq { szLottoNumber = numbers }, user);

    [Fact]
    public void The_emulators_draw_gives_four_numbers_the_first_prize_three_the_second_and_else_carries_the_pool_over()
    {
        Lobby.Start();
        var papers = (System.Collections.IList)Field(Lobby.Server, "m_LottoPaperList");
        var lotto = Field(Lobby.Server, "m_Lotto");
        var rounds = (List<pktLotto_Result>)Field(Lobby.Server, "m_LottoRoundList");
        // The tickets are cleared so only the three below take part, and the pool is set to 1000.
        papers.Clear();
        SetField(lotto, "nTotalPrize", 1000);
        // Against the draw of 3, 1, 4, 2, User_2's ticket holds all four numbers, User_3's first
        // ticket three and the second two.
        Buy("User_2", "2,4,1,3");
        Buy("User_3", "1,2,3,9");
        Buy("User_3", "1,2,9,10");
        SetField(lotto, "nPriceMine", 60);      // a price raised by the pool

        Lobby.Invoke(Lobby.Server, "LottoAnnounce");

        var first = rounds.Last();
        // One first and one second winner. The pool is 1090, the 1000 that was set plus 90 from
        // the three tickets; the second prize is a fifth of it, 218, and the first prize is the
        // rest, 872.
        Assert.Equal((1, 1), (first.nWinCnt_1, first.nWinCnt_2));
        Assert.Equal(1090 / 5, first.nPrize_2);
        Assert.Equal(1090 - 1090 / 5, first.nPrize_1);
        // With a first-prize winner the whole pool is paid out, and it drops to 0.
        Assert.Equal(0, (int)Field(lotto, "nTotalPrize"));
        Assert.Equal(30, (int)Field(lotto, "nPriceMine"));      // back to the minimum with the pool

        // A second round with only a second-prize winner. The pool of 1030, 1000 plus one ticket's
        // 30, pays 1030/5 = 206, and the remaining 824 carries over, with the transfer count at 1.
        SetField(lotto, "nTotalPrize", 1000);
        Buy("User_2", "4,3,2,9");
        Lobby.Invoke(Lobby.Server, "LottoAnnounce");

        var second = rounds.Last();
        Assert.Equal((0, 1), (second.nWinCnt_1, second.nWinCnt_2));
        Assert.Equal(1030 - 1030 / 5, (int)Field(lotto, "nTotalPrize"));
        Assert.Equal(1, (int)Field(lotto, "nTransferCnt"));
    }

    [Fact]
    public void A_lotto_ticket_is_paid_in_mine_first_then_chips_and_refused_without_either()
    {
        Lobby.Start();
        Lobby.Connect();
        pAck<pktLotto_BuyAck> ack = null;
        MonoSingleton<WebSocketManager>.instance.m_Parser.On<pktLotto_BuyAck>("LottoBuy", a => ack = a);

        // With 40 mine, the first ticket is paid from mine (40 → 10) and the chips are untouched.
        // The second ticket finds 10 mine short of 30 and costs 30 chips instead (10000 → 9970).
        Lobby.Me.myAsset.nMine = 40;
        Buy("User_1", "1,2,3,4");
        Assert.Equal((10, 10000), (ack.Data.pAsset.nMine, ack.Data.pAsset.nChip));
        Buy("User_1", "1,2,3,5");
        Assert.Equal((10, 9970), (ack.Data.pAsset.nMine, ack.Data.pAsset.nChip));

        // With 29 chips and 10 mine, neither can pay 30, so the buy is refused and the chips stay
        // at 29.
        Lobby.Me.myAsset.nChip = 29;
        Buy("User_1", "1,2,3,6");
        Assert.False(ack.bSuccess);
        Assert.Equal("Insufficient Chip", ack.szError);
        Assert.Equal(29, Lobby.Me.myAsset.nChip);

        (Lobby.Me.myAsset.nMine, Lobby.Me.myAsset.nChip) = (40, 100);     // asked in chips: chips, though the mine would pay
        Lobby.Server.OnPacket_LottoBuy(new pktLotto_BuyReq { szLottoNumber = "1,2,3,7", bByChip = true }, "User_1");
        // The chips drop from 100 to 70 and the mine stays at 40.
        Assert.Equal((40, 70), (ack.Data.pAsset.nMine, ack.Data.pAsset.nChip));
    }

    [Fact]
    public void The_ranker_prizes_go_to_the_ranks_with_enough_stages_and_the_next_prize_stays_in_its_bounds()
    {
        Lobby.Start();
        Lobby.Connect();
        Lobby.Invoke(Lobby.Server, "AddRanker", 6, "User_6", 99);

        Lobby.Invoke(Lobby.Server, "RankerAnnounce");

        var ranks = (List<pktRanker>)Field(Lobby.Server, "m_RankList");
        // Ranks 1 to 5 get 180, 120, 84, 60 and 42, and the added sixth ranker gets 0.
        Assert.Equal(new[] { 180, 120, 84, 60, 42, 0 }, ranks.Select(r => r.nPrize));
        // The ranker announcement gives me one new gift.
        Assert.Equal(1, MonoSingleton<DataManager>.instance.nGiftNewCnt);

        var ranker = Field(Lobby.Server, "m_Ranker");
        // Sets the ranker's server profit, fund and pool, then returns CalcNextPrize for the given
        // prize paid; the field is read afterwards to see how much of the fund was used.
        int Next(int server, int fund, int total, int paid)
        {
            SetField(ranker, "nProfitServer", server);
            SetField(ranker, "nProfitFund", fund);
            SetField(ranker, "nTotalPrize", total);
            return (int)Lobby.Invoke(Lobby.Server, "CalcNextPrize", paid);
        }
        Assert.Equal(10000, Next(60000, 0, 0, 0));                  // the server's profit is kept at 50,000 at most
        Assert.Equal(10000, (int)Field(ranker, "nProfitFund"));
        Assert.Equal(600, Next(1000, 2000, 0, 0));                  // below 5,000 the fund tops it up as far as it goes
        Assert.Equal(0, (int)Field(ranker, "nProfitFund"));
        Assert.Equal(1000, Next(2000, 0, 1000, 400));               // an unpaid prize goes to the fund (x 100 / 20)
        Assert.Equal(0, (int)Field(ranker, "nProfitFund"));
    }

    [Fact]
    public void UpdateInform_turns_a_bracketed_KST_time_into_local_time_and_hides_an_empty_notice()
    {
        Lobby.Start();
        var label = Lobby.Manager.labelInform;

        // The bracketed 15:30 is read as KST, which is nine hours ahead of UTC, and rewritten in
        // local time with two-digit minutes.
        Global.REMOTE_INFORM = "Maintenance at [15:30] today";
        Lobby.Manager.UpdateInform();
        // The expected value is today at 06:30 UTC converted to local time, printed with the hour
        // unpadded.
        var local = DateTime.SpecifyKind(DateTime.Today.AddHours(15.5 - 9), DateTimeKind.Utc).ToLocalTime();
        Assert.Equal($"Maintenance at [{local.Hour}:{local.Minute:D2}] today", label.text);

        Global.REMOTE_INFORM = "No time here: none";
        Lobby.Manager.UpdateInform();
        Assert.Equal("No time here: none", label.text);

        Global.REMOTE_INFORM = "[FF0000]Notice: soon[-]";      // a colour tag, no time
        Lobby.Manager.UpdateInform();
        Assert.Equal("[FF0000]Notice: soon[-]", label.text);

        // An empty notice hides the label.
        Global.REMOTE_INFORM = "";
        Lobby.Manager.UpdateInform();
        Assert.False(label.gameObject.activeSelf);
    }

    [Fact]
    public void ParseReferrer_reads_ref_and_a_Telegram_startapp_ref_and_nothing_else()
    {
        // ref= in the query yields its code directly, and startapp=ref_ yields the text after the
        // prefix, even when another parameter comes first.
        Assert.Equal("CODE1", DataManager.ParseReferrer("https://game.example/?ref=CODE1"));
        Assert.Equal("CODE2", DataManager.ParseReferrer("https://game.example/?lang=ko&startapp=ref_CODE2"));
        // startapp without the ref_ prefix, ref= in the path rather than the query, and null each
        // give an empty string.
        Assert.Equal("", DataManager.ParseReferrer("https://game.example/?startapp=other"));
        Assert.Equal("", DataManager.ParseReferrer("https://game.example/ref=CODE"));
        Assert.Equal("", DataManager.ParseReferrer(null));
    }
}
