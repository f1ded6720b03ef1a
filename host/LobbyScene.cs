// The Lobby scene: the table with its blocks, the dealers, the dice, the chat, the panels (inactive at load) and,
// when emulated, the emulated server. What a component references and the builder leaves empty gets a placeholder.
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using static SceneKit;

public static class LobbyScene
{
    /// emulated: the ServerManager object is active (Lobby played against the emulated server).
    public static void Build(bool emulated)
    {
        // managers first: they wake before the lobby reads them (played directly, the Lobby builds what the Login
        // scene would have kept)
        if (Object.FindObjectOfType<Global>(true) == null)
            LoginScene.BuildManagers();
        // The effect manager is built on every Build, whether or not the managers were found, so
        // its fly-chip and get-in-chip prefabs exist in this scene in both cases.
        BuildEffectManager();

        var root = Obj("UI Root");
        // Every panel, list and table object below is created under the LobbyManager's own
        // transform t, not under UI Root directly.
        var lobby = Add<LobbyManager>("LobbyManager", root.transform);
        var t = lobby.transform;

        // Each Build helper creates its panel under t, fills the panel's own fields, and returns
        // the panel component, which is then stored on the matching LobbyManager field.
        lobby.m_MorePanel = BuildMore(t);
        lobby.m_RoomPanel = BuildRooms(t);
        lobby.m_ChargeChipPanel = Add<ChargeChipPanel>("ChargeChipPanel", t, false);
        // The pad (NumberPad with Number_0 to Number_9) hangs under the charge panel itself, so
        // each panel that uses a pad gets its own copy.
        lobby.m_ChargeChipPanel.objNumberPad = NumberPad(lobby.m_ChargeChipPanel);
        // This panel is kept in no LobbyManager field; it is found only through the scene
        // hierarchy.
        var exchange = Add<ExchangePanel>("ExchangePanel", t, false);     // the older NUMI exchange
        exchange.objNumberPad = NumberPad(exchange);
        lobby.m_ShowPanel = BuildShow(t);
        lobby.m_LottoPanel = BuildLotto(t);
        lobby.m_RankerPanel = Add<RankerPanel>("RankerPanel", t, false);
        // Two lists, RankList_1 and RankList_2, in that order; RankList fills each one's slot
        // prefab.
        lobby.m_RankerPanel.ranklist = new[] { RankList<Ranker_List>(lobby.m_RankerPanel.transform, 1), RankList<Ranker_List>(lobby.m_RankerPanel.transform, 2) };
        // Group 0 makes these two toggles independent of each other; each calls its handler on the
        // ranker panel when it changes.
        lobby.m_RankerPanel.tgAutoReset = Toggle("tgAutoReset", lobby.m_RankerPanel, "OnToggleAutoReset");
        lobby.m_RankerPanel.tgAutoStop = Toggle("tgAutoStop", lobby.m_RankerPanel, "OnToggleAutoStop");
        lobby.m_RanksPanel = BuildRanks(t);
        lobby.m_EventRanksPanel = BuildEventRanks(t);
        lobby.m_MatePanel = BuildMate(t);
        lobby.m_GiftPanel = Add<GiftPanel>("GiftPanel", t, false);
        lobby.m_GiftPanel.grid = Add<UIGrid>("gridGift", lobby.m_GiftPanel);
        lobby.m_GiftPanel.pfSlot = Prefab("Gift", typeof(GiftSlot));
        // The receive button is added to the Gift prefab itself, so the prefab already carries it
        // rather than any slot built in the scene.
        lobby.m_GiftPanel.pfSlot.GetComponent<GiftSlot>().objReceiveBtn = Add<UIButton>("ReceiveBtn", lobby.m_GiftPanel.pfSlot.transform).gameObject;
        lobby.m_ItemPanel = BuildItems(t);
        lobby.m_EmoticonBoard = Add<EmoticonBoard>("EmoticonBoard", t);
        lobby.m_EmoticonBoard.pfIcon = Prefab("Emoticon", typeof(EmoticonSlot));
        // Three premium objects, Premium_1 to Premium_3, created inactive; the loop below gives
        // each one a NameLabel.
        lobby.m_EmoticonBoard.objPremiums = Enumerable.Range(1, 3).Select(i => Obj("Premium_" + i, lobby.m_EmoticonBoard, false)).ToArray();
        foreach (var premium in lobby.m_EmoticonBoard.objPremiums) Label("NameLabel", premium.transform);
        lobby.labelShouterName = Label("labelShouterName", Obj("Shouter", t, false).transform);
        lobby.m_ExchangeTonPanel = Add<ExchangeTonPanel>("ExchangeTonPanel", t, false);
        lobby.m_FriendPanel = BuildFriends(t);
        lobby.m_Admin.m_AssetRankPanel = Add<AdminAssetRankPanel>("AdminAssetRankPanel", t, false);
        var assets = lobby.m_Admin.m_AssetRankPanel;
        // The four asset toggles share group 25, so only one is on at a time, and all four call
        // OnToggleAsset on the asset rank panel.
        assets.tgButtons = Enumerable.Range(1, 4).Select(i => Toggle("Asset_" + i, assets, "OnToggleAsset", 25)).ToArray();
        (assets.scrollView, assets.grid) = ScrollGrid("Assets", assets);
        assets.pfSlot = Prefab("AssetRank", typeof(AssetRankSlot));
        lobby.m_Admin.m_AdminPanel = Add<AdminPanel>("AdminPanel", t, false);
        lobby.m_NoticePanel = Add<NoticePanel>("NoticePanel", t);
        lobby.m_NoticePanel.pfLabel = Prefab("Notice", typeof(UILabel));
        lobby.m_JackpotPanel = Add<JackpotPanel>("JackpotPanel", t);
        lobby.m_JackpotPanel.objRoot = Obj("Root", lobby.m_JackpotPanel, false);
        // Three Lucky_n transforms are made under the jackpot root, then each is turned into a
        // cLucky holding its three labels; array index 0 is Lucky_1.
        lobby.m_JackpotPanel.m_Luckys = Enumerable.Range(1, 3).Select(i => Obj("Lucky_" + i, lobby.m_JackpotPanel.objRoot.transform).transform)
            .Select(l => new JackpotPanel.cLucky { labelRank = Label("labelRank", l), labelName = Label("labelName", l), labelPrize = Label("labelPrize", l) }).ToArray();
        lobby.objWaitPanel = Obj("WaitPanel", t, false);
        lobby.labelWaitMsg = Label("labelWaitMsg", lobby.objWaitPanel.transform);
        lobby.m_LuckyBag = Add<LuckyBag>("LuckyBag", t, false);
        // The dice log object starts inactive; its grid and the log prefab below belong to it.
        lobby.m_DiceLog.objLog = Obj("DiceLog", t, false);
        lobby.m_DiceLog.gridDiceLog = Add<UIGrid>("gridDiceLog", lobby.m_DiceLog.objLog.transform);
        lobby.m_DiceLog.pfDiceLog = Prefab("DiceLog", typeof(DiceLog));
        var diceLog = lobby.m_DiceLog.pfDiceLog.GetComponent<DiceLog>();
        // Three dice sprites, Dice_0 to Dice_2, are added on the prefab, so every log entry shows
        // three dice.
        diceLog.sprDices = Enumerable.Range(0, 3).Select(i => Add<UISprite>("Dice_" + i, diceLog)).ToArray();
        // The assignment runs first, so pPrize is already stored when Prize adds its seven digit
        // sprites, Digit_0 to Digit_6.
        Prize(lobby.m_Lotto.pPrize = Add<DigitalPrize>("LottoPrize", t));
        lobby.m_Lotto.pWinner = Add<LottoWinner>("LottoWinner", t);
        lobby.m_Lotto.pWinner.wrapH = Add<UIWrapContent>("wrapH", lobby.m_Lotto.pWinner);
        lobby.m_Lotto.pWinner.wrapH.gameObject.AddComponent<UICenterOnChild>();
        lobby.m_Lotto.pWinner.pfSlot = Prefab("Winner", typeof(UILabel));
        lobby.m_Ranker.labelLive = Label("labelLive", t);
        lobby.m_Ranker.labelLive.gameObject.AddComponent<TweenScale>();

        // my prize: chips drop into a grid, then fly to my chip count
        lobby.m_UserPrize.objRoot = Obj("UserPrize", t, false);
        lobby.m_UserPrize.objRoot.AddComponent<TweenPosition>();
        lobby.m_UserPrize.objRoot.AddComponent<TweenScale>();
        lobby.m_UserPrize.gridChip = Add<UIGrid>("gridChip", lobby.m_UserPrize.objRoot.transform);
        // With hideInactive set, the grid leaves inactive chips out when it lays out its cells, so
        // hidden chips leave no gaps.
        lobby.m_UserPrize.gridChip.hideInactive = true;
        // The chip prefab carries a sprite and both a position and an alpha tween, so one chip can
        // move and fade.
        lobby.m_UserPrize.pfChip = Prefab("PrizeChip", typeof(UISprite), typeof(TweenPosition), typeof(TweenAlpha));

        // Index 0 is BetTime_1 and index 1 is BetTime_10; code that reads sprTimes relies on this
        // order.
        lobby.m_BetTimer.sprTimes = new[] { Add<UISprite>("BetTime_1", t), Add<UISprite>("BetTime_10", t) };

        // chip units, named as their value
        lobby.gridChipUnit = Add<UIGrid>("gridChipUnit", t);
        // Each toggle is named by its value, "1" to "1000", and a name can be read as the unit it
        // stands for.
        foreach (var unit in new[] { "1", "10", "100", "1000" })
        {
            var toggle = Add<UIToggle>(unit, lobby.gridChipUnit);
            // All four units share group 1, so choosing one clears the others; the added UIButton
            // makes each one tappable.
            toggle.group = 1;
            toggle.gameObject.AddComponent<UIButton>();
        }
        lobby.tgAutoBet = Add<UIToggle>("tgAutoBet", t);
        // The handler is bound on the LobbyManager, not on the toggle's own object.
        lobby.tgAutoBet.onChange.Add(Delegate(lobby, "OnToggleAutoBet"));

        // the table: a block for each block of the table
        lobby.transBlock = Obj("Blocks", t).transform;
        // The block table comes from Resources; every Object element must carry nNo, since casting
        // a missing attribute to int throws and stops the build.
        var xml = XDocument.Parse(Resources.Load<TextAsset>("Table/tb_Dice_Block").text);
        // One Block_n per Object, in document order; a repeated nNo would give two blocks with the
        // same name.
        foreach (var no in xml.Descendants("Object").Select(o => (int)o.Attribute("nNo")))
            BuildBlock(no, lobby.transBlock);

        lobby.m_ChatWindow = BuildChat(t);
        lobby.m_DealerControl = BuildDealers(t);
        lobby.m_DicePanel = BuildDice(t);

        // The emulated server is built in every case, but it is active only when emulated is true;
        // LobbyManager keeps a reference to it either way.
        var server = Add<ServerManager>("EmulServer", t, emulated);
        lobby.m_Admin.m_EmulServer = server;
        Add<UIToggle>("Connect", server).gameObject.AddComponent<UIButton>();

        // This must stay last: only the fields still empty after every builder above has run get
        // placeholders.
        FillPlaceholders();
    }

