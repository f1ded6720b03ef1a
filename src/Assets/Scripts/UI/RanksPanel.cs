/*
 * Shows a tabbed panel of three leaderboards: profit, jackpot by period, and paged lotto. The tab
 * is saved in PlayerPrefsManager.TAB_RANK, and CategoryTab shows one view and loads its list.
 * Profit is fetched again on every show. Jackpot replies are cached per period in
 * DataManager.m_mapJackpotRank and requested only when IsNeedDownLoad_JackpotRank says so. Lotto
 * pages of 15 accumulate per index in DataManager.m_mapLottoRank, and Update asks for the next
 * page on overscroll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RanksPanel : MonoBehaviour
{
	//=============================================
	[Serializable]
	public class cProfit
	{
		public GameObject pfSlot;
		public ProfitRankSlot mySlot;
		public UIScrollView scrollView;
		public UIGrid grid;
		public Transform transAdminOrder;

		[HideInInspector] public bool bReverse = false;
	};

	[Serializable]
	public class cJackpot
	{
		public GameObject pfSlot;
		public UIScrollView scrollView;
		public UIGrid grid;
		public UIToggle[] tgButtons;

		[HideInInspector] public bool bReady = false;
		[HideInInspector] public PeriodType eType;
	};

	[Serializable]
	public class cLotto
	{
		public GameObject pfSlot;
		public UIScrollView scrollView;
		public UIGrid grid;

		[HideInInspector] public bool bReady = false;
		[HideInInspector] public int nIndex;
		[HideInInspector] public int[] nLastRanks = new int[2];
	};

	//=============================================
	public UIToggle[] tgButtons;
	public GameObject[] objViews;

	int m_nSel = 1;
	public cProfit m_Profit = new cProfit();
	public cJackpot m_Jackpot = new cJackpot();
	public cLotto m_Lotto = new cLotto();

	//---------------------------------------------
	//
	void Awake()
	{
		m_Lotto.nIndex = 1;

		m_nSel = PlayerPrefsManager.TAB_RANK;
	}

	public void ShowRankList()
	{
		gameObject.SetActive(true);
		CategoryTab(m_nSel);

		CoroutineUtils.OnNextFrameRoutine(() =>
		{
			tgButtons[m_nSel - 1].value = true;
		});
	}

	public void OnClickClose()
	{
		PlayerPrefsManager.TAB_RANK = m_nSel;

		gameObject.SetActive(false);
	}

	public void OnClickCategoryTab()
	{
		// Tab number comes from the button name's suffix after the first underscore, as in the
		// event panel.
		int nSel = Convert.ToInt32(UIButton.current.name.Split('_')[1]);
		CategoryTab(nSel);
	}
	public void CategoryTab(int nSel)
	{
		m_nSel = Mathf.Clamp(nSel, 1, tgButtons.Length);

		for (int i = 0; i < objViews.Length; ++i)
		{
			objViews[i].SetActive((m_nSel - 1) == i);
		}

		if (1 == m_nSel)
		{
			ShowProfitList();
		}
		else if (2 == m_nSel)
		{
			ShowJackpotList();
		}
		else if (3 == m_nSel)
		{
			ShowLottoList();
		}
	}

	//---------------------------------------------
	//
	UIScrollView svMain;
	bool m_bLastLine = false;
	/// <summary>
	/// Watches only the lotto scroll view, whichever tab is open. The first frame its constrain
	/// offset turns negative, a page is requested if the last loaded rank is within the limit: 80
	/// with bRevival_Profit, otherwise 30. With limit 30 and pages of 15, 15 and 30 each trigger
	/// one more page, and paging stops at 45.
	/// </summary>
	void Update()
	{
		svMain = m_Lotto.scrollView;

		Vector3 constraint = svMain.panel.CalculateConstrainOffset(svMain.bounds.min, svMain.bounds.max);
		if (constraint.y >= 0f)
		{
			m_bLastLine = false;
		}

		if (false == m_bLastLine && constraint.y < 0f)
		{
			m_bLastLine = true;

			if (m_Lotto.nLastRanks[m_Lotto.nIndex] <= (MonoSingleton<DataManager>.instance.bRevival_Profit ? 80 : 30))
			{
				GetData_Lotto();
			}
		}
	}

	//---------------------------------------------
	//
	public void ShowProfitList()
	{
		// The order arrow is visible only to super admins.
		m_Profit.transAdminOrder.gameObject.SetActive(MonoSingleton<DataManager>.instance.IS_ADMIN_SUPER);

		// Cleared here because UpdateList only appends rows.
		NGUITools.DestroyChildren(m_Profit.grid.transform);

		CoroutineUtils.DelaySecondsRoutine(() => {
			gameObject.SetActive(true);

		}, 0.1f);

		GetData();
	}
	void GetData()
	{
		// Admin users get 100 entries and others 50, sorted by bReverse.
		MonoSingleton<WebSocketManager>.instance.Request_ProfitRankList(MonoSingleton<DataManager>.instance.IS_ADMIN_USER ? 100 : 50, m_Profit.bReverse, (pkt) => {

			UpdateList(pkt);
		});
	}

	void UpdateList(pktProfitRankAck pkt)
	{
		// The own-rank slot is visible only to cash users but is always filled.
		m_Profit.mySlot.gameObject.SetActive(MonoSingleton<DataManager>.instance.IS_CASH_USER);
		m_Profit.mySlot.InitSet(pkt.pMyRank);

		foreach (var rank in pkt.pRanks)
		{
			GameObject item = NGUITools.AddChild(m_Profit.grid.transform, m_Profit.pfSlot);
			item.name = rank.nRank.ToString();

			item.GetComponent<ProfitRankSlot>().InitSet(rank);
		}

		m_Profit.grid.Reposition();
		m_Profit.scrollView.ResetPosition();
	}

	public void OnClickAdminOrder()
	{
		if(MonoSingleton<DataManager>.instance.IS_ADMIN_USER)
        {
			// The arrow angle comes from the old flag before it flips: it turns to 90 when
			// switching to reversed and to 270 when switching back.
			m_Profit.transAdminOrder.localEulerAngles = new Vector3(0f, 0f, m_Profit.bReverse ? 270 : 90);
			m_Profit.bReverse = !m_Profit.bReverse;

			ShowProfitList();
		}
	}

	//---------------------------------------------
	//
	void ShowJackpotList()
	{
		m_Jackpot.scrollView.ResetPosition();

		GetData_Jackpot();
	}
	/// <summary>
	/// Skips events before the first list is built and the uncheck event of the previous toggle.
	/// </summary>
	public void OnJackpotToggle()
	{
		if (false == m_Jackpot.bReady || false == UIToggle.current.value)
		{
			return;
		}

		// The name suffix minus 1 becomes the PeriodType value, so a toggle ending in _1 selects
		// value 0.
		m_Jackpot.eType = (PeriodType)(Convert.ToInt32(UIToggle.current.name.Split('_')[1]) - 1);

		ShowJackpotList();
	}
	void GetData_Jackpot()
	{
		// The period is captured so the reply is cached under the period that was requested.
		PeriodType eType = m_Jackpot.eType;
		if (MonoSingleton<DataManager>.instance.IsNeedDownLoad_JackpotRank(m_Jackpot.eType))
		{
			MonoSingleton<WebSocketManager>.instance.Request_JackpotRankList(m_Jackpot.eType, (pkt) => {

				MonoSingleton<DataManager>.instance.m_mapJackpotRank[eType] = pkt;
				// dtLast records when this cached copy arrived.
				MonoSingleton<DataManager>.instance.m_mapJackpotRank[eType].dtLast = DateTime.UtcNow;

				UpdateList(eType);
			});
		}
		else
		{
			UpdateList(m_Jackpot.eType);
		}
	}

	void UpdateList(PeriodType eType)
	{
		// Setting bReady enables OnJackpotToggle from now on.
		m_Jackpot.bReady = true;
		NGUITools.DestroyChildren(m_Jackpot.grid.transform);

		pktJackpotRankAck pkt = MonoSingleton<DataManager>.instance.m_mapJackpotRank[eType];
		// A null pRanks leaves the grid empty.
		if (pkt.pRanks != null)
		{
			foreach (var rank in pkt.pRanks)
			{
				GameObject item = NGUITools.AddChild(m_Jackpot.grid.transform, m_Jackpot.pfSlot);
				item.name = rank.nRank.ToString();

				item.GetComponent<JackpotRankSlot>().InitSet(rank, eType);
			}
		}

		m_Jackpot.grid.Reposition();
		m_Jackpot.scrollView.ResetPosition();
	}

	//---------------------------------------------
	//
	void ShowLottoList()
	{
		// Restarts paging: the offset goes back to 0 and the cached list for this index is
		// cleared, so the first 15 are fetched again.
		m_Lotto.scrollView.ResetPosition();
		m_Lotto.nLastRanks[m_Lotto.nIndex] = 0;
		if (MonoSingleton<DataManager>.instance.m_mapLottoRank[m_Lotto.nIndex] != null)
		{
			MonoSingleton<DataManager>.instance.m_mapLottoRank[m_Lotto.nIndex].Clear();
		}

		GetData_Lotto();
	}
	public void OnLottoToggle()
	{
		if (false == m_Lotto.bReady || false == UIToggle.current.value)
		{
			return;
		}

		// A toggle whose name contains Monthly selects index 1; any other selects 0.
		m_Lotto.nIndex = UIToggle.current.name.Contains("Monthly") ? 1 : 0;

		ShowLottoList();
	}

	void GetData_Lotto()
	{
		// The index is captured so the page is added to the list it was requested for, even if the
		// toggle changes first.
		int nIndex = m_Lotto.nIndex;
		// Sends the last loaded rank as the paging offset, with a page size of 15.
		MonoSingleton<WebSocketManager>.instance.Request_LottoRankList(m_Lotto.nLastRanks[m_Lotto.nIndex], 15, m_Lotto.nIndex, (pRankList) => {
			if (pRankList == null)
			{
				return;
			}

			if (MonoSingleton<DataManager>.instance.m_mapLottoRank[nIndex] == null)
			{
				MonoSingleton<DataManager>.instance.m_mapLottoRank[nIndex] = new List<pktLottoRank>();
			}

			MonoSingleton<DataManager>.instance.m_mapLottoRank[nIndex].AddRange(pRankList);
			// The next offset is the rank of the last entry in the accumulated list, or 0 if that
			// list is empty.
			m_Lotto.nLastRanks[nIndex] = MonoSingleton<DataManager>.instance.m_mapLottoRank[nIndex].Select(rank => rank.nRank).LastOrDefault();

			if (pRankList != null)
			{
				UpdateList(nIndex);
			}
		});
	}

	void UpdateList(int nType)
	{
		m_Lotto.bReady = true;
		// The whole cached list is rebuilt into the grid on every page.
		NGUITools.DestroyChildren(m_Lotto.grid.transform);

		List<pktLottoRank> pRankList = MonoSingleton<DataManager>.instance.m_mapLottoRank[nType];
		if (pRankList != null)
		{
			foreach (var rank in pRankList)
			{
				GameObject item = NGUITools.AddChild(m_Lotto.grid.transform, m_Lotto.pfSlot);
				item.name = rank.nRank.ToString();

				item.GetComponent<LottoRankSlot>().InitSet(rank, nType);
			}
		}

		// ResetPosition is not called, so the scroll view stays where it was when a page is added.
		m_Lotto.grid.Reposition();
	}
}
