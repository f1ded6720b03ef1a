/*
 * Shows a tabbed panel of three event leaderboards (daily, weekly, monthly), each with its own
 * prefab, own-rank slot, grid, scroll view and countdown label. ShowRankList restores the last tab
 * and calls CategoryTab. Awake reads that tab from PlayerPrefsManager.TAB_EVENT and OnClickClose
 * writes it back. CategoryTab shows one view and calls that tab's Show...List. Each Show...List
 * clears its grid and asks WebSocketManager for 20 ranks. The reply reaches the UpdateList
 * overload for its packet type, which sets the countdown, the own slot and the rows. Super admins
 * can flip a list's order and reload it.
 */
using System;
using UnityEngine;

public class EventRanksPanel : MonoBehaviour
{
	//=============================================
	[Serializable]
	public class cDailyJackpot
	{
		public GameObject pfSlot;
		public DailyJackpotSlot mySlot;
		public UIScrollView scrollView;
		public UIGrid grid;
		public UILabel labelDate;

		[HideInInspector] public bool bReverse = false;
	};

	[Serializable]
	public class cWeeklyMine
	{
		public GameObject pfSlot;
		public WeeklyMineSlot mySlot;
		public UIScrollView scrollView;
		public UIGrid grid;
		public UILabel labelDate;

		[HideInInspector] public bool bReverse = false;
	};

	[Serializable]
	public class cMonthlyMentor
	{
		public GameObject pfSlot;
		public MonthlyMentorSlot mySlot;
		public UIScrollView scrollView;
		public UIGrid grid;
		public UILabel labelDate;

		[HideInInspector] public bool bReverse = false;
	};

	//=============================================
	public UIToggle[] tgButtons;
	public GameObject[] objViews;

	/// <summary>
	/// Selected tab, 1-based: 1 daily, 2 weekly, 3 monthly; index m_nSel - 1 picks both the toggle
	/// and the view.
	/// </summary>
	int m_nSel = 1;
	public cDailyJackpot m_DailyJackpot = new cDailyJackpot();
	public cWeeklyMine m_WeeklyMine = new cWeeklyMine();
	public cMonthlyMentor m_MonthlyMentor = new cMonthlyMentor();

	//---------------------------------------------
	//
	void Awake()
	{
		m_nSel = PlayerPrefsManager.TAB_EVENT;
	}

	public void ShowRankList()
	{
		gameObject.SetActive(true);
		CategoryTab(m_nSel);

		// The toggle is set one frame after the view is built. Indexing with m_nSel - 1 relies on
		// CategoryTab having clamped m_nSel to 1..tgButtons.Length.
		CoroutineUtils.OnNextFrameRoutine(() =>
		{
			tgButtons[m_nSel - 1].value = true;
		});
	}

	public void OnClickClose()
	{
		// Awake reads this value back the next time the panel is created.
		PlayerPrefsManager.TAB_EVENT = m_nSel;

		gameObject.SetActive(false);
	}

	public void OnClickCategoryTab()
	{
		// Reads the number after the first underscore of the clicked button's name, so a button
		// named Tab_3 opens tab 3; a name without it throws.
		int nSel = Convert.ToInt32(UIButton.current.name.Split('_')[1]);
		CategoryTab(nSel);
	}
	public void CategoryTab(int nSel)
	{
		// Clamping moves out-of-range input to the nearest tab; with three toggles, 0 becomes 1
		// and 5 becomes 3.
		m_nSel = Mathf.Clamp(nSel, 1, tgButtons.Length);

		for (int i = 0; i < objViews.Length; ++i)
		{
			objViews[i].SetActive((m_nSel - 1) == i);
		}

		if (1 == m_nSel)
		{
			ShowDailyJackpotList();
		}
		else if (2 == m_nSel)
		{
			ShowWeeklyMineList();
		}
		else if (3 == m_nSel)
		{
			ShowMonthlyMentorList();
		}
	}

	//---------------------------------------------
	//
	UIScrollView svMain;
	bool m_bLastLine = false;
	/// <summary>
	/// Each frame takes the open tab's scroll view and asks NGUI for its vertical constrain offset.
	/// m_bLastLine becomes true when the offset turns negative and resets once it is zero or
	/// positive.
	/// </summary>
	void Update()
	{
		if(1 == m_nSel)
        {
			svMain = m_DailyJackpot.scrollView;
		}
		else if (2 == m_nSel)
		{
			svMain = m_WeeklyMine.scrollView;
		}
		else if (3 == m_nSel)
		{
			svMain = m_MonthlyMentor.scrollView;
		}

		Vector3 constraint = svMain.panel.CalculateConstrainOffset(svMain.bounds.min, svMain.bounds.max);
		if (constraint.y >= 0f)
		{
			m_bLastLine = false;
		}

		if (false == m_bLastLine && constraint.y < 0f)
		{
			m_bLastLine = true;
		}
	}