    /// <summary>
    /// The EventDelegate names the method as a string; the name is resolved on the target, so a
    /// method the target's type lacks is not caught here.
    /// </summary>
    static EventDelegate Delegate(MonoBehaviour target, string method)
    {
        var d = new EventDelegate();
        d.Set(target, method);
        return d;
    }

    /// <summary>
    /// With group 0 the toggle is independent; a non-zero group makes it one of a set where only
    /// one can be on.
    /// </summary>
    static UIToggle Toggle(string name, MonoBehaviour target, string method, int group = 0)
    {
        var toggle = Add<UIToggle>(name, target);
        toggle.group = group;
        toggle.onChange.Add(Delegate(target, method));
        return toggle;
    }

    /// A prize in digits, one sprite a digit.
    static void Prize(DigitalPrize prize) =>
        prize.sprPrizes = Enumerable.Range(0, 7).Select(i => Add<UISprite>("Digit_" + i, prize)).ToArray();

    /// A ranker list whose slots carry Ranker_Slot.
    static T RankList<T>(Transform parent, int no) where T : MonoBehaviour
    {
        // The slot prefab is set by reflection because T is generic, so T must declare a public
        // field named pfSlot or the SetValue call fails.
        var list = Add<T>("RankList_" + no, parent);
        typeof(T).GetField("pfSlot").SetValue(list, Prefab("Ranker", typeof(Ranker_Slot)));
        return list;
    }

