/*
 * Drives the lobby against a game server running in the test process, using scripted taps, pushed
 * server messages and waits, then checks that the client's UI and data agree with the server's
 * player record. Each test starts from StartLobby, acts through Tap or Online.Server.Push, and
 * blocks with Until before asserting, because replies and pushes arrive over later frames. Round
 * runs one whole betting round and is internal so the other test class can reuse it. OpenItemInfo
 * is the shared way into an item's info view. ItemRuleTests checks which item buttons show, and
 * the item table's sealed and countable flags.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// The Lobby played directly online (logged in as the stand-in server's admin), with the server in the test process.
public class ServerJobTests
{
    /// <summary>
    /// Client-side state: the inventory map, asset totals and today's info. Tests compare these
    /// against the server's record.
    /// </summary>
    static DataManager Data => Online.Data;
    static ItemPanel Items => Lobby.Manager.m_ItemPanel;
    /// <summary>
    /// The server's own record of the logged-in account, looked up by name on each access, so
    /// asserts see what the server holds rather than what the client shows.
    /// </summary>
    static GameServer.Player Me => Online.Server.Find("Admin");

    /// <summary>
    /// Waits by passing the condition to Engine.Run with a 20-second budget. Most tests restate the
    /// awaited value as an assert right after.
    /// </summary>
    static void Until(Func<bool> done) => Engine.Run(20f, done);

    static void StartLobby() => Online.StartLobby();

    /// <summary>
    /// The target is a handler named as Class.Method, optionally with the name or path of the UI
    /// object it is tapped on, such as a block, a chip button or a grid slot.
    /// </summary>
    static void Tap(string target, string name = null) => Online.Tap(target, name);

    /// <summary>
    /// Opens the item panel, waits for the inventory grid to fill from the server's reply, then
    /// taps the slot's background button. Inventory slot paths only exist once that list has
    /// arrived. Slot paths look like gridShop/Item_52 or gridInven/61_Inven_61; inventory ones give
    /// the item number, then the serial.
    /// </summary>
    static void OpenItemInfo(string slot)
    {
        Tap("LobbyManager.OnClickItemPanel");
        Until(() => Items.m_pInvenList.grid.transform.childCount > 0);     // the inventory, after UserNftItemList
        Tap("ItemPanel.OnClickItemInfo", slot + "/BgBtn");
    }

    /// The operator's dice: the round's winning blocks.
    static void Dice(string blocks) =>
        Online.Server.Push("{\"Cmd\":\"BroadTimeDice\",\"data\":{\"blocks\":" + blocks + ",\"nDices\":[1,1,1],\"szDiceRand\":\"300,3,18,7\"},\"Error\":\"\"}");

    /// One pushed round: the betting time, my bets of 100 on blocks, then the dice with the winning blocks; until my result is in.
    internal static void Round(int[] bets, string blocks)
    {
        // A round is driven only by pushes. The betting window opens first, and the client must
        // have switched to S_Bet_User before the block taps.
        Online.Server.Push("{\"Cmd\":\"BroadTimeBet\",\"data\":{\"nSecondToBet\":9},\"Error\":\"\"}");
        Until(() => Lobby.Manager.m_eStatus == PlayStatusType.S_Bet_User);
        // Picks the 100 chip first so every later block tap stakes 100. The TotalBet wait below
        // relies on this.
        Tap("LobbyManager.OnClickBetChipUnit", "100");
        foreach (var no in bets) Tap("Block.OnClickPlus", "Block_" + no);
        // Waits until the server has recorded every stake (two blocks give 200), so the dice
        // cannot settle the round before all bets have reached it.
        Until(() => Me.TotalBet == 100 * bets.Length);
        // Counting the bet log's lines before the dice lets the wait below react only to this
        // round's result line, not to one left from an earlier round.
        int logged = Lobby.Manager.m_ChatWindow.tlBet.lines.Count;
        Dice(blocks);
        Until(() => Lobby.Manager.m_ChatWindow.tlBet.lines.Count > logged);
    }

    /// <summary>
    /// The first round stakes 200, 100 each on blocks 11 and 51, and both win. The second round
    /// loses its single stake. After each round, the label, the server's chips and the emptied bet
    /// map must match.
    /// </summary>
    [Fact]
    public void A_pushed_round_pays_the_winning_blocks_clears_the_bets_and_the_client_and_the_record_agree()
    {
        StartLobby();

        // From 10,000 chips: 10,000 − 200 staked + 200 from block 11 (100 × 2) + 18,100 from block
        // 51 (100 × 181) = 28,100.
        Round(new[] { 11, 51 }, "[11,51]");     // small pays 2 times, triple 1 181 times: a jackpot
        Until(() => Lobby.Text("labelMyChip") == "28,100");
        Assert.Equal("28,100", Lobby.Text("labelMyChip"));
        Assert.Equal(28100, Me.nChip);
        Assert.Empty(Me.mapBet);
        // Only block 51's win is recorded as a jackpot, and its prize is that payout alone, not
        // the round's total.
        Assert.Equal(18100, Me.jackpots.Single().nPrize);
        // The log line ends with the new balance, then the stake and the total won: 200 staked,
        // 200 + 18,100 = 18,300 returned.
        Assert.EndsWith("28,100 ( 200 -> 18300 )", Lobby.Manager.m_ChatWindow.tlBet.lines.Last());

        // 100 on block 12 against a winning block 11 loses: 28,100 − 100 = 28,000.
        Round(new[] { 12 }, "[11]");
        // The my-bet label must no longer count the previous round's 200.
        Assert.Equal("100", Lobby.Manager.labelMyBet.text);      // this round's bet alone
        Assert.Equal("28,000", Lobby.Text("labelMyChip"));
        Assert.Equal(28000, Me.nChip);
        Assert.Empty(Me.mapBet);
    }

    [Fact]
    public void Block_counts_show_how_many_bet_on_each_block_and_the_mate_block()
    {
        StartLobby();
        // Opens a betting window by hand instead of calling Round, so the round stays open while
        // the block counts are checked.
        Online.Server.Push("{\"Cmd\":\"BroadTimeBet\",\"data\":{\"nSecondToBet\":9},\"Error\":\"\"}");
        Until(() => Lobby.Manager.m_eStatus == PlayStatusType.S_Bet_User);
        Tap("Block.OnClickPlus", "Block_11");
        // Waits for the server's record of the bet before the count view is opened.
        Until(() => Me.mapBet.Count > 0);

        Tap("LobbyManager.OnClickBlockCount");

        // One bettor on block 11 gives a visible count of 1. Block 12 has no bets and keeps its
        // label hidden.
        Assert.Equal("1", Lobby.Block(11).labelCount.text);
        Assert.True(Lobby.Block(11).labelCount.gameObject.activeSelf);
        Assert.False(Lobby.Block(12).labelCount.gameObject.activeSelf);
        Assert.True(Lobby.Manager.objMateBlock.activeSelf);
        // The mate-block marker sits at the centre of whichever block today's info names, so the
        // test reads that number instead of fixing it.
        Assert.Equal(Lobby.Manager.GetBlockCenterPos(Data.pTodayInfo.nMateBlockNo), Lobby.Manager.objMateBlock.transform.position);
    }

    [Fact]
    public void A_free_emoticon_and_a_premium_one_for_an_item_reach_the_emoticon_board()
    {
        StartLobby();

        // Emoticon_12 is a free one. Emoticon_513 is a premium one that spends one of item 51,
        // which drops from 3 to 2 on both client and server.
        Tap("ChatWindow.OnClickEmoticon", "Emoticon_12");
        Tap("ChatWindow.OnClickEmoticon", "Emoticon_513");
        // Waits on premium slot 2, which the premium emoticon fills. The free one lands as the
        // board's single EmoticonSlot.
        Until(() => Lobby.Manager.m_EmoticonBoard.objPremiums[2].activeSelf);

        var slot = Lobby.Manager.m_EmoticonBoard.GetComponentsInChildren<EmoticonSlot>().Single();
        Assert.Equal("imoticon_02", slot.sprIcon.spriteName);
        var premium = Lobby.Manager.m_EmoticonBoard.objPremiums[2];
        Assert.True(premium.activeSelf);
        // The premium slot carries the sender's name, here the logged-in account.
        Assert.Equal("Admin", premium.transform.Find("NameLabel").GetComponent<UILabel>().text);
        Assert.Equal(2, Data.mapInven[51].nCount);
        Assert.Equal(2, Me.mapItem[51].nCount);
    }

    [Fact]
    public void A_shout_and_a_dealer_emotion_spend_their_item_and_show_the_sender()
    {
        StartLobby();

        Tap("ChatWindow.OnClickItemShout");
        // The shout text is written straight into the input field, then sent through the UGUI
        // submit handler.
        GameHost.Set("ChatWindow.m_Shout.InputShout_U", "Hello table");
        Tap("ChatWindow.OnSubmitShout_Ugui");
        // The shouter name appears once the shout has come back from the server.
        Until(() => Lobby.Manager.labelShouterName.text == "Admin");

        Assert.Equal("Admin", Lobby.Manager.labelShouterName.text);
        Assert.True(Lobby.Manager.labelShouterName.transform.parent.gameObject.activeSelf);
        // The dealer keeps the shout text in a private field, read through Lobby.Private.
        Assert.Equal("Hello table", Lobby.Private<string>(Lobby.Manager.m_DealerControl.m_Dealer, "m_szTempShoutMsg"));
        // A shout spends one of item 52: 3 becomes 2 on the server.
        Assert.Equal(2, Me.mapItem[52].nCount);

        // Emotion_2 switches on the dealer's emotion at index 1 and spends one of item 53, so its
        // chat counter reads X2.
        Tap("ChatWindow.OnClickEmotion", "Emotion_2");
        Until(() => Lobby.Manager.m_DealerControl.m_Dealer.m_Main.objEmotions[1].activeSelf);
        Assert.True(Lobby.Manager.m_DealerControl.m_Dealer.m_Main.objEmotions[1].activeSelf);
        Assert.Equal(2, Me.mapItem[53].nCount);
        Assert.Equal("X2", Lobby.Manager.m_ChatWindow.m_ItemCount.labelEmotion.label.text);
    }

    [Fact]
    public void The_item_tab_shows_my_chat_item_counts_and_full_screen_is_only_for_the_Telegram_app()
    {
        StartLobby();

        Tap("ChatWindow.OnClickItemTab");
        Tap("ChatWindow.OnClickFullScreen");

        var counts = Lobby.Manager.m_ChatWindow.m_ItemCount;
        // Shout, emotion and emoticon items each start at 3 here, so all three counters read X3.
        Assert.Equal(new[] { "X3", "X3", "X3" }, new[] { counts.labelShout, counts.labelEmotion, counts.labelEmoticon }.Select(l => l.label.text));
        // Full screen stays off outside the Telegram app, even after its button is tapped.
        Assert.False(Screen.fullScreen);
    }

    [Fact]
    public void My_ranker_record_is_reset_on_the_server_and_the_auto_toggles_are_kept()
    {
        StartLobby();
        Tap("LobbyManager.OnClickRankerPanel");
        (Me.nRankPrizes[0], Me.nRankBets[0], Me.nStageCnts[0]) = (150, 100, 3);

        // The server's record was given nonzero values for list 0 just before, so its stage count
        // reaching 0 shows that the reset request went through.
        Tap("Ranker_List.OnClickMyRankInit", "RankList_1");
        Until(() => Me.nStageCnts[0] == 0);
        // Both toggles are kept in PlayerPrefsManager, which is checked below.
        Tap("RankerPanel.OnToggleAutoReset", "tgAutoReset");
        Tap("RankerPanel.OnToggleAutoStop", "tgAutoStop");

        Assert.Equal(0, Me.RankScore(0));
        Assert.Equal("Your records have been erased", MonoSingleton<MsgBox>.instance.m_Bar.labelText.text);
        Assert.True(PlayerPrefsManager.RANKER_AUTO_RESET);
        Assert.True(PlayerPrefsManager.RANKER_AUTO_STOP);
    }

    [Fact]
    public void Rounds_add_to_my_ranker_lives_and_the_auto_reset_resets_them_after_a_loss_when_the_show_is_far()
    {
        StartLobby();
        // Bets of 100 on 11 and 12 with 11 winning: 200 in, 200 back, so the live label shows 0
        // profit after 1 round.
        Round(new[] { 11, 12 }, "[11]");
        Until(() => Lobby.Manager.m_Ranker.labelLive.text == "1.00(1) 0(1) ");

        Round(new[] { 12 }, "[11]");
        // A lost 100 on block 12 brings the profit to −100 over 2 rounds.
        Until(() => Lobby.Manager.m_Ranker.labelLive.text == "0.66(2) -100(2) ");
        Assert.Equal("0.66(2) -100(2) ", Lobby.Manager.m_Ranker.labelLive.text);
        Assert.True(Data.bRevival_Profit);                 // 100 chips lost overall
        var panel = Lobby.Manager.m_RankerPanel;
        Tap("LobbyManager.OnClickRankerPanel", null);
        // The panel's own slot in list 1 shows the same −100.
        Until(() => panel.ranklist[1].mySlot.labelScore.text == "-100");
        Assert.Equal(("600", "400", "2"), (panel.ranklist[0].labelPrize.text, panel.ranklist[1].labelPrize.text, panel.ranklist[1].mySlot.labelStageCnt.text));
        Assert.True(panel.objAutoReset.activeSelf);
        // Turns auto reset on. Escape then closes the panel before the next round.
        Tap("RankerPanel.OnToggleAutoReset", "tgAutoReset");
        GameHost.Execute("key Escape");

        // A third loss with auto reset on resets both lists on the server. The live label returns
        // to zero rounds, and the auto-reset mark appears.
        Round(new[] { 12 }, "[11]");
        Until(() => Me.nStageCnts[0] == 0 && Me.nStageCnts[1] == 0);     // both lists' RankerReset
        Assert.Equal((0, 0, 0, 0), (Me.nStageCnts[0], Me.RankScore(0), Me.nStageCnts[1], Me.RankScore(1)));
        Assert.Equal("0.00(0) 0(0) ", Lobby.Manager.m_Ranker.labelLive.text);
        Assert.True(Lobby.Manager.m_Ranker.objAutoResetMark.activeSelf);
    }

    [Fact]
    public void The_lotto_buyer_list_shows_the_buyers_and_their_tickets()
    {
        StartLobby();
        Tap("LobbyManager.OnClickLotto");
        // Two tickets are bought, one after Auto and one by RandomBuy. The buyer list shows them
        // as x 2.
        Tap("LottoPanel.OnClickAuto");
        Tap("LottoPanel.OnClickBuy");
        Tap("LottoPanel.OnClickRandomBuy");

        Tap("LottoPanel.OnClickBuyerPanelOpen");
        Until(() => Lobby.Manager.m_LottoPanel.m_Buyer.tlBuyer.lines.Count > 0);
        Assert.Equal("Admin x 2", Lobby.Manager.m_LottoPanel.m_Buyer.tlBuyer.lines.Single());
        // The two tickets cost 60 chips in all: 10,000 − 9,940.
        Assert.Equal(9940, Me.nChip);
        Tap("LottoPanel.OnClickBuyerPanelClose");
        Assert.False(Lobby.Manager.m_LottoPanel.m_Buyer.objRoot.activeSelf);
    }

    [Fact]
    public void A_mate_bet_from_the_pad_takes_my_chips_and_the_pool_follows_the_tables_bets()
    {
        StartLobby();
        var mate = Lobby.Manager.m_MatePanel;
        // A dice result on today's mate block is pushed before the panel opens, so the panel's
        // today count reads 1.
        Dice("[" + Data.pTodayInfo.nMateBlockNo + "]");
        GameHost.Call("LobbyManager.OnClickMatePanel", null);
        Until(() => mate.gameObject.activeSelf);
        Assert.True(mate.gameObject.activeSelf);
        Assert.Equal("1", mate.m_Today.labelCount.text);     // the rounds today's mate block won

        Tap("MatePanel.OnClickBet");                          // nothing typed yet
        Assert.Equal("Invalid Number", MonoSingleton<MsgBox>.instance.m_Bar.labelText.text);
        // The number pad types into whichever input was tapped last: 4 goes to the count, then 2
        // and 5 make a bet of 25.
        Tap("MatePanel.OnClickInput", "inputCount");
        Tap("MatePanel.OnClickNumber", "Number_4");
        Tap("MatePanel.OnClickInput", "inputBet");
        Tap("MatePanel.OnClickNumber", "Number_2");
        Tap("MatePanel.OnClickNumber", "Number_5");
        Online.Tap("MatePanel.OnClickBet", null, () => mate.objCompleted.activeSelf);

        Assert.Equal((4, 25), (Me.nMateCount, Me.nMateBet));
        // 25 chips are taken: 10,000 − 25 = 9,975.
        Assert.Equal("9,975", mate.labelMyChip.text);
        Assert.Equal("1", mate.m_Tomorrow.labelUserCnt.text);
        Assert.True(mate.objCompleted.activeSelf);
        // A pushed pool update replaces the user count and the prize. The prize is drawn as digit
        // sprites, one of which must show the 7 of 725.
        Online.Server.Push("{\"Cmd\":\"BroadMateBet\",\"data\":{\"nPrize\":725,\"nUserCnt\":3},\"Error\":\"\"}");
        // A short fixed run is used because no UI condition marks the push's arrival.
        Engine.Run(0.3f);
        Assert.Equal("3", mate.m_Tomorrow.labelUserCnt.text);
        Assert.Equal("digital_Num_7", mate.m_Prize.sprPrizes[2].spriteName);

        Tap("MatePanel.OnClickHistoryTab");
        Assert.True(mate.m_History.objRoot.activeSelf);
        Assert.Equal(0, mate.m_History.grid.transform.childCount);     // no mate round has ended
    }

    [Fact]
    public void A_shop_item_bought_with_its_confirmation_costs_price_times_count_and_a_refused_one_nothing()
    {
        StartLobby();
        OpenItemInfo("gridShop/Item_52");
        // Count x5 on item 52 makes the confirmation quote 5 × 100 = 500 chips. OK then leaves
        // 10,000 − 500 = 9,500, and item 52 goes from 3 to 8.
        Tap("ItemInfo.OnClickCount", "x5/Btn");
        Tap("ItemPanel.OnClickBuy");
        Assert.Equal("Are you sure you want to Buy?\n(Cost 500Chip)", MonoSingleton<MsgBox>.instance.m_Box.labelMsgText.text);
        Tap("MsgBox.OnClickOk");
        Until(() => Data.pAsset.nChip == 9500);

        Assert.Equal(9500, Data.pAsset.nChip);
        Assert.Equal("9,500", Lobby.Text("labelMyChip"));
        Assert.Equal(8, Data.mapInven[52].nCount);

        Me.nChip = 100;                 // the server's record has less than the client shows
        OpenItemInfo("gridShop/Item_61");
        Tap("ItemPanel.OnClickBuy");
        Tap("MsgBox.OnClickOk");
        // With only the server's chips lowered, the server refuses the buy. The client keeps its
        // 9,500, and item 61 stays at 3.
        Assert.Equal(100, Me.nChip);
        Assert.Equal(9500, Data.pAsset.nChip);
        Assert.Equal(3, Data.mapInven[61].nCount);
    }

    [Fact]
    public void An_item_is_used_and_a_chip_box_unpacked_into_chips_with_the_chip_effect()
    {
        StartLobby();
        // Using one of item 61 lowers its count from 3 to 2 once the server confirms.
        OpenItemInfo("gridInven/61_Inven_61");
        Tap("ItemPanel.OnClickUse");
        Tap("MsgBox.OnClickOk");
        Until(() => Data.mapInven[61].nCount == 2);
        Assert.Equal(2, Data.mapInven[61].nCount);

        // Item 2, a chip box, asks for an unpack confirmation. Opening one adds 1,000 chips:
        // 10,000 + 1,000 = 11,000.
        OpenItemInfo("gridInven/2_Inven_2");
        Tap("ItemPanel.OnClickUse");
        Assert.Equal("Are you sure you want to Unpack?", MonoSingleton<MsgBox>.instance.m_Box.labelMsgText.text);
        Tap("MsgBox.OnClickOk");
        Until(() => Data.pAsset.nChip == 11000);

        Assert.Equal("11,000", Lobby.Text("labelMyChip"));
        Assert.Equal(2, Data.mapInven[2].nCount);
        // The last effect clip shows that the chip effect sound played. The info view is closed
        // afterwards.
        Assert.Equal("CHIP_FLY", MonoSingleton<SoundManager>.instance.m_audioEffect.clip.name);
        Assert.False(Items.m_ItemInfo.gameObject.activeSelf);
    }

    [Fact]
    public void Minting_shows_the_wallets_QR_and_only_a_pushed_finish_completes_it()
    {
        StartLobby();
        OpenItemInfo("gridInven/53_Inven_53");
        // Minting asks for confirmation, then opens the QR view. Its expiry should be about three
        // minutes off, checked as 170 to 180 seconds from now.
        Tap("ItemPanel.OnClickMinting");
        Tap("MsgBox.OnClickOk");
        Until(() => Online.Qr.objUiRoot.activeSelf);

        var qr = Online.Qr;
        Assert.True(qr.objUiRoot.activeSelf);
        Assert.Equal("Minting", qr.labelTitle.text);
        Assert.InRange((qr.m_dtExpired - DateTime.Now).TotalSeconds, 170, 180);
        Assert.True(Items.m_ItemInfo.objNfting.activeSelf);
        Engine.Run(1f);
        Assert.True(Data.mapInven.ContainsKey(53));      // the wallet stand-in never signs

        // Only the pushed finish for serial 53 moves the item. It leaves under 53 and comes back
        // as an NFT under serial 1001. The server charges 300 chips (10,000 − 300 = 9,700) and
        // moves the item from its items to its NFTs.
        Online.Server.Push("{\"Cmd\":\"ItemMintQrFinish\",\"data\":{\"nSn\":53},\"Error\":\"\"}");
        Until(() => Data.mapInven.ContainsKey(1001));
        Assert.False(Data.mapInven.ContainsKey(53));
        Assert.Equal((53, true), (Data.mapInven[1001].nItemNo, Data.mapInven[1001].bNft));     // the NFT, by its token id
        Assert.Equal((9700, 53, false), (Me.nChip, Me.nfts.Single().nItemNo, Me.mapItem.ContainsKey(53)));
        Assert.Equal("9,700", Lobby.Text("labelMyChip"));
        // Finishing also closes the QR view and the minting marker.
        Assert.False(qr.objUiRoot.activeSelf);
        Assert.False(Items.m_ItemInfo.objNfting.activeSelf);
    }

    [Fact]
    public void Redeeming_an_NFT_shows_the_redeem_QR_and_only_a_pushed_finish_brings_the_item_back()
    {
        StartLobby();
        Me.nfts.Add(new GameServer.Item { nSn = 1001, nItemNo = 3, nCount = 1 });     // a minted Chip Box L
        // The slot path gives item 3, then serial 1001, the form inventory slots take.
        OpenItemInfo("gridInven/3_Inven_1001");
        Assert.True(Data.mapInven[1001].bNft);

        // Redeem opens the QR view titled Redeem without a confirmation step.
        Tap("ItemPanel.OnClickRedeem");
        Until(() => Online.Qr.objUiRoot.activeSelf);
        Assert.Equal(("Redeem", true), (Online.Qr.labelTitle.text, Online.Qr.objUiRoot.activeSelf));
        Engine.Run(1f);
        Assert.True(Data.mapInven[1001].bNft);              // the wallet stand-in never burns

        // The burn finish names serial 1001. The NFT entry is dropped, and item 3 returns as an
        // ordinary item of count 1 on client and server.
        Online.Server.Push("{\"Cmd\":\"ItemBurnQrFinish\",\"data\":{\"addItem\":{\"nSn\":1001}},\"Error\":\"\"}");
        Until(() => !Data.mapInven.ContainsKey(1001));
        Assert.Equal((3, 1, false), (Data.mapInven[3].nItemNo, Data.mapInven[3].nCount, Data.mapInven[3].bNft));
        Assert.Equal((0, 1), (Me.nfts.Count, Me.mapItem[3].nCount));
        Assert.False(Online.Qr.objUiRoot.activeSelf);
    }

    [Fact]
    public void Redeeming_without_a_token_ends_at_once_and_the_inventory_is_listed_with_the_NFTs()
    {
        StartLobby();
        OpenItemInfo("gridInven/72_Inven_72");

        // Item 72 carries no token, so redeeming ends at once: no QR view, no minting marker, and
        // the info view closes.
        Tap("ItemPanel.OnClickRedeem");
        Assert.False(Online.Qr.objUiRoot.activeSelf);
        Assert.False(Items.m_ItemInfo.objNfting.activeSelf);
        Assert.False(Items.m_ItemInfo.gameObject.activeSelf);

        // Item 71 is dropped from the client's map before the refresh. The expected list runs in
        // ascending item number without 71.
        Data.mapInven.Remove(71);
        Tap("ItemPanel.OnClickRefresh");
        var listed = Items.m_pInvenList.grid.GetComponentsInChildren<ItemSlot>().Select(s => s.m_pItem.nItemNo).ToArray();
        Assert.Equal(new[] { 1, 2, 51, 52, 53, 61, 62, 72 }, listed);
    }
}

/// <summary>
/// Checks, per item, which of the buy, use, minting and redeem buttons the info view shows, plus
/// the item table's sealed and countable flags.
/// </summary>
public class ItemRuleTests
{
    [Fact]
    public void Item_info_offers_buying_in_the_shop_and_use_and_minting_in_the_inventory_but_never_for_chip_in_only_items()
    {
        Online.StartLobby();
        var info = Lobby.Manager.m_ItemPanel.m_ItemInfo;
        // Puts item 11 straight into the client's inventory before the panel opens, so it gets a
        // slot without going through the server.
        Online.Data.mapInven[11] = new pktItem { nSn = 11, nItemNo = 11 };       // Chip Essence: chip-in only
        Online.Tap("LobbyManager.OnClickItemPanel", null);
        Engine.Run(20f, () => Lobby.Manager.m_ItemPanel.m_pInvenList.grid.transform.childCount > 0);

        // Taps a slot's info button and reads the four buttons' active states in the order buy,
        // use, minting, redeem.
        bool[] Buttons(string slot)
        {
            Online.Tap("ItemPanel.OnClickItemInfo", slot + "/BgBtn");
            return new[] { info.objBuyBtn, info.objUseBtn, info.objMintingBtn, info.objRedeemBtn }.Select(o => o.activeSelf).ToArray();
        }
        // A shop slot offers only buying. Inventory item 1 offers use and minting. Sealed item 11
        // offers nothing.
        Assert.Equal(new[] { true, false, false, false }, Buttons("gridShop/Item_53"));
        Assert.Equal(new[] { false, true, true, false }, Buttons("gridInven/1_Inven_1"));
        Assert.Equal(new[] { false, false, false, false }, Buttons("gridInven/11_Inven_11"));
        Assert.True(MonoSingleton<TableManager>.instance.IsTbItemSealed(11));
        Assert.False(MonoSingleton<TableManager>.instance.IsTbItemSealed(53));
        Assert.True(MonoSingleton<TableManager>.instance.IsTbItemCountable(53));
        Assert.False(MonoSingleton<TableManager>.instance.IsTbItemCountable(61));
    }

}
