/*
 * Exercises rankings, event rankings, the admin asset ranking, friends and chip sending, invites,
 * the lucky bag, the admin panel and chip charging against the in-process server. Each test starts
 * the lobby and sets the server's player records directly where needed. It then drives the UI with
 * Tap and the server with Push, waiting on a visible condition before asserting. Several tests
 * push a jackpot list naming a second player before using that player. Wallet flows are followed
 * up to the QR view, and only a pushed finish message pays or moves anything.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// Rankings, friends, the lucky bag, the admin panel and buying chips, online against the stand-in server.
public class ServerRankFriendWalletJobTests
{
    static DataManager Data => Online.Data;
    static LobbyManager Manager => Lobby.Manager;
    static GameServer.Player Me => Online.Server.Find("Admin");
    /// <summary>
    /// The shared MsgBox's status bar text, where refusals and results appear.
    /// </summary>
    static string StatusBar => MonoSingleton<MsgBox>.instance.m_Bar.labelText.text;
    /// <summary>
    /// The shared MsgBox's dialog text, where confirmations appear.
    /// </summary>
    static string Dialog => MonoSingleton<MsgBox>.instance.m_Box.labelMsgText.text;

    static void StartLobby() => Online.StartLobby();

    /// <summary>
    /// Passes an optional condition through to Online.Tap for the wait after the tap.
    /// </summary>
    static void Tap(string target, string name = null, Func<bool> until = null) => Online.Tap(target, name, until);

    /// <summary>
    /// Wraps a command and its data in the server's message envelope with an empty Error and pushes
    /// it. It then runs a fixed 0.3 seconds when no condition is given, or up to 20 seconds until
    /// the condition holds.
    /// </summary>
    static void Push(string cmd, string data, Func<bool> until = null)
    {
        Online.Server.Push("{\"Cmd\":\"" + cmd + "\",\"data\":" + data + ",\"Error\":\"\"}");
        Engine.Run(until == null ? 0.3f : 20f, until);
    }

    /// <summary>
    /// Reads one label from each slot component of type T under the grid, in child order, so a
    /// whole list's names or scores can be compared at once.
    /// </summary>
    static string[] Names<T>(UIGrid grid, Func<T, UILabel> label) where T : Component =>
        grid.GetComponentsInChildren<T>().Select(s => label(s).text).ToArray();

    [Fact]
    public void The_rankings_list_profit_jackpots_per_period_and_lotto_prizes_a_page_at_a_time()
    {
        StartLobby();
        var ranks = Manager.m_RanksPanel;
        Tap("LobbyManager.OnClickRanksPanel", null, () => ranks.m_Profit.grid.transform.childCount > 0);
        Tap("RanksPanel.OnClickCategoryTab", "Rank_3");
        // A server's empty lotto page still marks the lotto list ready.
        Push("LottoRankList", "{\"pRanks\":[]}");                             // a server's empty page still lists
        Assert.True(ranks.m_Lotto.bReady);
        // The daily jackpot ranking is kept under its period key once it arrives.
        Tap("RanksPanel.OnClickCategoryTab", "Rank_2", () => Data.m_mapJackpotRank.ContainsKey(PeriodType.Daily));
        Assert.Null(Data.m_mapJackpotRank[PeriodType.Daily].pRanks);             // no jackpot yet: none, not an empty list
        Tap("RanksPanel.OnClickClose");

        // The same jackpot round as in ServerJobTests gives 28,100. A lost 100 then leaves 28,000.
        ServerJobTests.Round(new[] { 11, 51 }, "[11,51]");                      // my jackpot: 100 on triple 1
        Engine.Run(20f, () => Lobby.Text("labelMyChip") == "28,100");
        ServerJobTests.Round(new[] { 12 }, "[11]");
        Engine.Run(20f, () => Lobby.Text("labelMyChip") == "28,000");
        Assert.Equal("28,000", Lobby.Text("labelMyChip"));
        // Adds another player's jackpot of 5,500 on block 41 to the server's list.
        Push("BroadJackpotList", "{\"pJackpots\":[{\"szName\":\"Bob\",\"nBlockNo\":41,\"nPrizeChip\":5500}]}");
        // The lotto announce carries 20 winner names and a 1-second show. The client enters
        // S_Lotto and closes the show panel, and then a new betting window is pushed.
        Push("BroadLottoAnnounce", "{\"pResult\":{\"szWinNumber\":\"1,2,3,4\"},\"pNextInfo\":{\"nWinPrize\":300,\"szWinners\":\""
             + string.Join(",", Enumerable.Range(1, 20).Select(i => "Winner" + i)) + "\"},\"nSecShowTime\":1}");
        Engine.Run(20f, () => Manager.m_eStatus == PlayStatusType.S_Lotto);     // the draw's show, then the next round
        Engine.Run(20f, () => !Manager.m_ShowPanel.gameObject.activeSelf);
        Push("BroadTimeBet", "{\"nSecondToBet\":9}");

        Tap("LobbyManager.OnClickRanksPanel");
        // The profit ranking lists the account first, with 2 rounds played.
        Tap("RanksPanel.OnClickCategoryTab", "Rank_1", () => Names<ProfitRankSlot>(ranks.m_Profit.grid, s => s.labelStageCnt).FirstOrDefault() == "2");
        Assert.Equal("Admin", Names<ProfitRankSlot>(ranks.m_Profit.grid, s => s.labelName)[0]);   // two rounds bet in

        Tap("RanksPanel.OnClickCategoryTab", "Rank_2");
        Tap("RanksPanel.OnJackpotToggle", "Period_2", () => ranks.m_Jackpot.grid.transform.childCount > 0);
        Assert.Equal(new[] { "Admin", "Bob" }, Names<JackpotRankSlot>(ranks.m_Jackpot.grid, s => s.labelName));
        // For the account's triple 1, the prize divided by the block's times gives 18,100 / 181 =
        // 100.
        Assert.Equal(new[] { "100", "500" }, Names<JackpotRankSlot>(ranks.m_Jackpot.grid, s => s.labelBetting));  // the prize / the block's times
        Assert.True(Data.m_mapJackpotRank.ContainsKey(PeriodType.Monthly));     // each period asked once, then kept

        Tap("RanksPanel.OnClickCategoryTab", "Rank_3", () => ranks.m_Lotto.grid.transform.childCount > 0);
        // The lotto rank list comes in pages, and the first shows 15 of the 20 winners.
        Assert.Equal(15, ranks.m_Lotto.grid.transform.childCount);
        // Moving the grid down by 15 rows imitates a drag past its end, which asks for the next
        // page.
        ranks.m_Lotto.grid.transform.localPosition = new Vector3(0, 15 * ranks.m_Lotto.grid.cellHeight, 0);   // dragged past its end
        Engine.Run(20f, () => ranks.m_Lotto.grid.transform.childCount > 15);
        Assert.Equal(20, ranks.m_Lotto.grid.transform.childCount);               // the next page
        Assert.Equal(20, Data.m_mapLottoRank[1].Last().nRank);
    }

    [Fact]
    public void Event_rankings_show_todays_jackpots_the_weeks_mine_and_the_months_mentors()
    {
        StartLobby();
        // Two jackpots are pushed so today's jackpot ranking has entries, with the account's 800
        // on top.
        Push("BroadJackpotList", "{\"pJackpots\":[{\"szName\":\"Admin\",\"nBlockNo\":51,\"nPrizeChip\":800},{\"szName\":\"Bob\",\"nBlockNo\":52,\"nPrizeChip\":100}]}");
        var events = Manager.m_EventRanksPanel;

        Tap("LobbyManager.OnClickWeeklyMinePanel", null, () => events.m_DailyJackpot.grid.transform.childCount > 0);
        Assert.Equal("800", events.m_DailyJackpot.grid.GetComponentsInChildren<DailyJackpotSlot>()[0].labelScore.text);

        // Setting the account's mine to 70 on the server puts it above the other player's 20 in
        // the weekly list.
        Online.Server.Find("Admin").nMine = 70;
        Tap("EventRanksPanel.OnClickCategoryTab", "Event_2", () => events.m_WeeklyMine.grid.transform.childCount > 0);
        Assert.Equal(new[] { "70", "20" }, Names<WeeklyMineSlot>(events.m_WeeklyMine.grid, s => s.labelScore));
        Tap("EventRanksPanel.OnClickWeeklyMineAdmin", null, () => Names<WeeklyMineSlot>(events.m_WeeklyMine.grid, s => s.labelScore).FirstOrDefault() == "20");
        Assert.Equal(new[] { "20", "70" }, Names<WeeklyMineSlot>(events.m_WeeklyMine.grid, s => s.labelScore));   // the admin's order

        // The monthly mentor list puts the account first.
        Tap("EventRanksPanel.OnClickCategoryTab", "Event_3", () => events.m_MonthlyMentor.grid.transform.childCount > 0);
        Assert.Equal("Admin", events.m_MonthlyMentor.grid.GetComponentsInChildren<MonthlyMentorSlot>()[0].labelName.text);
    }

    [Fact]
    public void The_admin_asset_ranking_orders_by_the_chosen_asset_reverses_and_keeps_to_live_players()
    {
        StartLobby();
        Push("BroadJackpotList", "{\"pJackpots\":[{\"szName\":\"Bob\",\"nBlockNo\":41,\"nPrizeChip\":5000}]}");
        // The other player is given 500 mine, so ordering by Asset_2 puts that player first.
        Online.Server.Find("Bob").nMine = 500;
        var assets = Manager.m_Admin.m_AssetRankPanel;
        string[] Listed() => Names<AssetRankSlot>(assets.grid, s => s.labelName);

        Tap("LobbyManager.OnClickAdminAssetRankPanel", null, () => assets.grid.transform.childCount == 2);
        Tap("AdminAssetRankPanel.OnToggleAsset", "Asset_2", () => Listed().FirstOrDefault() == "Bob");
        Assert.Equal(new[] { "Bob", "Admin" }, Listed());
        // Admin order flips the list. Live then leaves only the account.
        Tap("AdminAssetRankPanel.OnClickAdminOrder", null, () => Listed().FirstOrDefault() == "Admin");
        Assert.Equal(new[] { "Admin", "Bob" }, Listed());
        Tap("AdminAssetRankPanel.OnClickLive", null, () => assets.grid.transform.childCount == 1);
        Assert.Equal(new[] { "Admin" }, Listed());
    }

    [Fact]
    public void Friends_are_listed_and_a_tapped_friend_is_sent_chips_after_the_confirmation()
    {
        StartLobby();
        Push("BroadJackpotList", "{\"pJackpots\":[{\"szName\":\"Bob\",\"nBlockNo\":41,\"nPrizeChip\":1}]}");
        // Making the account the other player's mentor lets that player appear in the friend list.
        Online.Server.Find("Bob").szMentorName = "Admin";
        var friends = Manager.m_FriendPanel;

        Tap("LobbyManager.OnClickFriend", null, () => friends.m_Friend.grid.transform.childCount > 0);
        Assert.Equal(new[] { "Bob" }, Names<FriendSlot>(friends.m_Friend.grid, s => s.labelName));

        // Tapping a friend's row fills the send-chip name and shows the send button.
        Tap("FriendPanel.OnClickInviteSend", "gridFriend/Bob/BgBtn");
        Assert.Equal("Bob", friends.m_SendChip.inputFriendName.value);
        Assert.True(friends.m_SendChip.objSendChipBtn.activeSelf);
        GameHost.Set("FriendPanel.m_SendChip.inputChipAmount", "250");
        Tap("FriendPanel.OnClickSendChip");
        Assert.Equal("Are you sure you want to send chips to Bob?", Dialog);
        Tap("MsgBox.OnClickOk", null, () => StatusBar == "The chip was sent successfully");

        // 250 chips move: 10,000 − 250 = 9,750 for the account, and 10,000 + 250 = 10,250 for the
        // receiver.
        Assert.Equal((9750, 10250), (Me.nChip, Online.Server.Find("Bob").nChip));
        Assert.Equal("9,750", Lobby.Text("labelMyChip"));
        Engine.Run(20f, () => friends.m_SendChip.grid.transform.childCount > 0);      // the send tab's log, asked again
        Assert.Equal(new[] { "Bob" }, Names<SendChipSlot>(friends.m_SendChip.grid, s => s.labelName));
    }

    [Fact]
    public void SendChip_is_refused_for_an_unknown_name_and_beyond_my_chips_and_search_says_which_names_exist()
    {
        StartLobby();
        Push("BroadJackpotList", "{\"pJackpots\":[{\"szName\":\"Bob\",\"nBlockNo\":41,\"nPrizeChip\":1}]}");
        var send = Manager.m_FriendPanel.m_SendChip;
        Tap("LobbyManager.OnClickFriend");
        Tap("FriendPanel.OnClickCategoryTab", "Friend_2");

        // Search marks a name valid only if the server knows it. An unknown name gets User Not
        // Found and no mark, while a known one turns the mark on and shows the send button.
        GameHost.Set("FriendPanel.m_SendChip.inputFriendName", "Nobody");
        Tap("FriendPanel.OnClickSearchName", null, () => StatusBar == "User Not Found");
        Assert.False(send.objValidMark.activeSelf);
        GameHost.Set("FriendPanel.m_SendChip.inputFriendName", "Bob");
        Tap("FriendPanel.OnClickSearchName", null, () => send.objValidMark.activeSelf);
        Assert.True(send.objSendChipBtn.activeSelf);

        // Two refusals after confirmation: an unknown name, and 20,000 chips against 10,000 held.
        // Each gives its own status message, and no chips move.
        foreach (var (name, chips, error) in new[] { ("Nobody", "10", "User Not Found"), ("Bob", "20000", "Insufficient Chip") })
        {
            GameHost.Set("FriendPanel.m_SendChip.inputFriendName", name);
            GameHost.Set("FriendPanel.m_SendChip.inputChipAmount", chips);
            Tap("FriendPanel.OnClickSendChip");
            Tap("MsgBox.OnClickOk", null, () => StatusBar == error);
            Assert.Equal(error, StatusBar);
        }
        Assert.Equal(10000, Me.nChip);
        Assert.Equal("10,000", Lobby.Text("labelMyChip"));
    }

    [Fact]
    public void The_invite_copies_my_referral_link_and_the_admin_share_opens_it()
    {
        // The landing address is set only around the lobby start. Clearing it in finally keeps it
        // out of later tests even if the start throws.
        Environment.SetEnvironmentVariable("SOCIALDICE_URL_LANDING", "https://game.example/play");
        try { StartLobby(); }
        finally { Environment.SetEnvironmentVariable("SOCIALDICE_URL_LANDING", null); }
        Tap("LobbyManager.OnClickFriend");

        Tap("FriendPanel.OnClickInvite");
        // The invite link is the landing address with the account name as its ref parameter. It
        // goes to the clipboard and onto the panel.
        Assert.Equal("https://game.example/play?ref=Admin", WebGLPlugin.CLIPBOARD);
        Assert.Equal("https://game.example/play?ref=Admin", Manager.m_FriendPanel.m_Invite.labelUrl.text);
        Tap("FriendPanel.OnClickInviteClose");
        Assert.False(Manager.m_FriendPanel.m_Invite.objRoot.activeSelf);

        // The admin share opens a share page with that invite link percent-encoded as its url
        // parameter. Online.Printed captures what the call prints.
        Assert.Contains("OpenURL: https://t.me/share/url?url=https%3A%2F%2Fgame.example%2Fplay%3Fref%3DAdmin",
            Online.Printed(() => GameHost.Call("AdminPanel.OnClickServerResult", null)));
    }

    [Fact]
    public void A_pushed_lucky_bag_shows_to_a_player_with_a_bet_and_its_shot_is_announced_to_the_table()
    {
        StartLobby();
        // A bet is placed before the lucky bag push, since the bag shows only to a player with a
        // bet.
        Push("BroadTimeBet", "{\"nSecondToBet\":9}");
        Engine.Run(20f, () => Manager.m_eStatus == PlayStatusType.S_Bet_User);
        Tap("Block.OnClickPlus", "Block_12", () => Me.mapBet.Count > 0);

        Push("BroadLuckyAnnounce", "{\"nRound\":1,\"nPrizeMine\":70}", () => Manager.m_LuckyBag.gameObject.activeSelf);
        Assert.True(Manager.m_LuckyBag.gameObject.activeSelf);
        Assert.True(Manager.m_LuckyBag.objBagEnable.activeSelf);
        // Tapping the bag takes the 70 prize, bringing the account's mine on the server to 90. The
        // jackpot panel then lists the account first with 70, and the bag hides.
        Tap("LuckyBag.OnClickBag", null, () => Manager.m_JackpotPanel.objRoot.activeSelf);

        Assert.Equal(90, Me.nMine);
        var first = Manager.m_JackpotPanel.m_Luckys[0];
        Assert.Equal(("Admin", "70"), (first.labelName.text, first.labelPrize.text));
        Assert.False(Manager.m_LuckyBag.gameObject.activeSelf);
    }

    [Fact]
    public void The_admin_panel_opens_on_the_PIN_gets_points_runs_cheats_and_plays_as_a_guest()
    {
        StartLobby();
        var admin = Manager.m_Admin.m_AdminPanel;
        void Pin(string pin)
        {
            // Four taps on the admin area bring up a PIN input. The run afterwards lets the tap
            // count lapse so the next attempt starts over.
            for (int i = 0; i < 4; i++) GameHost.Call("LobbyManager.OnClickAdminPanel", null);
            GameHost.Set("MsgBox.m_Input.inputStr", pin);
            GameHost.Call("MsgBox.OnClickOk_Input", null);
            Engine.Run(1.1f);       // the taps count within a second
        }
        // A wrong PIN leaves the panel closed, and the right one opens it.
        Pin("0000");
        Assert.False(admin.gameObject.activeSelf);
        Pin("ADMIN_PIN_PLACEHOLDER");
        Assert.True(admin.gameObject.activeSelf);

        // Getting points after confirmation gives a wallet amount of 100 and closes the panel.
        Tap("AdminPanel.OnClickAdminGetChip");
        Tap("MsgBox.OnClickOk", null, () => Data.NumiAmount > 0);
        Assert.Equal(100, Data.NumiAmount);
        Assert.False(admin.gameObject.activeSelf);

        // Each cheat is echoed into the all-chat with a leading #. Chip 12345 sets the server's
        // chips and reports OK, while an unknown cheat gets Invalid Cheat.
        GameHost.Set("AdminPanel.inputCheat", "Chip 12345");
        Tap("AdminPanel.OnSubmitCheat", null, () => Manager.m_ChatWindow.tlAll.lines.Last() == "# Chip 12345");
        Assert.Equal(12345, Me.nChip);
        Assert.Contains(Manager.m_ChatWindow.tlAll.lines, l => l == "Chip 12345 : OK");
        Assert.Equal("# Chip 12345", Manager.m_ChatWindow.tlAll.lines.Last());
        GameHost.Set("AdminPanel.inputCheat", "Jump 1");
        Tap("AdminPanel.OnSubmitCheat", null, () => Manager.m_ChatWindow.tlAll.lines.Contains("Invalid Cheat"));
        Assert.Contains("Invalid Cheat", Manager.m_ChatWindow.tlAll.lines);

        // Simulate signs out to the Login scene as a guest.
        Tap("AdminPanel.OnClickSimulate", null, () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Login");
        Assert.True(Data.IS_GUEST);

        // A fresh lobby is started for FreeUser, which reports OK and asks the engine to quit.
        StartLobby();
        Tap("AdminPanel.OnClickFreeUser", null, () => Engine.QuitRequested);
        Assert.Contains("FreeUser 1 : OK", Manager.m_ChatWindow.tlAll.lines);
        Assert.True(Engine.QuitRequested);      // the game ends after freeing the user
    }

    [Fact]
    public void Charging_chips_shows_the_wallets_QR_and_only_a_pushed_finish_pays_them()
    {
        StartLobby();
        // With 2.5 on the server's record, the panel shows it, and max input converts at 100 chips
        // each, giving 250.
        Me.fNumi = 2.5;
        var charge = Manager.m_ChargeChipPanel;
        Tap("LobbyManager.OnClickChargeChip", null, () => Data.NumiAmount > 0);
        Assert.Equal("2.5", charge.labelTotalMunmi.text);

        Tap("ChargeChipPanel.OnClickMaxInput");
        Assert.Equal("250", charge.labelOutput.text);
        // Backspace, then 1, turns 2.5 into 2.1, which converts to 210 chips.
        Tap("ChargeChipPanel.OnClickBackSpace");
        Tap("ChargeChipPanel.OnClickNumber", "ChargeChipPanel/NumberPad/Number_1");
        GameHost.Call("ChargeChipPanel.OnChangeInput", null);
        Assert.Equal(("2.1", "210"), (charge.inputValue.value, charge.labelOutput.text));

        // Charging opens an Exchange QR view, and the wait is on its texture being set.
        Tap("ChargeChipPanel.OnClickCharge", null, () => Online.Qr.txImage.mainTexture != null);
        Assert.Equal("Exchange", Online.Qr.labelTitle.text);
        Assert.InRange((Online.Qr.m_dtExpired - DateTime.Now).TotalSeconds, 170, 180);
        Engine.Run(1f);
        Assert.Equal(10000, Data.pAsset.nChip);         // the wallet stand-in never pays
        Push("ChargeChipFinish", "{\"szTradeId\":\"charge_9\"}");       // a trade no one opened goes to no one
        Assert.True(Online.Qr.objUiRoot.activeSelf);

        // The matching trade id pays 10,000 + 210 = 10,210 chips, and 2.5 − 2.1 leaves 0.4. The
        // value is rounded to 6 places because the subtraction is done on doubles.
        Push("ChargeChipFinish", "{\"szTradeId\":\"charge_1\"}", () => !Online.Qr.objUiRoot.activeSelf);     // the trade that the server opened
        Assert.Equal("10,210", Lobby.Text("labelMyChip"));
        Assert.Equal((10210, 0.4), (Me.nChip, Math.Round(Me.fNumi, 6)));
        Assert.False(Online.Qr.objUiRoot.activeSelf);
        Engine.Run(20f, () => Online.DialogShown);
        Assert.Equal("Charge Completed", Dialog);

        var culture = System.Globalization.CultureInfo.CurrentCulture;      // a device that writes 0,4
        // Under de-DE the number is written with a comma. The server must still read 0.4 and spend
        // it all, and the old culture comes back in finally.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Me.fNumi = 0.4;
            Tap("ChargeChipPanel.OnClickRefresh", null, () => Data.NumiAmount < 1);
            Tap("ChargeChipPanel.OnClickMaxInput");
            // Waiting for a fresh expiry, about 180 seconds off, shows that the second charge's QR
            // view opened.
            Tap("ChargeChipPanel.OnClickCharge", null, () => Online.Qr.m_dtExpired > DateTime.Now.AddSeconds(179));
            Push("ChargeChipFinish", "{\"szTradeId\":\"charge_2\"}");
            Assert.Equal(0, Math.Round(Me.fNumi, 6));              // the server read 0.4
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void The_older_exchange_panel_goes_through_the_QR_panel_the_same_way()
    {
        StartLobby();
        Me.fNumi = 1;
        // The panel is looked up including inactive objects and switched on by hand.
        var exchange = UnityEngine.Object.FindObjectOfType<ExchangePanel>(true);
        exchange.gameObject.SetActive(true);
        Engine.Run(20f, () => Data.NumiAmount > 0);

        Tap("ExchangePanel.OnClickMaxInput");
        Tap("ExchangePanel.OnClickExchange", null, () => Online.Qr.objUiRoot.activeSelf);

        Assert.Equal("Exchange", Online.Qr.labelTitle.text);
        Assert.Equal(10000, Data.pAsset.nChip);
        // Exchange only opens the QR view and pays nothing. Charge Chip instead opens the wallet's
        // swap page, built from the HttpManager and Global values.
        Assert.Contains("OpenURL: https://wallet.numine.io/swap/" + HttpManager.GCD + "/" + Global.WEBGL_FLATFORM + "/" + Global.WEBGL_BROWSER + "/" + HttpManager.TOKEN_NAME + "\n",
            Online.Printed(() => Tap("ExchangePanel.OnClickChargeChip")));     // no wallet app here: its web page
    }

    [Fact]
    public void The_TON_panels_parts_get_the_rate_and_a_trade_and_the_unpaid_wallet_ends_in_Exchange_Failed()
    {
        StartLobby();
        var ton = Manager.m_ExchangeTonPanel;
        ton.gameObject.SetActive(true);         // opened only in the Telegram app (IS_TELEGRAM)
        Engine.Run(20f, () => ton.labelExchangeRate.text != "");
        // The panel reads an exchange rate of 1000 into a private field.
        Assert.Equal(1000, Lobby.Private<double>(ton, "m_fP2TRate"));

        Data.NumiAmount = 0.7;                  // the wallet's TON, as read when it connects
        // Max input copies the 0.7 held. An entered 0 is then refused with Invalid Number.
        Tap("ExchangeTonPanel.OnClickMaxInput");
        Assert.Equal("0.7", ton.inputValue.value);
        GameHost.Set("ExchangeTonPanel.inputValue", "0");
        Tap("ExchangeTonPanel.OnClickExchange");
        Assert.Equal("Invalid Number", StatusBar);
        Tap("ExchangeTonPanel.OnClickWay");     // chips to TON: no TON is sent
        GameHost.Set("ExchangeTonPanel.inputValue", "100");
        Tap("ExchangeTonPanel.OnClickExchange");
        Engine.Run(1f);
        Assert.False(Online.DialogShown);
        // Back on the TON-to-chips way, 0.5 is sent to a wallet that is not connected. This ends
        // in Exchange Failed, with chips unchanged.
        Tap("ExchangeTonPanel.OnClickWay");

        GameHost.Set("ExchangeTonPanel.inputValue", "0.5");
        Tap("ExchangeTonPanel.OnClickExchange", null, () => Online.DialogShown);

        Assert.Equal("Exchange Failed", Dialog);
        Assert.False(TonManager.instance.IsTonConnected());
        Assert.Equal(10000, Data.pAsset.nChip);
    }
}

/// <summary>
/// Checks that admin-only ranking actions depend on the account type: the client's type for the
/// reverse order, and the server's own record for the asset list.
/// </summary>
public class AdminOnlyRuleTests
{
    [Fact]
    public void Only_an_admin_reverses_the_rankings_and_asks_for_the_asset_ranking()
    {
        Online.StartLobby();
        Online.Server.Find("Admin").nChip = 12000;
        // As a normal user the reverse-order control stays hidden, and calling its handler changes
        // nothing.
        Online.Data.eUSER_TYPE = UserType.USER_NORMAL;
        var ranks = Lobby.Manager.m_RanksPanel;

        GameHost.Call("LobbyManager.OnClickRanksPanel", null);
        Engine.Run(1f);
        Assert.False(ranks.m_Profit.transAdminOrder.gameObject.activeSelf);
        GameHost.Call("RanksPanel.OnClickAdminOrder", null);
        Engine.Run(0.5f);
        Assert.False(ranks.m_Profit.bReverse);

        // As super admin, the same call reverses the list, and the control shows.
        Online.Data.eUSER_TYPE = UserType.USER_ADMIN_SUPER;
        GameHost.Call("RanksPanel.OnClickAdminOrder", null);
        Engine.Run(0.5f);
        Assert.True(ranks.m_Profit.bReverse);
        Assert.True(ranks.m_Profit.transAdminOrder.gameObject.activeSelf);

        Online.Server.Find("Admin").eUserType = 1;          // the server asks its own record, not the client
        var assets = Lobby.Manager.m_Admin.m_AssetRankPanel;
        // With the server's record changed, the asset ranking comes back with no rows, though the
        // client still counts as super admin.
        GameHost.Call("LobbyManager.OnClickAdminAssetRankPanel", null);
        Engine.Run(1f);
        Assert.Equal(0, assets.grid.transform.childCount);
    }
}