    static LottoPanel BuildLotto(Transform parent)
    {
        var panel = Add<LottoPanel>("LottoPanel", parent, false);
        Prize(panel.m_Prize = Add<DigitalPrize>("Prize", panel));
        panel.m_Buy.transNumbers = Obj("Numbers", panel).transform;
        // Fourteen number toggles, Num_1 to Num_14, each carrying its own label named Label_1.
        for (int n = 1; n <= 14; n++)
            Label("Label_1", Add<UIToggle>("Num_" + n, panel.m_Buy.transNumbers));
        panel.m_Buy.tlPaper = Add<UITextList>("tlPaper", panel);
        panel.m_Buy.tlPaper.textLabel = Label("labelPaper", panel.m_Buy.tlPaper);
        // The Buy tab has no handler; it shares group 71 with the History tab and starts on, so
        // switching tabs is driven by OnToggleHistory.
        var buy = Add<UIToggle>("Tab_Buy", panel);
        buy.group = 71;
        buy.value = true;
        Toggle("Tab_History", panel, "OnToggleHistory", 71);
        Toggle("tgUniqueNumber", panel, "OnToggleUniqueNumber");
        // These four buttons are stored in no field; they are added only so the panel's hierarchy
        // contains them.
        foreach (var button in new[] { "Unit_1", "Unit_2", "Increase", "Decrease" })
            Add<UIButton>(button, panel);
        panel.m_History.grid = Add<UIGrid>("gridHistory", panel);
        panel.m_History.pfSlot = Prefab("LottoHistory", typeof(LottoHistorySlot));
        return panel;
    }

