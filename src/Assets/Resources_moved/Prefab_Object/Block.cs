/*
 * Runs one betting area: sends the local player's bets, draws every player's chips from server
 * totals, and animates the answer outline and the clearing of chips. OnClickPlus and the auto bet
 * in StageBetInit both go through coSendBet, which plays the chip flight and then sends the
 * betting request. Server results come back through SetMyBet and UpdateBlockBet. m_nBetting counts
 * what was sent this stage, so clicks are checked against the room maximum before any reply.
 * Dragging the own stack more than 70 pixels asks to remove the bet.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;

public class Block : MonoBehaviour
{
	public GameObject pfChip;
	public GameObject objBetRoot;
	public UILabel labelMyBet;
	public PolygonCollider2D pcEdge;

	public GameObject objAnswer;
	public UISprite sprShadow;
	public TweenPosition twPosChip;
	public Transform transCenter; // 칩이 날아가는 중심 좌표

	public UIGrid gridBlockChip;
	private GameObjectPool m_poolChip;
	public UILabel labelCount;

	private Vector3 m_vBlockChipOrigin;
	private Vector3 m_vMyChipOrigin;

	private int m_nChipCnt;

	public int m_nBlockNo { get; set; }

	public int m_nBlockBet { get; set; }

	public int m_nMyBet { get; set; }

	public int m_nAutoBet { get; set; }

	public int m_nBetting { get; set; } // 방 블록의 총 배팅 예정

	// Edge_Rect 베팅 표시
	private Vector2 m_vEdgeFrom;
	private Vector2 m_vEdgeTo;
	private int m_nEdgeIndex;
	/// <summary>
	/// Starting above 1 makes the first AnswerDirect call pick an edge at once.
	/// </summary>
	private float m_fEdgeFactor = 1.2f;


	void Awake()
	{
		this.m_poolChip = new GameObjectPool(this.pfChip, 10, this.gridBlockChip.transform);

		// The block number is the part of the object name after the first underscore, e.g. X_7
		// gives 7.
		m_nBlockNo = Convert.ToInt32(this.name.Split('_')[1]);

		UpdateMyBet();
		m_vMyChipOrigin = this.objBetRoot.transform.localPosition;

		m_vBlockChipOrigin = gridBlockChip.transform.InverseTransformPoint(0, 0, 0) * -1;
		this.objAnswer.SetActive(false);

		this.twPosChip.from = this.twPosChip.transform.localPosition;
		this.twPosChip.to = this.transform.InverseTransformPoint(LobbyManager.instance.transDelaerDummy.position);
	}

	void Update()
	{
		Update_Drag();

		if (objAnswer.activeSelf)
			AnswerDirect();
	}

	/// <summary>
	/// Slides the marker along the edges between the first four points of the edge collider. Each
	/// edge takes about 0.2 seconds because the factor grows by 5 per second, and the edge index
	/// wraps after 4.
	/// </summary>
	void AnswerDirect()
    {
		Vector2[] points = pcEdge.points;

		if (m_fEdgeFactor > 1.0f)
		{
			m_vEdgeFrom = points[m_nEdgeIndex];
			m_vEdgeTo = points[(m_nEdgeIndex + 1) % 4];
			
			m_nEdgeIndex++;
			m_nEdgeIndex = m_nEdgeIndex % 4;
			m_fEdgeFactor = 0.0f;
		}

		const float _FLOW_SPEED = 5.0f;
		m_fEdgeFactor += Time.deltaTime * _FLOW_SPEED;

		Vector2 vCur = m_vEdgeFrom * (1 - m_fEdgeFactor) + m_vEdgeTo * m_fEdgeFactor;
		objAnswer.transform.localPosition = vCur;
	}

    public void Answer(bool bShow)
	{
		this.objAnswer.SetActive(bShow);
	}

	/// <summary>
	/// The stored auto amount is sent again after fDelay only if the player holds enough chips, but
	/// the return value still reports the auto bet. For example, m_nAutoBet 300 with 200 chips
	/// sends nothing, leaves m_nBetting at 0 and returns true.
	/// </summary>
	public bool StageBetInit(bool bAutoBet, float fDelay)
	{
		BetClear();

		bool isAutoBetting = bAutoBet && m_nAutoBet > 0;
		m_nEdgeIndex = 0;
		objAnswer.SetActive(false);
		objBetRoot.SetActive(false);

		m_nBetting = 0;
		if (isAutoBetting)
		{
			if (m_nAutoBet <= DataManager.instance.pAsset.nChip)
			{
				StartCoroutine(coSendBet(m_nAutoBet, fDelay));
				m_nBetting = m_nAutoBet;
			}
		}
		else m_nBetting = 0;

		m_nMyBet = 0;
		UpdateMyBet();

		return isAutoBetting;
	}

	// 클리어
	public void Clean()
	{
		// A block showing the answer keeps its chips; the others fly theirs to the dealer and
		// reset 1.5 seconds later.
		if (!this.objAnswer.activeSelf)
		{
			this.twPosChip.PlayForward();

			CoroutineUtils.DelaySecondsRoutine(() =>
			{
				this.twPosChip.ResetToBeginning();
			}, 1.5f);
		}
	}

	public void CleanNow(bool bSendPack)
	{
		BetClear();
		m_nBetting = 0;

		// With bSendPack and a bet of its own, this sends -1, the same amount SendBetInit sends
		// when the stack is dragged away.
		if (m_nMyBet > 0 && bSendPack)
			WebSocketManager.instance.Request_BettingBlock(m_nBlockNo, -1, 1);

		m_nMyBet = 0;
		m_nAutoBet = 0;
		this.Answer(false);
	}

	private void BetClear()
    {
		this.m_poolChip.ClearAllInstance();
		this.sprShadow.gameObject.SetActive(false);

		m_nBlockBet = 0;
		m_nChipCnt = 0;
		this.objBetRoot.SetActive(false);
	}

	public void SendBetInit()
	{
		m_nBetting = 0;

		if (m_nMyBet > 0)
			StartCoroutine(coSendBet(-1));
	}

	public Vector3 GetCenterPos()
    {
		return transCenter.position;
    }

	#region 배팅
	public void OnClickPlus()
	{
		if (DataManager.instance.IS_GUEST) return;
		if (LobbyManager.instance.m_eStatus != PlayStatusType.S_Bet_User) return;

		if (LobbyManager.instance.m_nBetChipUnit > DataManager.instance.pAsset.nChip) return;
		// E.g. with a room maximum of 1000, 900 already sent and a unit of 200, the total would be
		// 1100, so only the limit message shows.
		if (m_nBetting + LobbyManager.instance.m_nBetChipUnit > DataManager.instance.pROOM.pInfo.nMaxBet)
		{
			MsgBox.instance.ShowStatusBar(string.Format("Limit {0}", DataManager.instance.pROOM.pInfo.nMaxBet), 3.0f);
			return;
		}

		// Counted before the request goes out, so quick clicks see the pending total.
		m_nBetting += LobbyManager.instance.m_nBetChipUnit;
		StartCoroutine(coSendBet(LobbyManager.instance.m_nBetChipUnit));
	}

	public void SetMyBet(double fMyBet)
	{
		m_nMyBet = (int)fMyBet;

		// The confirmed bet is also what StageBetInit repeats on the next auto bet.
		m_nAutoBet = m_nMyBet;

		UpdateMyBet();
	}

	private void UpdateMyBet()
	{
		this.objBetRoot.SetActive(m_nMyBet > 0);
		this.labelMyBet.text = m_nMyBet.ToString();
	}

	/// <summary>
	/// A repeat of the same total does nothing. A positive fAddBet stacks chips for szName.
	/// Otherwise a positive total hides szName's chips and repacks the rest, and a zero total
	/// clears everything.
	/// </summary>
	public void UpdateBlockBet(int nBlockBet, double fAddBet, string szName)
	{
		if (m_nBlockBet == nBlockBet) return;
		m_nBlockBet = nBlockBet;

		if (fAddBet > 0)
		{
			StackChips(fAddBet, szName);
		}
		else 
		{
			if (nBlockBet > 0)
			{
				m_nChipCnt = 0;
				var childList = this.gridBlockChip.GetChildList();
				foreach (var pTrans in childList)
				{
					// StackChip names chips Chip_{unit}_{name}, so the third part is the player
					// name.
					if (pTrans.name.Split('_')[2] == szName)
					{
						pTrans.gameObject.SetActive(false);
					}
					else
					{
						pTrans.GetComponent<UISprite>().depth = (int)(this.gridBlockChip.cellHeight * m_nChipCnt) + 10;
						pTrans.localPosition = new Vector3(m_nChipCnt % 2 == 0 ? 1 : -1, m_nChipCnt * 8, 0);
						m_nChipCnt++;
					}
				}

				UpdateShadow();
			}
			else
				this.BetClear();
		}
	}

	private void UpdateShadow()
	{
		this.sprShadow.gameObject.SetActive(m_nBlockBet > 0);
		// E.g. 4 chips give a height of 72.
		this.sprShadow.height = 52 + m_nChipCnt * 5;
	}

	/// <summary>
	/// This is static, so the 100 ms gap between stack sounds holds across all blocks together.
	/// </summary>
	private static DateTime m_dtSound;
	private void SoundChipStatck()
	{
		if ((DateTime.Now - m_dtSound).TotalMilliseconds > 100)
		{
			SoundManager.instance.PlayEffect(eSound.CHIP_STATCK);
			m_dtSound = DateTime.Now;
		}
	}

	private void StackChips(double fAddBet, string szName)
    {
		if (m_nBlockBet > 0 && fAddBet > 0)
			SoundChipStatck();

		// Splits the amount by decimal digit: digit i adds that many chips worth 10^i, and the
		// last allowed position takes whatever is left. With nMaxChipLen 3, 2315 gives five
		// 1-chips, one 10-chip and 23 chips of 100.
		List<int> pChipUnitList = new List<int>();
		int nChipMaxLen = DataManager.instance.pROOM.pInfo.nMaxChipLen;
		int nChipBet = (int)fAddBet;

		for (int i = 0; i < nChipMaxLen; ++i) 
		{
			int unitCount = i < nChipMaxLen - 1 ? nChipBet % 10 : nChipBet;
			for (int k = 0; k < unitCount; ++k)
				pChipUnitList.Add((int)Mathf.Pow(10, i));

			nChipBet /= 10;
		}

		foreach (int nUnit in pChipUnitList) this.StackChip(nUnit, szName);

		this.UpdateShadow();
	}

	private void StackChip(int nUnit, string szName)
    {
		GameObject pObj = this.m_poolChip.GetNextObject();
		pObj.name = string.Format("Chip_{0}_{1}", nUnit, szName);

		pObj.GetComponent<UISprite>().spriteName = string.Format("Chip_{0}", nUnit);
		pObj.GetComponent<UISprite>().depth = (int)(this.gridBlockChip.cellHeight * m_nChipCnt) + 10;
		pObj.transform.localPosition = new Vector3(m_nChipCnt % 2 == 0 ? 1 : -1, this.gridBlockChip.cellHeight * m_nChipCnt, 0);
		m_nChipCnt++;
    }

	/// <summary>
	/// The request is sent only after the flight finishes; amounts of zero or less, such as -1,
	/// skip the flight.
	/// </summary>
	IEnumerator coSendBet(int nAddBetChip, float fDelay = 0.0f)
    {
		yield return new WaitForSeconds(fDelay);

		if (nAddBetChip > 0)
		{
			// Aims at the top of the stack, one cell height per chip in the grid above the origin.
			float fChipHeight = this.gridBlockChip.cellHeight * this.gridBlockChip.GetChildList().Count;

			Vector3 vTargetPos = m_vBlockChipOrigin; 
			vTargetPos.y += fChipHeight;

			yield return StartCoroutine(EffectManager.instance.coBetting(LobbyManager.instance.transMyDummy.localPosition, vTargetPos, nAddBetChip));
		}

		WebSocketManager.instance.Request_BettingBlock(m_nBlockNo, nAddBetChip, 1);
	}

	public void ShowCount(int nCount)
    {
		this.labelCount.gameObject.SetActive(true);
		this.labelCount.text = nCount.ToString();
	}


	bool m_bDragging;
	Vector3 m_vPosDown;
    private void Update_Drag()
    {
		if (m_bDragging)
		{
			float distance = Vector3.Distance(m_vPosDown, Input.mousePosition);

			objBetRoot.transform.localPosition = m_vMyChipOrigin + (Input.mousePosition - m_vPosDown);
			// Opacity falls with drag distance and bottoms out at 0.1 from 63 pixels on; e.g. 35
			// pixels gives 0.5.
			objBetRoot.GetComponent<UISprite>().alpha = Mathf.Max(1.0f - distance / 70.0f, 0.1f);
        }
    }

    public void OnPressDown()
    {
		if (m_bDragging)
			return;

		if (LobbyManager.instance.m_eStatus != PlayStatusType.S_Bet_User) return;
		m_vPosDown = Input.mousePosition;
		m_bDragging = true;
	}

	public void OnPressUp()
    {
		if (!m_bDragging)
			return;

		float distance = Vector3.Distance(m_vPosDown, Input.mousePosition);
		m_bDragging = false;

		const float DELETED_DIS = 70.0f;
		if (distance > DELETED_DIS)
			SendBetInit();

		objBetRoot.transform.localPosition = m_vMyChipOrigin;
		objBetRoot.GetComponent<UISprite>().alpha = 1;
	}
	#endregion
}