    //---------------------------------------------
    //
    public void ShowDailyJackpotList()
	{
		// Re-activates the panel 0.1 seconds after the request is sent, whether or not a reply has
		// arrived.
		CoroutineUtils.DelaySecondsRoutine(() => {
			gameObject.SetActive(true);

		}, 0.1f);

		// The grid is emptied here because UpdateList only adds rows and never clears them.
		NGUITools.DestroyChildren(m_DailyJackpot.grid.transform);

		// Asks for 20 entries in the current bReverse order; the lambda resolves to the
		// pktDailyJackpotAck overload of UpdateList.
		MonoSingleton<WebSocketManager>.instance.Request_DailyJackpotRank(m_DailyJackpot.bReverse, 20, (pkt) => {

			UpdateList(pkt);
		});
	}

	void UpdateList(pktDailyJackpotAck pkt)
	{
		// szDate is treated as the deadline; the event counts as ended once that time is at or
		// before the current UTC time.
		DateTime dt = DateTime.Parse(pkt.szDate);
		bool bEnd = (dt <= DateTime.UtcNow);

		if (bEnd)
		{
			m_DailyJackpot.labelDate.text = "Result";
		}
		else
		{
			string szRemain = string.Empty;
			TimeSpan tsTime = dt.Subtract(DateTime.UtcNow);
			// Countdown format depends on the time left: 1 day 5 h 30 min gives 1D 5H, 3 h 20 min
			// gives 3H 20M, and 45 min gives 45Min.
			if (tsTime.TotalDays > 1)
			{
				szRemain = string.Format("{0:N0}D {1:N0}H", tsTime.Days, tsTime.Hours);
			}
			else if (tsTime.TotalHours > 1)
			{
				szRemain = string.Format("{0:N0}H {1:N0}M", tsTime.Hours, tsTime.Minutes);
			}
			else
			{
				szRemain = string.Format("{0:N0}Min", tsTime.Minutes);
			}

			// The countdown is wrapped in an NGUI color tag, so it is drawn in that color.
			m_DailyJackpot.labelDate.text = string.Format("[FF0BDC]{0}[-]", szRemain);
		}

		// The own-rank slot is visible only to cash users but is filled whenever pMyRank is
		// present; its score is passed unmasked.
		m_DailyJackpot.mySlot.gameObject.SetActive(MonoSingleton<DataManager>.instance.IS_CASH_USER);
		if (pkt.pMyRank != null)
		{
			m_DailyJackpot.mySlot.InitSet(pkt.pMyRank, false);
		}

		foreach (var rank in pkt.pRanks)
		{
			GameObject item = NGUITools.AddChild(m_DailyJackpot.grid.transform, m_DailyJackpot.pfSlot);
			item.name = rank.nRank.ToString();

			// Each row is named after its rank. The server's bHide mask applies only while the
			// event runs, so final results show in full.
			item.GetComponent<DailyJackpotSlot>().InitSet(rank, bEnd ? false : pkt.bHide);
		}

		gameObject.SetActive(true);

		// Layout and scroll reset run after activation and after every row exists.
		m_DailyJackpot.grid.Reposition();
		m_DailyJackpot.scrollView.ResetPosition();
	}

	/// <summary>
	/// Only super admins get past this check; each click flips bReverse and reloads the daily list.
	/// </summary>
	public void OnClickDailyJackpotAdmin()
	{
		if (false == MonoSingleton<DataManager>.instance.IS_ADMIN_SUPER)
		{
			return;
		}

		m_DailyJackpot.bReverse = !m_DailyJackpot.bReverse;

		ShowDailyJackpotList();
	}

	//---------------------------------------------
	//
	public void ShowWeeklyMineList()
	{
		CoroutineUtils.DelaySecondsRoutine(() => {
			gameObject.SetActive(true);

		}, 0.1f);

		NGUITools.DestroyChildren(m_WeeklyMine.grid.transform);

		MonoSingleton<WebSocketManager>.instance.Request_WeeklyMineRank(m_WeeklyMine.bReverse, 20, (pkt) => {

			UpdateList(pkt);
		});
	}