    static ShowPanel BuildShow(Transform parent)
    {
        var show = Add<ShowPanel>("ShowPanel", parent, false);
        show.m_Lotto.objRoot = Obj("Lotto", show);
        show.m_Lotto.transBallRoot = Add<UIGrid>("BallRoot", show.m_Lotto.objRoot.transform).transform;
        // Fourteen balls, each with a 2D circle collider, laid out by the BallRoot grid.
        for (int n = 1; n <= 14; n++)
            Add<LottoBall>("Ball_" + n, show.m_Lotto.transBallRoot).gameObject.AddComponent<CircleCollider2D>();
        show.m_Lotto.pfWinBall = Prefab("WinBall", typeof(LottoBall));
        show.m_Lotto.gridWinBall = Add<UIGrid>("gridWinBall", show.m_Lotto.objRoot.transform);
        show.m_Lotto.tlPaper = Add<UITextList>("tlPaper", show.m_Lotto.objRoot.transform);
        show.m_Lotto.tlPaper.textLabel = Label("labelPaper", show.m_Lotto.tlPaper);
        // The goal is stored in no field; it exists only in the hierarchy under the lotto root.
        Add<LottoGoal>("Goal", show.m_Lotto.objRoot.transform);
        show.m_Ranking.objRoot = Obj("Ranking", show);
        // Same two-list layout as the ranker panel, RankList_1 and RankList_2, but with
        // RankShower_List components.
        show.m_Ranking.ranklist = new[] { RankList<RankShower_List>(show.m_Ranking.objRoot.transform, 1), RankList<RankShower_List>(show.m_Ranking.objRoot.transform, 2) };
        return show;
    }

