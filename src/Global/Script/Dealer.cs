/*
 * Drives one dealer character: it relays Animator parameters, switches props such as the bell,
 * emotion objects and hair, and steers the gaze through a shared look target owned by
 * DealerControl. SetParent links it to the controller, whose trigger table and dealer-change flag
 * gate most actions. PlayAni picks a weighted random element from that table and sets its triggers
 * and parameters. Animation events (OnEvent*) feed back into the same state, and OnEventChange
 * hands a dealer swap back to the controller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Dealer : MonoBehaviour 
{
	public PerfectLookAt		m_PerfectLookAt;
	public Transform			transLookDefault;
	public Transform			transEyeL;
	public GameObject[]			objHairs;
	public LottoBall			m_LottoBall;

	[HideInInspector]
    public Animator m_aniDealer;

    private TweenRotation m_twBody;
	private DealerControl		m_Control;
	private float				m_fBlendSpeedOrigin;
	private bool				m_bChangeIn;
	private TMPro.TextMeshPro	m_tmpShout;
	private float				m_fLookAt;

	[Serializable]
	public class cMain
	{
		public GameObject	objDoubleChance;
		public GameObject[]	objEmotions;

		public GameObject	objBell;
		public GameObject	objBellStick;
	}
	public cMain				m_Main = new cMain();
	private string				m_szTempShoutMsg = "";
	private string				m_szPlaySubAniName = "";

	// Life Cycle
	//==============================================
	private void Awake()
	{
		m_aniDealer = GetComponent<Animator>();
		m_twBody = GetComponent<TweenRotation>();

		// Cached so temporary looks (Show, Update, LookByUser, LookNormal) can restore the
		// original blend speed after Play_Bet changes it.
		m_fBlendSpeedOrigin = m_PerfectLookAt.m_LookAtBlendSpeed;
	}

	private void OnEnable()
	{
		ChangeHair();
	}

	public void Hide()
	{
		// Clears the stored shout text and sets L_Arm(L) to 3 before the object is deactivated.
		DoubleChance(string.Empty);

		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);

		// Deferred one frame after activation: clears any timed look, returns the gaze to the
		// controller's origin, squares the body and shows the bell stick instead of the bell.
		CoroutineUtils.OnNextFrameRoutine(() => 
		{   
			m_fLookAt = 0;
			if (m_Control != null)
			{
				LookAtOnLocal(m_Control.m_vLookOrigin, m_fBlendSpeedOrigin);
			}
            ResetRotateBody();
			OnEventBell(0);
		});
	}

	public void OnEventBell(int nValue)
	{
		if(null == m_Main.objBellStick)
		{
			return;
		}
		m_Main.objBell.SetActive(nValue > 0);
		// The bell and the bell stick are kept mutually exclusive, so exactly one is visible.
		m_Main.objBellStick.SetActive(!m_Main.objBell.activeSelf);
	}

	public void OnEventHand(float fValue)
	{
		m_aniDealer.SetFloat("Hand(N)", fValue);
	}

	public void OnEventDouble(int nValue)
	{
		if(null == m_Main.objDoubleChance)
		{
			return;
		}
        m_Main.objDoubleChance.SetActive(nValue > 0);

		// The TextMeshPro under the "Text" child is looked up lazily once and reused, and it
		// receives the message last stored by DoubleChance.
		if (null == m_tmpShout)
        {
            Transform pTrans = m_Main.objDoubleChance.transform.Find("Text");
            if (null != pTrans)
            {
                m_tmpShout = pTrans.GetComponent<TMPro.TextMeshPro>();
            }
		}

		if(null != m_tmpShout)
		{
			m_tmpShout.text = m_szTempShoutMsg;
		}
    }

	public void OnEventFacial(float fValue)
	{
        // Values below 100 pass straight through; otherwise the remainder picks a random value,
        // e.g. 105 gives Random.Range(0, 5), so 0 to 4.
        m_aniDealer.SetFloat("Facial(N)", fValue < 100 ? fValue : UnityEngine.Random.Range(0, (int)fValue % 100));
    }

	public void SetParent(DealerControl control)
	{
		m_Control = control;
		m_PerfectLookAt.EnablePerfectLookat(1, true);
	}

	public void Emotion(string str)
	{
		int nNo;
		// str is a 1-based number, so "1" selects objEmotions[0]; non-numeric or out-of-range
		// input does nothing.
		if(false == int.TryParse(str, out nNo))
		{
			return;
		}
		int nEmotionNo = nNo - 1;
		if(null == m_Main.objEmotions || nEmotionNo < 0 || nEmotionNo >= m_Main.objEmotions.Length)
		{
			return;
		}

		GameObject objEmotion = m_Main.objEmotions[nEmotionNo];
		if(null == objEmotion)
		{
			return;
		}
		objEmotion.SetActive(true);

		int nLayerId = m_aniDealer.GetLayerIndex("Emotion");
		m_aniDealer.SetLayerWeight(nLayerId, 1);

		m_aniDealer.SetTrigger(string.Format("Emotion_{0}", str));

		if(2 == nNo)
		{
			LobbyManager.instance.Emotion2Effect(true);
		}

		// After 5 seconds the emotion object is hidden and the Emotion layer weight drops back to
		// 0, undoing the lobby effect for emotion 2.
		CoroutineUtils.DelaySecondsRoutine(() => 
		{   
			objEmotion.SetActive(false);
			m_aniDealer.SetLayerWeight(nLayerId, 0);
			if(2 == nNo)
			{
				LobbyManager.instance.Emotion2Effect(false);
			}
        }, 5f);
	}

	public void SetRotateBody(int nBalance)
	{
		if(null == m_twBody)
		{
			return;
		}

		// Each turn starts from the last target angle, so consecutive calls tween smoothly from
		// wherever the previous one aimed.
		m_twBody.from.y = m_twBody.to.y;

		nBalance = Mathf.Clamp(nBalance, -10, 10);
		// Balance is clamped to ±10 and scaled by 3, so the target yaw stays within 150..210, e.g.
		// 4 gives 168.
		m_twBody.to.y = 180 - nBalance * 3;

		m_twBody.ResetToBeginning();
		m_twBody.PlayForward();
	}

	public void ResetRotateBody()
	{
		if(null == m_twBody)
		{
			return;
		}

		m_twBody.from.y = m_twBody.to.y;
		m_twBody.to.y = 180;

		m_twBody.ResetToBeginning();
		m_twBody.PlayForward();
	}

	public void DoubleChance(string szMsg)
	{
		if(null == m_aniDealer)
		{
			return;
		}
	
		m_szTempShoutMsg = szMsg;

		// A non-empty message sets L_Arm(L) to 2 unless a dealer change is running; an empty one
		// sets it to 3.
		if(szMsg != string.Empty)
		{
			if(false == m_Control.m_bChangeDealing)
			{
            	m_aniDealer.SetInteger("L_Arm(L)", 2);
			}
		}
		else
		{
			m_aniDealer.SetInteger("L_Arm(L)", 3);
		}
	}

	public void OnEventBall(int nValue)
	{
		m_LottoBall.gameObject.SetActive(nValue == 0);
	}

	public void Play_Bet(bool bLookAround)
	{
		PlayAni("Bet");

		if (bLookAround)
		{
			// After a random 0–4 s delay the dealer glances at a random offset from the default
			// look point for 1.5 s; Update then restores the origin.
			CoroutineUtils.DelaySecondsRoutine(() =>
			{
				Vector3 pPosition = transLookDefault.position;
				Vector3 pDirection = new Vector3(
					UnityEngine.Random.Range(-500, 500)
					, UnityEngine.Random.Range(-300, 300)
					, UnityEngine.Random.Range(-300, 300)
				);

				LookAtOnLocal(pPosition - pDirection, UnityEngine.Random.Range(2f, 4.5f), 1.5f);
			}
			, UnityEngine.Random.Range(0f, 4f));
		}
	}

	public void Play_Change(bool bChangeIn)
	{
		m_bChangeIn = bChangeIn;

		LookAtOff();
		ResetRotateBody();

		m_aniDealer.SetBool(m_bChangeIn ? "In_Start" : "Out_Start", true);

		// Only the incoming dealer re-picks its hair and re-enables the look-at; the outgoing one
		// keeps the look-at disabled.
		if(true == m_bChangeIn)
		{
			ChangeHair();
			m_PerfectLookAt.EnablePerfectLookat(1f, true);
		}
	}

    private int ChangeHair()
    {
        DateTime dt = DateTime.UtcNow;
        // The hair is chosen from the UTC hour, e.g. hour 5 with four hairs gives 15 % 4 = 3.
        int nHair = dt.Hour * 3 % objHairs.Length;
        for (int i = 0; i < objHairs.Length; i++)
        {
            objHairs[i].SetActive(i == nHair);
        }
        return nHair;
    }

	private void OnDisable()
	{
		// Rebinding resets the Animator so the dealer starts from default pose state the next time
		// it is shown.
		m_aniDealer.Rebind();
	}

	public void OnEventChange(int nValue)
	{
		if (null == m_Control)
		{
			return;
		}

		// Change events are ignored unless the controller is mid-swap: 1 plays the "Change" entry,
		// 2 clears the start bool set in Play_Change, and 3 lets the controller swap dealers.
		if (false == m_Control.m_bChangeDealing)
		{
			return;
		}

		if (nValue == 1)
		{
			PlayAni("Change");
			return;
		}
		else if (nValue == 2)
		{
			m_aniDealer.SetBool(m_bChangeIn ? "In_Start" : "Out_Start", false);
			return;
		}
		else if (3 == nValue)
		{
			m_Control.OnDealerChanged();
			return;
		}
	}

	private void Update()
	{
		Update_Eye();

		// m_fLookAt is a countdown set by LookAtOnLocal; when it drops below zero, the gaze
		// returns to the controller's origin.
		if (m_fLookAt > 0)
		{
			m_fLookAt -= Time.deltaTime;

			if (m_fLookAt < 0)
			{
				if (null != m_Control)
				{
					LookAtOnLocal(m_Control.m_vLookOrigin, m_fBlendSpeedOrigin);
				}
			}
		}
	}

	public void Update_Eye()
	{
		float fRotationX = transEyeL.localEulerAngles.x;
		if (fRotationX > 180)
		{
			fRotationX -= 360;
		}
		// The eye's pitch, mapped to -180..180, becomes a weight between 0 and 0.28, e.g. -15°
		// gives 0.28; layers 1 and 2 always sum to 0.8, so layer 2 gets 0.52.
		fRotationX = 0.28f - 0.01352657f * (fRotationX + 15f);
		fRotationX = Mathf.Clamp(fRotationX, 0, 0.28f);

		m_aniDealer.SetLayerWeight(1, fRotationX);
		m_aniDealer.SetLayerWeight(2, 0.8f - fRotationX);
	}

	public void LookByUser(Vector3 vPos)
	{
		LookAtOnLocal(vPos, m_fBlendSpeedOrigin, 3);
	}

	public void LookNormal(Vector3 vPos)
	{
		LookAtOnLocal(vPos, m_fBlendSpeedOrigin);
	}

	public void LookAtOnLocal(Vector3 vPos, float fSpeed, float fSec = 0f)
	{
		if (null == m_Control)
		{
			return;
		}

		// During a dealer change, look requests are dropped, so the look target stays where it
		// was.
		if(m_Control.m_bChangeDealing)
		{
			return;
		}

		if(fSec > 0f)
		{
			m_fLookAt = fSec;
		}
		m_PerfectLookAt.m_LookAtBlendSpeed = fSpeed;

		// The look target belongs to the controller and is shared by both dealers.
		m_Control.transLookTarget.localPosition = vPos;
	}

	public void LookAtOff()
	{
		m_PerfectLookAt.DisablePerfectLookat(1f, true);
	}

	public void PlayAni(string szTrigger)
	{
		if (null == m_Control)
		{
			return;
		}

		if (m_Control.m_mapTrigger.ContainsKey(szTrigger) == false)
		{
            return;
        }

		// The 0–99 roll is compared with the cumulative rates built in DealerControl.Awake, e.g.
		// rates 30 and 50 give totals 30 and 80, so a roll of 45 selects element 1 and a roll of
		// 90 selects none.
		int nRandom = UnityEngine.Random.Range(0, 100);
		DealerTrigger pTrigger = m_Control.m_mapTrigger[szTrigger];
		int nTriggerIndex = 0;
        for (; nTriggerIndex < pTrigger.pElements.Count; nTriggerIndex++)
        {
            if (nRandom < pTrigger.pElements[nTriggerIndex].m_nRateOrder)
            {
                break;
            }
        }

		if (nTriggerIndex < pTrigger.pElements.Count)
        {
			nTriggerIndex = Mathf.Min(nTriggerIndex, pTrigger.pElements.Count - 1);
            DealerTrigger.Element pElement = pTrigger.pElements[nTriggerIndex];

            if (pElement.m_szTriggerName == "Bet" && m_Control.m_bChangeDealing)
            {
                return;
            }

            if (pElement.m_szTriggerName != "")
            {
                if (pElement.m_szAniName != "")
                {
                    m_aniDealer.SetFloat(pElement.m_szAniName, pElement.m_fAniNum);
                }
                m_aniDealer.SetTrigger(pElement.m_szTriggerName);
            }

            // A different sub-animation now replaces the one playing, so the previous sub
            // parameter is reset to 0.
            if (m_szPlaySubAniName != "")
            {
                if (m_szPlaySubAniName != pElement.m_szAniNameSub)
                {
                    m_aniDealer.SetInteger(m_szPlaySubAniName, 0);
                }
            }

            if (pElement.m_bExistSub && false == m_Control.m_bDoubleChance)
            {
                // With probability m_nRateSub percent the sub parameter gets m_nAniNumSub, else 0.
                // It is applied after 0.5 s and only when the sub name changes.
                int nSub = pElement.m_nRateSub > UnityEngine.Random.Range(0, 100) ? pElement.m_nAniNumSub : 0;
                if (m_szPlaySubAniName != pElement.m_szAniNameSub)
                {
                    CoroutineUtils.DelaySecondsRoutine(() =>
					{   
						if(null != m_aniDealer)
						{
                        	m_aniDealer.SetInteger(pElement.m_szAniNameSub, nSub);
						}
                    }, 0.5f);
                }
            }

            if (pElement.m_szAniName == "Bell(N)")
            {
 				// Odd element indices mirror the bell's parent vertically, and layer 4 gets a
 				// random weight from 0.5 to 1.
 				m_Main.objBell.transform.parent.localScale = new Vector3(1f, nTriggerIndex % 2 == 1 ? -1f : 1f, 1f);
                m_aniDealer.SetLayerWeight(4, UnityEngine.Random.Range(0.5f, 1));
            }

            m_szPlaySubAniName = pElement.m_szAniNameSub;
        }
        else
        {
            // No element matched the roll, so any playing sub-animation is reset and forgotten.
            if (m_szPlaySubAniName != "")
            {
                m_aniDealer.SetInteger(m_szPlaySubAniName, 0);
            }

            m_szPlaySubAniName = "";
        }
	}
}
