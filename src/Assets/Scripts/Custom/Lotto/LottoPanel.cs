/*
 * Runs the lotto purchase window. Enabling it calls Clear, which reloads the round, prize, prices,
 * balances and the player's own tickets from DataManager, clears the number toggles and closes the
 * buyer list. The player picks four numbered toggles, or an auto or random pick of four distinct
 * numbers from 1 to 14. OnClickBuy then sends the sorted pick with the chosen currency and price
 * over the web socket and refreshes the panel when the reply arrives. With the unique-number
 * option on, the price rises with the number of tickets held. Update keeps buying random tickets
 * every 30 seconds while the regular-buy target exceeds the tickets held.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class LottoPanel : MonoBehaviour
{
	#region [ Main ]

	public DigitalPrize m_Prize;
	public UILabel labelRound;

	public UILabel labelPriceMine;
	public UILabel labelPriceChip;

	public UILabel labelMine;
	public UILabel labelChip;
	public UILabel labelMyPaperCnt;
	public UILabel labelTransferCnt;

	public GameObject objMarkMine;
	public GameObject objMarkChip;


	public void Clear()
	{
		// Refreshes data first so that prices and currency marks are current before the selection
		// is reset.
		UpdateData();

		OnClickClear();
		OnClickBuyerPanelClose();

		m_AutoBuy.labelCount.text = MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy.ToString();
	}


	public void UpdateData()
	{
		// The round shows modulo 1000, so round 2045 displays "45".
		labelRound.text = ( MonoSingleton<DataManager>.instance.LOTTO_INFO.nRound % 1000 ).ToString();
		m_Prize.UpdateAmount( MonoSingleton<DataManager>.instance.LOTTO_INFO.nTotalPrize );
		labelTransferCnt.text = MonoSingleton<DataManager>.instance.LOTTO_INFO.nTransferCnt.ToString();

		UpdatePrice();
		UpdateAsset();

		labelMyPaperCnt.text = string.Format( "{0} ea", MonoSingleton<DataManager>.instance.nLottosList.Count );
		// The ticket list is rebuilt from scratch each time, one line per ticket such as "- 03 07
		// 11 14 ".
		m_Buy.tlPaper.Clear();
		foreach ( int[] nLotto in MonoSingleton<DataManager>.instance.nLottosList )
		{
			string szNumber = "- ";
			for ( int i = 0; i < 4; i++ )
				szNumber += string.Format( "{0:00} ", nLotto[i] );

			m_Buy.tlPaper.Add( szNumber );
		}

		// The buyer list button appears only when the player holds at least one ticket or is an
		// admin user.
		m_Buyer.objBtn.SetActive(MonoSingleton<DataManager>.instance.nLottosList.Count > 0 || MonoSingleton<DataManager>.instance.IS_ADMIN_USER );

		// The mark uses the same test as Update: it shows while the regular-buy target is above
		// the number of tickets held.
		m_AutoBuy.objMark.SetActive( MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy > 0 && MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy > MonoSingleton<DataManager>.instance.nLottosList.Count );

	}

	public void UpdateAsset()
	{
		// Guests skip the balance and mark update, so their labels keep the "0" set in Awake.
		if ( MonoSingleton<DataManager>.instance.IS_GUEST == false )
		{
			labelMine.text = MonoSingleton<DataManager>.instance.pAsset.nMine.ToString( "N0" );
			labelChip.text = MonoSingleton<DataManager>.instance.pAsset.nChip.ToString( "N0" );
			UpdateUnitMark();
		}
	}

	#endregion


	#region [ History ]

	[System.Serializable]
	public class cHistory
	{
		public GameObject pfSlot;
		public UIScrollView scrollView;
		public UIGrid grid;
	}
	public cHistory m_History = new cHistory();

	public void OnToggleHistory()
	{
		// The handler fires on both check and uncheck, but only checking it closes the buyer panel
		// and requests history; the rows fill when the reply arrives.
		if ( UIToggle.current.value == true )
		{
			m_Buyer.objRoot.SetActive( false );

			MonoSingleton<WebSocketManager>.instance.Send_LottoHistoryReq( ( pktLotto_HistoryAck pkt ) => {
				UpdateHistory( pkt );
			} );
		}
	}

	void UpdateHistory( pktLotto_HistoryAck pkt )
	{
		pktLotto_Result[] pRounds = pkt.pRounds;
		int[] nMyWinRounds = pkt.nMyWinRounds;

		// Rows are rebuilt from scratch. A round counts as won when its number appears in
		// nMyWinRounds.
		NGUITools.DestroyChildren( m_History.grid.transform );
		foreach ( pktLotto_Result pRound in pRounds )
		{
			bool bWinRound = nMyWinRounds.Any( nWinRound => nWinRound == pRound.nRound );

			GameObject obj = NGUITools.AddChild( m_History.grid.transform, m_History.pfSlot );
			obj.name = pRound.nRound.ToString();
			obj.GetComponent<LottoHistorySlot>().InitSet( pRound, bWinRound );
		}
		m_History.grid.Reposition();
		// The scroll reset waits one frame so that the scroll view measures the grid after
		// Reposition.
		CoroutineUtils.OnNextFrameRoutine( () => {
			m_History.scrollView.ResetPosition();
		} );
	}

	public void OnClickClose()
	{
		gameObject.SetActive( false );
	}

	#endregion


	#region [ Buy ]

	[System.Serializable]
	public class cBuy
	{
		public Transform transNumbers;
		public GameObject objBuyActiveBtn;
		public GameObject objRandomBuyActiveBtn;
		public UITextList tlPaper;
	}
	public cBuy m_Buy = new cBuy();

	/// <summary>
	/// Holds the numbers currently toggled on, without duplicates. OnToggleSelectNum keeps it in
	/// step with the toggles.
	/// </summary>
	private List<int> m_SelNumberList = new List<int>();
	UIToggle[] m_tgNumbers;

	void Awake()
	{
		// Every toggle under transNumbers routes its changes to OnToggleSelectNum, and its Label_1
		// child shows the number after the underscore in the toggle's name.
		m_tgNumbers = m_Buy.transNumbers.GetComponentsInChildren<UIToggle>();
		foreach ( UIToggle targetToggle in m_tgNumbers )
		{
			EventDelegate evtDelegate = new EventDelegate();
			evtDelegate.Set( this, "OnToggleSelectNum" );
			targetToggle.onChange.Add( evtDelegate );

			targetToggle.transform.Find( "Label_1" ).GetComponent<UILabel>().text = targetToggle.name.Split( '_' )[1];
		}

		objMarkMine.SetActive( false );
		objMarkChip.SetActive( false );

		labelMine.text = "0";
		labelChip.text = "0";


		// Only cash users see the random-buy button.
		m_Buy.objRandomBuyActiveBtn.SetActive( MonoSingleton<DataManager>.instance.IS_CASH_USER );

		m_AutoBuy.objRoot.SetActive( true );

        labelAdmin.gameObject.SetActive( MonoSingleton<DataManager>.instance.IS_ADMIN_USER );
	}

	void OnEnable()
	{
		Clear();

		// UpdateAsset already calls UpdateUnitMark for non-guests; this second call repeats it
		// after Clear.
		UpdateUnitMark();
	}

	public void OnToggleSelectNum()
	{
		int nValue = System.Convert.ToInt32( UIToggle.current.transform.name.Split( '_' )[1] );
		if ( UIToggle.current.value == true )
		{
			if ( m_SelNumberList.Contains( nValue ) == false )
				m_SelNumberList.Add( nValue );
		}
		else
		{
			if ( m_SelNumberList.Contains( nValue ) == true )
				m_SelNumberList.Remove( nValue );
		}

		// Buying is enabled only with exactly four numbers and a cash user. A fifth pick makes the
		// count 5 and hides the button again.
		m_Buy.objBuyActiveBtn.SetActive( m_SelNumberList.Count == 4 && MonoSingleton<DataManager>.instance.IS_CASH_USER );
	}

	public void OnClickClear()
	{
		// Turning each toggle off also goes through OnToggleSelectNum; the list is cleared
		// afterward in either case.
		foreach ( UIToggle targetToggle in m_tgNumbers )
			targetToggle.value = false;

		m_SelNumberList.Clear();
	}

	public void OnClickAuto()
	{
		UpdateNumers( GetRandomNumbers() );
	}

	/// <summary>
	/// Turns every toggle off, then turns on each toggle whose name suffix matches one of the four
	/// numbers. A number with no matching toggle is simply not selected.
	/// </summary>
	void UpdateNumers( int[] nNumbers )
	{
		foreach ( UIToggle targetToggle in m_tgNumbers )
			targetToggle.value = false;

		for ( int i = 0; i < 4; ++i )
		{
			foreach ( UIToggle targetToggle in m_tgNumbers )
			{
				if ( targetToggle.name.Split( '_' )[1] == nNumbers[i].ToString() )
					targetToggle.value = true;
			}
		}
	}

	/// <summary>
	/// Shuffles 1 through 14 and takes the first four, so the four numbers are distinct and never
	/// 0, in no particular order.
	/// </summary>
	int[] GetRandomNumbers()
	{
		List<int> nChoice = new List<int>();
		for ( int i = 1; i <= 14; i++ )
			nChoice.Add( i );

		StaticUtil.Shuffle<int>( nChoice );

		int[] nNumbers = new int[4];
		for ( int i = 0; i < 4; i++ )
			nNumbers[i] = nChoice[i];

		return nNumbers;
	}

	/// <summary>
	/// Compares sorted copies, so a pick of {9, 2, 14, 5} counts as a duplicate of an owned ticket
	/// {2, 5, 9, 14}.
	/// </summary>
	bool IsUniqueNumber( int[] nNumbers )
	{
        foreach ( var nLotto in MonoSingleton<DataManager>.instance.nLottosList )
        {
            if ( nLotto.OrderBy( n => n ).SequenceEqual( nNumbers.OrderBy( n => n ) ) )
                return false;
        }

        return true;
	}

	/// <summary>
	/// Draws up to 100000 random picks and returns the first one that the player does not already
	/// own. If every draw is a duplicate, it returns four zeros as a failure signal.
	/// </summary>
	int[] GetUniqueNumbers()
	{
		int nCount = 0;

		do
		{
			int[] rtNumbers = GetRandomNumbers();

            if ( IsUniqueNumber( rtNumbers ) )
                return rtNumbers;
            ++nCount;
			Debug.LogFormat( "> Duplicated Lotto No[{0}] : {1}, {2}, {3}, {4}", nCount, rtNumbers[0], rtNumbers[1], rtNumbers[2], rtNumbers[3]);
		}
		while ( nCount < 100000 );

		return new int[4];
	}

	public void OnClickRandomBuy()
	{
		int[] nNumbers = m_bUniueNumber ? GetUniqueNumbers() : GetRandomNumbers();
		// A zero first number can only come from the failed unique search, since random picks
		// never contain 0.
		if ( nNumbers[0] == 0 )
		{
			MonoSingleton<MsgBox>.instance.ShowStatusBar( "Cannot find unique number. Please try manual selection.", 3.0f );
			return;
		}

		UpdateNumers( nNumbers );
		OnClickBuy();
	}

	public void OnClickBuy()
	{
		// At least one currency mark must be on, and UpdateUnitMark turns a mark on only when that
		// balance covers its price.
		if ( objMarkMine.activeSelf == false && objMarkChip.activeSelf == false )
		{
			MonoSingleton<MsgBox>.instance.ShowStatusBar( "Not Enough Chip", 3.0f );
			return;
		}

		int nPrice = m_bBuyUnitChip ? m_nPriceChip : m_nPriceMine;

		// Sorting makes the request string independent of click order, as in "2,5,9,14".
		m_SelNumberList.Sort();

		// The reply ignores bSuccess. It always refreshes the lobby assets, lotto info and this
		// panel, and refreshes the buyer list if it is open.
		MonoSingleton<WebSocketManager>.instance.Request_LottoBuy( string.Join( ',', m_SelNumberList ), m_bBuyUnitChip, nPrice, ( bool bSuccess ) =>
		{
			MonoSingleton<LobbyManager>.instance.UpdateAsset();
			MonoSingleton<LobbyManager>.instance.UpdateLottoInfo();

			UpdateData();

			if ( m_Buyer.objRoot.activeSelf == true ) UpdateBuyers();
		} );
	}

	#endregion


	#region [ Unit ]

	/// <summary>
	/// When true the ticket is paid in chips; when false it is paid in mine.
	/// </summary>
	bool m_bBuyUnitChip;
	bool m_bUniueNumber;
    public GameObject objUniqueNumber;

	int m_nPriceChip;
	int m_nPriceMine;

	public void OnToggleUniqueNumber()
	{
		m_bUniueNumber = UIToggle.current.value;
		UpdatePrice();
		UpdateUnitMark();
	}

	/// <summary>
	/// With the unique option on, the multiplier is 1 + min(tickets / 500 + 0.1, 1). With 50
	/// tickets it is 1.2, so a base chip price of 100 becomes 120. From 450 tickets the multiplier
	/// stays at 2.
	/// </summary>
	void UpdatePrice()
	{
		float fIncreasePrice = 1.0f;
		if ( m_bUniueNumber == true )
			fIncreasePrice += Mathf.Min( ( MonoSingleton<DataManager>.instance.nLottosList.Count / 500.0f + 0.1f ), 1.0f );

		m_nPriceChip = Mathf.RoundToInt( MonoSingleton<DataManager>.instance.LOTTO_INFO.nPriceChip * fIncreasePrice );
		m_nPriceMine = Mathf.RoundToInt( MonoSingleton<DataManager>.instance.LOTTO_INFO.nPriceMine * fIncreasePrice );

		labelPriceChip.text = m_nPriceChip.ToString();
		labelPriceMine.text = m_nPriceMine.ToString();
	}

	/// <summary>
	/// A purchase broadcast updates the prize and the shared base prices in LOTTO_INFO, then
	/// recomputes this panel's prices. It does not re-evaluate the currency marks.
	/// </summary>
	public void OnLottoBroadBuy( pktLotto_BroadBuy pkt )
	{
		m_Prize.UpdateAmount( pkt.nPrize );
		MonoSingleton<DataManager>.instance.LOTTO_INFO.nPriceChip = pkt.nPriceChip;
		MonoSingleton<DataManager>.instance.LOTTO_INFO.nPriceMine = pkt.nPriceMine;

		UpdatePrice();

		labelAdmin.text = string.Format( "Paper = {0}, Sum = {1:N0}", pkt.nSellPaper, pkt.nSumChipMine );
	}

	public void OnClickUnit()
	{
		string szValue = UIButton.current.name.Split( '_' )[1];
		// A button name ending in "_2" selects chips; any other suffix selects mine.
		m_bBuyUnitChip = szValue == "2" ? true : false;

		UpdateUnitMark();
	}

	/// <summary>
	/// Mine wins when its balance covers the price and chips are not chosen. The chip mark shows
	/// only when chips cover their price and the mine mark is off, and the unit flag then follows
	/// the chip mark. For example, if chips are chosen but short, both marks go off and the flag
	/// becomes false, so the next call can switch to mine.
	/// </summary>
	void UpdateUnitMark()
	{
		if ( MonoSingleton<DataManager>.instance.IS_GUEST == true ) return;

		objMarkMine.SetActive( MonoSingleton<DataManager>.instance.pAsset.nMine >= m_nPriceMine && m_bBuyUnitChip == false );
		objMarkChip.SetActive( MonoSingleton<DataManager>.instance.pAsset.nChip >= m_nPriceChip && objMarkMine.activeSelf == false );
		m_bBuyUnitChip = ( objMarkChip.activeSelf == true ) ? true : false;
	}

	#endregion


	#region [ Buyer ]

	[System.Serializable]
	public class cBuyer
	{
		public GameObject objBtn;
		public GameObject objRoot;
		public UITextList tlBuyer;
	}
	public cBuyer m_Buyer = new cBuyer();

	public void OnClickBuyerPanelOpen()
	{
		// A second click on the open button closes the panel, so the button works as a toggle.
		if ( m_Buyer.objRoot.activeSelf == true )
		{
			OnClickBuyerPanelClose();
			return;
		}

		m_Buyer.objRoot.SetActive( true );

		MonoSingleton<WebSocketManager>.instance.Request_LottoBuyerList( ( pktLottoBuyerListAck pkt ) => {

			if ( pkt.pBuyers != null )
			{
				m_pBuyers = pkt.pBuyers;
				UpdateBuyers();
			}
			else
			{
				m_Buyer.tlBuyer.Clear();
			}
		} );
	}

	/// <summary>
	/// Keeps the last buyer list received so that UpdateBuyers can redraw it after a purchase
	/// without a new request.
	/// </summary>
	private pktLottoBuyer[] m_pBuyers;
	void UpdateBuyers()
	{
		if ( m_pBuyers == null ) return;

		m_Buyer.tlBuyer.Clear();
		foreach ( pktLottoBuyer pData in m_pBuyers )
		{
			string szUserName = DataManager.GetShortName( pData.szName );
			// Another buyer's count shows as "?" when it exceeds the player's own ticket count,
			// unless the player is an admin user.
			string szGameCount = ( pData.nCount <= MonoSingleton<DataManager>.instance.nLottosList.Count || MonoSingleton<DataManager>.instance.IS_ADMIN_USER ) ? pData.nCount.ToString() : "?";
			string szData = string.Format( "{0} x {1}", szUserName, szGameCount );
			m_Buyer.tlBuyer.Add( szData );
		}
		m_Buyer.tlBuyer.scrollValue = 0.0f;
	}

	public void OnClickBuyerPanelClose()
	{
		m_Buyer.objRoot.SetActive( false );
	}

	#endregion


	#region [ Auto Buy ]

	[System.Serializable]
	public class cAutoBuy
	{
		public GameObject objRoot;
		public GameObject objMark;
		public UILabel labelCount;
	}
	public cAutoBuy m_AutoBuy = new cAutoBuy();

	public void OnClickRegularBuy()
	{
		// A button name containing "Increase" raises the target; any other name lowers it, never
		// below zero. The target lives on LobbyManager, so it outlasts this panel.
		if ( UIButton.current.name.Contains( "Increase" ) == true )
			MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy++;
		else
		{
			if ( MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy > 0 )
				MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy--;
		}

		m_AutoBuy.labelCount.text = MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy.ToString();
		m_AutoBuy.objMark.SetActive( MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy > 0 && MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy > MonoSingleton<DataManager>.instance.nLottosList.Count );
	}

	#endregion


	#region [ Admin ]

	public UILabel labelAdmin;

	float m_fRegularBuyTimer;
	void Update()
	{
		// Auto-buy stops once the tickets held reach the target. The timer keeps its value when it
		// stops, and a failed random buy just shows a status message.
		if ( MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy == 0 ) return;
		if ( MonoSingleton<LobbyManager>.instance.m_nLottoRegularBuy <= MonoSingleton<DataManager>.instance.nLottosList.Count ) return;

		m_fRegularBuyTimer += Time.deltaTime;
		if ( m_fRegularBuyTimer > 30.0f )
		{
			m_fRegularBuyTimer = 0.0f;
			OnClickRandomBuy();
		}
	}

	#endregion
}