    /// A panel's number pad: buttons Number_0 ... Number_9 (a path names one: ChargeChipPanel/NumberPad/Number_5).
    static GameObject NumberPad(Component panel)
    {
        var pad = Obj("NumberPad", panel);
        for (int n = 0; n <= 9; n++)
            Add<UIButton>("Number_" + n, pad.transform);
        return pad;
    }

    /// Tabs in a group: toggles name_1 ... name_count (a tap's name gives the tab's number).
    static UIToggle[] Tabs(Component panel, string name, int count, int group)
    {
        // Example: Tabs(ranks, "Rank", 3, 21) makes Rank_1, Rank_2 and Rank_3 in group 21, with
        // Rank_1 on; a count of 0 would fail at tabs[0].
        var tabs = Enumerable.Range(1, count).Select(i => Add<UIToggle>(name + "_" + i, panel)).ToArray();
        foreach (var tab in tabs) tab.group = group;
        tabs[0].value = true;
        return tabs;
    }

    /// <summary>
    /// View_1 to View_count, numbered from 1 like the tabs, so tab n and view n belong together.
    /// </summary>
    static GameObject[] Views(Component panel, int count) => Enumerable.Range(1, count).Select(i => Obj("View_" + i, panel)).ToArray();

    /// A list that scrolls: its grid inside the scroll view, so that its end can come into view.
    static (UIScrollView, UIGrid) ScrollGrid(string name, Component parent)
    {
        var view = Add<UIScrollView>("sv" + name, parent);
        // The grid is the scroll view's child and arranged vertically, so its rows extend down
        // inside the view.
        var grid = Add<UIGrid>("grid" + name, view);
        grid.arrangement = UIGrid.Arrangement.Vertical;
        return (view, grid);
    }

    static RanksPanel BuildRanks(Transform parent)
    {
        var ranks = Add<RanksPanel>("RanksPanel", parent, false);
        // Three rank tabs in group 21 with three matching views.
        ranks.tgButtons = Tabs(ranks, "Rank", 3, 21);
        ranks.objViews = Views(ranks, 3);
        ranks.m_Profit.grid = Add<UIGrid>("gridProfit", ranks);
        ranks.m_Profit.pfSlot = Prefab("ProfitRank", typeof(ProfitRankSlot));
        ranks.m_Jackpot.grid = Add<UIGrid>("gridJackpot", ranks);
        ranks.m_Jackpot.pfSlot = Prefab("JackpotRank", typeof(JackpotRankSlot));
        // Four period toggles in group 22, all calling OnJackpotToggle on the ranks panel.
        ranks.m_Jackpot.tgButtons = Enumerable.Range(1, 4).Select(i => Toggle("Period_" + i, ranks, "OnJackpotToggle", 22)).ToArray();
        (ranks.m_Lotto.scrollView, ranks.m_Lotto.grid) = ScrollGrid("Lotto", ranks);
        ranks.m_Lotto.pfSlot = Prefab("LottoRank", typeof(LottoRankSlot));
        // The weekly and monthly toggles share group 23 and one handler; neither is stored, so the
        // handler tells them apart through the tapped toggle.
        Toggle("Lotto_Weekly", ranks, "OnLottoToggle", 23);
        Toggle("Lotto_Monthly", ranks, "OnLottoToggle", 23);
        return ranks;
    }

    static EventRanksPanel BuildEventRanks(Transform parent)
    {
        var events = Add<EventRanksPanel>("EventRanksPanel", parent, false);
        // Group 24 keeps these event tabs separate from the ranks panel's groups.
        events.tgButtons = Tabs(events, "Event", 3, 24);
        events.objViews = Views(events, 3);
        events.m_DailyJackpot.grid = Add<UIGrid>("gridDailyJackpot", events);
        events.m_DailyJackpot.pfSlot = Prefab("DailyJackpot", typeof(DailyJackpotSlot));
        events.m_WeeklyMine.grid = Add<UIGrid>("gridWeeklyMine", events);
        events.m_WeeklyMine.pfSlot = Prefab("WeeklyMine", typeof(WeeklyMineSlot));
        events.m_MonthlyMentor.grid = Add<UIGrid>("gridMonthlyMentor", events);
        events.m_MonthlyMentor.pfSlot = Prefab("MonthlyMentor", typeof(MonthlyMentorSlot));
        return events;
    }