	/// <summary>
	/// Same countdown, own-slot and row rules as the daily UpdateList, applied to the weekly parts
	/// and WeeklyMineSlot rows.
	/// </summary>
	void UpdateList(pktWeeklyMineAck pkt)
	{
		DateTime dt = DateTime.Parse(pkt.szDate);
		bool bEnd = (dt <= DateTime.UtcNow);

		if(bEnd)
        {
			m_WeeklyMine.labelDate.text = "Result";
		}
		else
        {
			string szRemain = string.Empty;
			TimeSpan tsTime = dt.Subtract(DateTime.UtcNow);
			if (tsTime.TotalDays > 1)
			{
				szRemain = string.Format("{0:N0}D {1:N0}H", tsTime.Days, tsTime.Hours);
			}
			else if (tsTime.TotalHours > 1)
			{
				szRemain = string.Format("{0:N0}H {1:N0}M", tsTime.Hours, tsTime.Minutes);
			}
			else
			{
				szRemain = string.Format("{0:N0}Min", tsTime.Minutes);
			}

			m_WeeklyMine.labelDate.text = string.Format("[FF0BDC]{0}[-]", szRemain);
		}

		m_WeeklyMine.mySlot.gameObject.SetActive(MonoSingleton<DataManager>.instance.IS_CASH_USER);
		if (pkt.pMyRank != null)
		{
			m_WeeklyMine.mySlot.InitSet(pkt.pMyRank,false);
		}

		foreach (var rank in pkt.pRanks)
		{
			GameObject item = NGUITools.AddChild(m_WeeklyMine.grid.transform, m_WeeklyMine.pfSlot);
			item.name = rank.nRank.ToString();

			item.GetComponent<WeeklyMineSlot>().InitSet(rank, bEnd ? false : pkt.bHide);
		}

		gameObject.SetActive(true);

		m_WeeklyMine.grid.Reposition();
		m_WeeklyMine.scrollView.ResetPosition();
	}

	/// <summary>
	/// Super admins only; flips the weekly order and reloads.
	/// </summary>
	public void OnClickWeeklyMineAdmin()
	{
		if (false == MonoSingleton<DataManager>.instance.IS_ADMIN_SUPER)
		{
			return;
		}

		m_WeeklyMine.bReverse = !m_WeeklyMine.bReverse;

		ShowWeeklyMineList();
	}

	//---------------------------------------------
	//
	
	public void ShowMonthlyMentorList()
	{
		CoroutineUtils.DelaySecondsRoutine(() => {
			gameObject.SetActive(true);

		}, 0.1f);

		NGUITools.DestroyChildren(m_MonthlyMentor.grid.transform);

		MonoSingleton<WebSocketManager>.instance.Request_MonthlyMentorRank(m_MonthlyMentor.bReverse, 20, (pkt) => {

			UpdateList(pkt);
		});
	}

	/// <summary>
	/// Same rules as the daily UpdateList, applied to the monthly parts and MonthlyMentorSlot rows.
	/// </summary>
	void UpdateList(pktMonthlyMentorAck pkt)
	{
		DateTime dt = DateTime.Parse(pkt.szDate);
		bool bEnd = (dt <= DateTime.UtcNow);

		if(bEnd)
        {
			m_MonthlyMentor.labelDate.text = "Result";
		}
		else
        {
			string szRemain = string.Empty;
			TimeSpan tsTime = dt.Subtract(DateTime.UtcNow);
			if (tsTime.TotalDays > 1)
			{
				szRemain = string.Format("{0:N0}D {1:N0}H", tsTime.Days, tsTime.Hours);
			}
			else if (tsTime.TotalHours > 1)
			{
				szRemain = string.Format("{0:N0}H {1:N0}M", tsTime.Hours, tsTime.Minutes);
			}
			else
			{
				szRemain = string.Format("{0:N0}Min", tsTime.Minutes);
			}

			m_MonthlyMentor.labelDate.text = string.Format("[FF0BDC]{0}[-]", szRemain);
		}

		m_MonthlyMentor.mySlot.gameObject.SetActive(MonoSingleton<DataManager>.instance.IS_CASH_USER);
		if (pkt.pMyRank != null)
		{
			m_MonthlyMentor.mySlot.InitSet(pkt.pMyRank, false);
		}

		foreach (var rank in pkt.pRanks)
		{
			GameObject item = NGUITools.AddChild(m_MonthlyMentor.grid.transform, m_MonthlyMentor.pfSlot);
			item.name = rank.nRank.ToString();

			item.GetComponent<MonthlyMentorSlot>().InitSet(rank, bEnd ? false : pkt.bHide);
		}

		gameObject.SetActive(true);
		
		m_MonthlyMentor.grid.Reposition();
		m_MonthlyMentor.scrollView.ResetPosition();
	}

	/// <summary>
	/// Super admins only; flips the monthly order and reloads.
	/// </summary>
	public void OnClickMonthlyMentorAdmin()
	{
		if (false == MonoSingleton<DataManager>.instance.IS_ADMIN_SUPER)
		{
			return;
		}

		m_MonthlyMentor.bReverse = !m_MonthlyMentor.bReverse;

		ShowMonthlyMentorList();
	}
}
