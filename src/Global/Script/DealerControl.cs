/*
 * Coordinates two dealers, of which one works at a time, chosen from the UTC clock and the room
 * id. Awake links each dealer, records the look origin, and builds the trigger lookup with
 * cumulative rates that Dealer.PlayAni rolls against. Game events are forwarded to the working
 * dealer through m_Dealer. After each Bet, a schedule change starts a swap: both dealers play
 * change animations, and the outgoing dealer's animation event calls OnDealerChanged to flip
 * m_nWorker and clear m_bChangeDealing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DealerControl : MonoBehaviour
{
	public Dealer[]			m_Dealers;
	public Transform		transLookTarget;
	public GameObject[]		objDayTimes;
	public Camera			camera3D;
	public int				nLookAround;
	public Vector3			m_vLookOrigin { get; set; }
	public bool				m_bChangeDealing { get; set; }
	public bool 			m_bDoubleChance { get; set; }

	private bool			m_bWelcome;
	private int				m_nWorker;
	private Camera			m_mainCamera;

	public List<DealerTrigger> pTriggers = new List<DealerTrigger>();
	[NonSerialized]
    public Dictionary<string, DealerTrigger> m_mapTrigger = new Dictionary<string, DealerTrigger>();

	/// <summary>
	/// Depends on m_nWorker, so callers reach the new dealer as soon as OnDealerChanged flips the
	/// index.
	/// </summary>
	public Dealer m_Dealer
	{
		get { return m_Dealers[m_nWorker]; }
	}

	// Life Cycle
	//==============================================
	private void Awake()
	{
		foreach(Dealer dealer in m_Dealers)
		{
			dealer.SetParent(this);
		}

        m_vLookOrigin = transLookTarget.localPosition;

		m_bDoubleChance = false;
		m_bChangeDealing = false;

		foreach(DealerTrigger trigger in pTriggers)
        {
            // A later trigger with the same m_szName overwrites an earlier one.
            m_mapTrigger[trigger.m_szName] = trigger;

            int nRateOrder = 0;
            foreach (DealerTrigger.Element element in trigger.pElements)
            {
                // m_nRateOrder becomes the running total of rates, e.g. 30, 50, 20 give 30, 80,
                // 100.
                nRateOrder += element.m_nRate;
                element.m_nRateOrder = nRateOrder;
            }
        }

        Refresh();
		SetLookTargetRoot();
		SetWorkingDealer();
	}

	public void Refresh()
	{
		if(null != camera3D)
		{
			CoroutineUtils.DelaySecondsRoutine(() => 
			{   
				if(null == camera3D)
				{
					return;
				}
				// Applied 0.3 s later, and the camera is checked again because it can be destroyed
				// in between.
				camera3D.fieldOfView = Define.IS_LONG_PORTRAIT ? 10 : 11;
            }, 0.3f);	
		}
	}

	public void SetWorkingDealer()
	{
		m_nWorker = GetWorkingDealerIndex();
		
		// Indexing with 1 - m_nWorker requires exactly two dealers, with the working index 0 or 1.
		m_Dealers[1 - m_nWorker].Hide();
		m_Dealers[m_nWorker].Show();
		SetLookTargetRoot();
	}

	private void Update()
	{
		// Key-driven looking is only enabled 3 s after Welcome.
		if(false == m_bWelcome)
		{
			return;
		}
		Update_Key();
	}

	private void SetLookTargetRoot()
	{
		Vector3 vRoot = transLookTarget.parent.position;
		vRoot.y = m_Dealer.transLookDefault.position.y;
		transLookTarget.parent.position = vRoot;
	}

	private void Update_Key()
	{
		bool bAnyKeyDown = Input.anyKeyDown;
		if(true == bAnyKeyDown)
		{
			if(null == m_mainCamera)
			{
				m_mainCamera = Camera.main;
			}
			if(null != m_mainCamera)
			{
				Vector3 pos = m_mainCamera.ScreenToWorldPoint(Input.mousePosition);
				// The mouse's world position is taken relative to the dealer's default look point,
				// flattened, with the vertical offset divided by 3, then scaled by 400. LookByUser
				// holds that gaze for 3 s.
				pos -= m_Dealer.transLookDefault.position - transform.position;
				pos.z = 0f;
				pos.y /= 3f;
				m_Dealer.LookByUser(pos * 400);
			}
		}
	}

	public void Welcome()
	{
		PlayAni("WelCome");
		CoroutineUtils.DelaySecondsRoutine(() => 
		{   
			m_bWelcome = true;
        }, 3f);
	}

	public void Bell()
	{
		if(false == m_bChangeDealing)
		{
			PlayAni("Bell");
		}
	}

	public void Bet()
	{
		// nLookAround is a percentage chance, e.g. 30 makes a bet glance happen on about 30 of 100
		// bets.
		m_Dealer.Play_Bet(UnityEngine.Random.Range(0, 100) < nLookAround);
		tryChangeDealer();
	}

	public void Dice(bool bDouble)
	{
		m_bDoubleChance = bDouble;

		PlayAni("Dice");
	}

	public void Shout(string szMsg)
	{
		m_Dealer.DoubleChance(szMsg);
	}

	public void Emotion(string szMsg)
	{
		m_Dealer.Emotion(szMsg);
	}

	public void PlayAni(string szTrigger)
	{
		m_Dealer.PlayAni(szTrigger);
	}
 
	 public void ShowIntro(string szTrigger, Transform trans)
    {
        m_nWorker = GetWorkingDealerIndex();

		for(int i = 0; i < m_Dealers.Length; i++)
		{
			m_Dealers[i].gameObject.SetActive(m_nWorker == i);
		}

        // The dealer is positioned and animated on the next frame, after only the working dealer
        // has been activated.
        CoroutineUtils.OnNextFrameRoutine(() =>
        {
            m_Dealer.m_aniDealer.transform.localPosition = trans.localPosition;
            m_Dealer.m_aniDealer.transform.localRotation = trans.localRotation;
            m_Dealer.PlayAni(szTrigger);
        });
    }

    public void LottoLookAt(GameObject obj)
	{
		m_Dealer.m_PerfectLookAt.m_TargetObject = obj;
		m_Dealer.m_PerfectLookAt.EnablePerfectLookat(1.0f, true);
	}

	public void LottoPick(LottoBall pBall)
	{
		m_Dealer.m_LottoBall.CopyBall(pBall);
		m_Dealer.PlayAni("L_Pick");
		
        // After 1 s the look-at is pointed back at the shared target, which is moved to local
        // zero.
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            m_Dealer.m_PerfectLookAt.m_TargetObject = transLookTarget.gameObject;
			m_Dealer.LookNormal(new Vector3(0, 0, 0));
		}, 1f);
	}

	public void SetRotateBody(int nBalance)
	{
		if (false == m_bChangeDealing)
		{
			m_Dealer.SetRotateBody(nBalance);
		}
	}

	public void LookAtOff()
	{
		m_Dealer.LookAtOff();
	}

	public void SetDayTime(int nIndex)
	{
		for (int i = 0; i < objDayTimes.Length; i++)
		{
			// Only the given index is active; an out-of-range index turns all of them off.
			objDayTimes[i].SetActive(i == nIndex);
		}
	}

	private int GetWorkingDealerIndex()
	{
		DateTime dt = DateTime.UtcNow;
		// nDealer is 0 from minute 15 of hours with remainder 1 until minute 45 of the next hour;
		// it flips the result by room id, e.g. hour 4:20 with ROOM_ID 3 gives (3 - 0 + 2) % 2 = 1.
		int nDealer = ((dt.Hour % 3 == 1 && dt.Minute >= 15) || (dt.Hour % 3 == 2 && dt.Minute < 45)) ? 0 : 1;
		return (Global.instance.ROOM_ID - nDealer + 2) % 2;
	}

	private void tryChangeDealer()
	{
		if(GetWorkingDealerIndex() != m_nWorker)
		{
			ChangeDealer();
		}
	}

	private void ChangeDealer()
	{
		LobbyManager.instance.SlideTop(true);

		m_bChangeDealing = true;
		// The incoming dealer is activated now, and both change animations start a frame later;
		// the swap completes when OnEventChange(3) calls OnDealerChanged.
		m_Dealers[1 - m_nWorker].gameObject.SetActive(true);  // Prepair

		CoroutineUtils.OnNextFrameRoutine(() => 
		{   
			m_Dealers[1 - m_nWorker].Play_Change(true);
			m_Dealers[m_nWorker].Play_Change(false);
        });
	}

	public void OnDealerChanged()
	{
		m_Dealers[m_nWorker].Hide();

		m_nWorker = 1 - m_nWorker;

		m_Dealers[m_nWorker].Show();
		SetLookTargetRoot();

		m_bChangeDealing = false;

        LobbyManager.instance.SlideTop(false);
    }
}