    static FriendPanel BuildFriends(Transform parent)
    {
        var friends = Add<FriendPanel>("FriendPanel", parent, false);
        // Two friend tabs in group 26, with two views.
        friends.tgButtons = Tabs(friends, "Friend", 2, 26);
        friends.objViews = Views(friends, 2);
        friends.m_Friend.grid = Add<UIGrid>("gridFriend", friends);
        friends.m_Friend.pfSlot = Prefab("Friend", typeof(FriendSlot));
        var friend = friends.m_Friend.pfSlot.GetComponent<FriendSlot>();
        // The background button is added on the Friend prefab, as with the gift slot.
        friend.objBgBtn = Add<UIButton>("BgBtn", friend).gameObject;
        friends.m_SendChip.grid = Add<UIGrid>("gridSendChip", friends);
        friends.m_SendChip.pfSlot = Prefab("SendChip", typeof(SendChipSlot));
        var sent = friends.m_SendChip.pfSlot.GetComponent<SendChipSlot>();
        sent.labelName = Label("labelName", sent);
        sent.btnName = Add<UIButton>("btnName", sent.labelName);     // a tap on the name: its label's text
        friends.m_Invite.objRoot = Obj("Invite", friends, false);
        friends.m_Invite.labelUrl = Label("labelUrl", friends.m_Invite.objRoot.transform);
        return friends;
    }

    static MatePanel BuildMate(Transform parent)
    {
        var mate = Add<MatePanel>("MatePanel", parent, false);
        Prize(mate.m_Prize = Add<DigitalPrize>("Prize", mate));
        // Both inputs take numbers from the same pad made below; which one it types into is set
        // when an input is tapped.
        mate.m_Tomorrow.inputCount = PadInput("inputCount", mate);
        mate.m_Tomorrow.inputBet = PadInput("inputBet", mate);
        mate.objNumberPad = NumberPad(mate);
        mate.m_History.objRoot = Obj("History", mate, false);
        mate.m_History.grid = Add<UIGrid>("gridMate", mate.m_History.objRoot.transform);
        mate.m_History.pfSlot = Prefab("MateRound", typeof(MateSlot));
        return mate;
    }

    /// An input that the number pad types into (tapped, it is the pad's current input).
    static UIInput PadInput(string name, Component parent)
    {
        // The input gets a child label for its text, plus a sprite and an event trigger on the
        // same object, so a tap on it can be caught.
        var input = Add<UIInput>(name, parent);
        input.label = Label("label", input);
        input.gameObject.AddComponent<UISprite>();
        input.gameObject.AddComponent<UIEventTrigger>();
        return input;
    }

    static ItemPanel BuildItems(Transform parent)
    {
        var panel = Add<ItemPanel>("ItemPanel", parent, false);
        panel.m_pShopList.eFrom = ItemFromType.Shop;
        panel.m_pShopList.grid = Add<UIGrid>("gridShop", panel);
        var items = XDocument.Parse(Resources.Load<TextAsset>("Table/tb_Dice_Item").text).Descendants("Object");
        // Only items with an nPrice above 0 get a shop slot, so an item priced 0 never appears in
        // the shop; every Object must carry both nPrice and nNo.
        foreach (var no in items.Where(o => (int)o.Attribute("nPrice") > 0).Select(o => (int)o.Attribute("nNo")))
            ItemSlotOn(Obj("Item_" + no, panel.m_pShopList.grid));  // the shop's slots, one an item on sale
        panel.m_pInvenList.grid = Add<UIGrid>("gridInven", panel);
        // The plain and NFT item prefabs both get an ItemSlot with its background button, like the
        // shop slots.
        panel.pfSlot = ItemSlotOn(Prefab("Item")).gameObject;
        panel.pfSlotNft = ItemSlotOn(Prefab("ItemNft")).gameObject;
        panel.m_ItemInfo = Add<ItemInfo>("ItemInfo", panel);
        // Three quantity groups, x1, x5 and x10, each holding a button named Btn.
        foreach (var count in new[] { 1, 5, 10 })
            Add<UIButton>("Btn", Obj("x" + count, panel.m_ItemInfo).transform);
        return panel;
    }

    static ItemSlot ItemSlotOn(GameObject go)
    {
        // The slot and its background button are added to the given object, which is returned as
        // the ItemSlot.
        var slot = go.AddComponent<ItemSlot>();
        slot.objBgBtn = Add<UIButton>("BgBtn", slot).gameObject;
        return slot;
    }

    static RoomPanel BuildRooms(Transform parent)
    {
        var panel = Add<RoomPanel>("RoomPanel", parent, false);
        // The two chart toggles share group 81; Triple_0 starts on, so a chart is chosen from the
        // first frame.
        Toggle("Triple_0", panel, "OnToggleChart", 81).value = true;
        Toggle("Sum_1", panel, "OnToggleChart", 81);
        panel.gridRooms = Add<UIGrid>("gridRooms", panel);
        panel.pfSlot = Prefab("Room", typeof(RoomSlot));
        // The dot prefab is attached to the room prefab, so each room slot reaches it through its
        // own field.
        panel.pfSlot.GetComponent<RoomSlot>().pfDot = Prefab("Dot", typeof(RoomDot));
        return panel;
    }

    static MorePanel BuildMore(Transform parent)
    {
        var more = Add<MorePanel>("MorePanel", parent, false);
        more.tgBgm = Toggle("tgBgm", more, "OnToggleBgm");
        more.tgSound = Toggle("tgSound", more, "OnToggleEffect");
        more.tgJackpot = Toggle("tgJackpot", more, "OnToggleJackpot");
        more.pbBgm = Add<UISlider>("pbBgm", more);
        more.pbBgm.onChange.Add(Delegate(more, "OnChangeBgmVolume"));
        more.pbSound = Add<UISlider>("pbSound", more);
        more.pbSound.onChange.Add(Delegate(more, "OnChangeSoundVolume"));
        more.rbTableColor = Add<RadioButton>("rbTableColor", more);
        // The two table colors share group 91, and the RadioButton keeps the same two toggles,
        // Green at index 0.
        more.rbTableColor.toggles = new[] { Toggle("Green", more, "OnToggleTableColor", 91), Toggle("Blue", more, "OnToggleTableColor", 91) };
        return more;
    }

    static void BuildEffectManager()
    {
        var effect = Add<EffectManager>("EffectManager");
        effect.prefabChip = Prefab("FlyChip", typeof(ChipMove), typeof(TweenPosition));
        // The chip's twPos points at the prefab's own TweenPosition, so the chip moves itself.
        effect.prefabChip.GetComponent<ChipMove>().twPos = effect.prefabChip.GetComponent<TweenPosition>();
        effect.pfGetInChip = Prefab("GetInChip");
        // Goal is a child of the get-in-chip prefab.
        Obj("Goal", effect.pfGetInChip.transform);
    }

    static void BuildBlock(int no, Transform parent)
    {
        var block = Add<Block>("Block_" + no, parent);
        block.pfChip = Prefab("Chip", typeof(UISprite));
        block.objBetRoot = Obj("BetRoot", block);
        // The bet root is given a sprite of its own, and the player's bet label sits under it.
        block.objBetRoot.AddComponent<UISprite>();
        block.labelMyBet = Label("labelMyBet", block.objBetRoot.transform);
        block.pcEdge = block.gameObject.AddComponent<PolygonCollider2D>();
        // The edge collider is a square from -50 to 50 on both axes, 100 units a side, centred on
        // the block.
        block.pcEdge.points = new[] { new Vector2(-50, -50), new Vector2(-50, 50), new Vector2(50, 50), new Vector2(50, -50) };
        block.objAnswer = Obj("Answer", block);
        block.labelCount = Label("labelCount", block);
        // The count label starts hidden.
        block.labelCount.gameObject.SetActive(false);
        block.gridBlockChip = Add<UIGrid>("gridBlockChip", block);
        // A cell height of 8 sets each chip's row height in the block's chip grid.
        block.gridBlockChip.cellHeight = 8;
    }

    static ChatWindow BuildChat(Transform parent)
    {
        var chat = Add<ChatWindow>("ChatWindow", parent);
        // The only chat tab, in group 6, on from the start.
        var tab = Add<UIToggle>("Tab_All", chat);
        tab.group = 6;
        tab.value = true;
        chat.inputChat_N = Add<UIInput>("inputChat_N", chat);
        chat.inputChat_N.label = Label("label", chat.inputChat_N);
        chat.m_Shout.InputShout_U = Add<UnityEngine.UI.InputField>("InputShout_U", Obj("ShoutRoot", chat, false).transform);
        chat.objEmoticonPanel = Obj("EmoticonPanel", chat, false);
        foreach (var no in new[] { 11, 12, 13, 511, 512, 513 })     // free, then premium (item 51)
            Add<UIButton>("Emoticon_" + no, chat.objEmoticonPanel.transform);
        foreach (var no in new[] { 1, 2, 3, 4 })
            Add<UIButton>("Emotion_" + no, chat);
        return chat;
    }

    static DealerControl BuildDealers(Transform parent)
    {
        var control = Add<DealerControl>("DealerControl", parent);
        control.m_Dealers = new Dealer[2];
        // Two dealers, Dealer_0 and Dealer_1, each with an Animator and a rotation tween.
        for (int i = 0; i < 2; i++)
        {
            var dealer = Add<Dealer>("Dealer_" + i, control);
            dealer.gameObject.AddComponent<Animator>();
            dealer.gameObject.AddComponent<TweenRotation>();
            // Three hair objects, Hair_0 to Hair_2, numbered from 0, unlike the faces, which are
            // Face_1 to Face_4 and start inactive.
            dealer.objHairs = Enumerable.Range(0, 3).Select(h => Obj("Hair_" + h, dealer)).ToArray();
            dealer.m_Main.objDoubleChance = Obj("DoubleChance", dealer, false);
            Add<TMPro.TextMeshPro>("Text", dealer.m_Main.objDoubleChance.transform);
            dealer.m_Main.objEmotions = Enumerable.Range(1, 4).Select(e => Obj("Face_" + e, dealer, false)).ToArray();
            control.m_Dealers[i] = dealer;
        }
        // LookTarget is a child of LookRoot, which is a child of the control.
        control.transLookTarget = Obj("LookTarget", Obj("LookRoot", control).transform).transform;
        return control;
    }

    static DicePanel BuildDice(Transform parent)
    {
        var panel = Add<DicePanel>("DicePanel", parent, false);
        panel.transRotate = Obj("Rotate", panel).transform;
        panel.m_Dices = new DiceControl[3];
        for (int i = 0; i < 3; i++)
        {
            // Each die sits under its own DiceRoot_i, and all three are named Dice, so a path must
            // go through the root to tell them apart.
            var dice = Add<DiceControl>("Dice", Obj("DiceRoot_" + i, panel.transRotate).transform);
            dice.gameObject.AddComponent<BoxCollider>();
            // A box collider and a rigidbody on each die.
            dice.gameObject.AddComponent<Rigidbody>();
            dice.mrDice = dice.gameObject.AddComponent<MeshRenderer>();
            // Two materials from the Standard shader, named Dice and Dice_Double, one array per
            // die.
            dice.materials = new[] { new Material(Shader.Find("Standard")) { name = "Dice" }, new Material(Shader.Find("Standard")) { name = "Dice_Double" } };
            panel.m_Dices[i] = dice;
        }
        return panel;
    }
}
