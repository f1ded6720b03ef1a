/*
 * Runs two timed broadcast shows on one panel: a four-ball lotto draw and a two-list ranking
 * board. The lotto path goes StartLottoShow, then SetBallChoice, then BallOut when the chosen ball
 * hits the gate. BallOut then calls SetBallChoice again until four balls are out, then shows the
 * results. Steps are chained with DelayLocal coroutines, which share m_nBallCount, m_nLastOutIndex
 * and m_fShowFinishTime. Both shows end through LobbyManager callbacks when the real-time deadline
 * passes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ShowPanel : MonoBehaviour
{
	[System.Serializable]
	public class cDealer
	{
		public Transform		transLotto;
		public Transform		transRanking;
		public DealerControl	m_DealerControl;
	}

	//- 로또 진행
	[System.Serializable]
	public class cLotto
	{
		public GameObject				objRoot;

		public DigitalPrize				m_Prize;
		public UILabel					labelRound;
		public UILabel					labelWinCount;

		public GameObject				objPaperRoot;
		public UITextList				tlPaper;
		public UISprite					sprBgHeight;

		public UIGrid					gridWinBall;
		public GameObject				pfWinBall;
		public Transform				transBallRoot;
		public UnityEngine.AreaEffector2D 		aeMachine;
		public GameObject				objLight;
	}

	//- 랭킹 진행
	[System.Serializable]
	public class cRanking
	{
		public GameObject		objRoot;
		public DigitalPrize 	m_Prize;
		public RankShower_List	[] ranklist;
	}

	public GameObject			objMyWin;

	private UIGrid				m_gridBall;

	/// <summary>
	/// Balls are keyed by BALL_NUMBER; Dictionary.Add throws if two child balls share a number.
	/// </summary>
	Dictionary<int, LottoBall>	m_mapBall = new Dictionary<int, LottoBall>();
	private pktLotto_Result		m_pResult;
	private int					m_nBallCount;
	private float				m_fShowFinishTime;
	private int[]				m_nWinNumbers;			// 전체 당첨번호

	/// <summary>
	/// Index of the last ball already handled in BallOut, so repeated collisions by the same ball
	/// are ignored.
	/// </summary>
	private int					m_nLastOutIndex = -1;

	private const int			WIN_BALL_COUNT = 4;

	// 랭킹 보드 띄우기
	private pktRanker[] 		m_pRanks_1;
	private pktRanker[] 		m_pRanks_2;

	[SerializeField]
	public cDealer				m_Dealer = new cDealer();
	[SerializeField]
	public cLotto				m_Lotto = new cLotto();
	[SerializeField]
	public cRanking				m_Ranking = new cRanking();

	private void Awake()
	{
		foreach (Transform pBall in m_Lotto.transBallRoot)
		{
			LottoBall ball = pBall.GetComponent<LottoBall>();
			if (ball == null)
				continue;

			ball.InitSet();

			m_mapBall.Add(ball.BALL_NUMBER, ball);
		}

		m_gridBall = m_Lotto.transBallRoot.GetComponent<UIGrid>();
	}

	private void OnEnable()
	{
		MonoSingleton<SoundManager>.instance.PlayBgm("Show");

	}

	private void OnDisable()
	{
		MonoSingleton<SoundManager>.instance.PlayBgm("Lobby");
	}


	/// <summary>
	/// Delayed actions run as coroutines on this component. StopAllCoroutines or deactivating the
	/// object cancels any still pending.
	/// </summary>
	private Coroutine DelayLocal(System.Action action, float delay)
	{
		return StartCoroutine(DelayLocalRoutine(action, delay));
	}

	IEnumerator DelayLocalRoutine(System.Action action, float delay)
	{
		yield return new WaitForSeconds(delay);
		action();
	}

	private void Update()
	{
		if( m_Lotto.objRoot.activeSelf )
		{
			// realtimeSinceStartup ignores Time.timeScale, so the deadline holds even if the game
			// is slowed or paused. This check runs only for the lotto show.
			if(m_fShowFinishTime-Time.realtimeSinceStartup <=0)
			{
				StopAllCoroutines();	//만일을 위해서
				MonoSingleton<LobbyManager>.instance.OnLottoFinished();
				this.gameObject.SetActive(false);
			}
		}
	}

	public void StartLottoShow(pktLotto_BroadAnnounce pkt)
	{
		MonoSingleton<LobbyManager>.instance.m_bLottoFinishing = false;

		gameObject.SetActive(true);
		m_Lotto.objRoot.SetActive(true);
		m_Ranking.objRoot.SetActive(false);
		objMyWin.SetActive(false);

		m_Dealer.m_DealerControl.ShowIntro("L_Intro", m_Dealer.transLotto);

		NGUITools.DestroyChildren( m_Lotto.gridWinBall.transform );

		foreach( KeyValuePair<int, LottoBall> tempBall in m_mapBall )
		{
			tempBall.Value.gameObject.SetActive(true);

			tempBall.Value.SetColor(pkt.nBallSet);
		}

		m_gridBall.Reposition();

		m_pResult				= pkt.pResult;

		m_Lotto.labelWinCount.gameObject.SetActive(false);
		m_Lotto.labelWinCount.text		= string.Empty;

		// m_nBallCount is reset before UpdatePaper runs, so its inner loop never reads
		// m_nWinNumbers, which is only refreshed further down.
		m_nBallCount			= 0;
		m_nLastOutIndex			= -1;

		UpdatePaper();

		// Only the last three digits of the round are shown, e.g. round 12345 shows "345".
		m_Lotto.labelRound.text		= ( pkt.pResult.nRound % 1000 ).ToString();
		m_Lotto.m_Prize.UpdateAmount(pkt.pResult.nTotalPrize);
		m_fShowFinishTime	= Time.realtimeSinceStartup+pkt.nSecShowTime;

		m_nWinNumbers = m_pResult.GetWInNumber();

		// The first ball is chosen 3.5 seconds after the intro starts.
		DelayLocal(()=>
		           {

						Machine(true);
						SetBallChoice();

					},3.5f);
	}

	/// <summary> 종이 현황 </summary>
	private void UpdatePaper()
	{
		m_Lotto.objPaperRoot.SetActive( MonoSingleton<DataManager>.instance.nLottosList.Count > 0 );

		// The background grows 36 per ticket, clamped to 5..30 tickets. For example, 2 tickets
		// give 110+36*5 = 290, and 40 tickets give 110+36*30 = 1190.
		m_Lotto.sprBgHeight.height = 110 + 36 * Mathf.Clamp( MonoSingleton<DataManager>.instance.nLottosList.Count, 5, 30 );

		m_Lotto.tlPaper.Clear();

		foreach( int[] ns in MonoSingleton<DataManager>.instance.nLottosList )
		{
			string szLine = "- ";

			for( int i=0 ; i<WIN_BALL_COUNT ; i++ )
			{
				bool bIsWin = false;

				// A ticket number is marked red if it matches any of the first m_nBallCount
				// winning numbers. The count rises when a ball is chosen, not when it leaves the
				// machine.
				for( int j=0 ; j<m_nBallCount ; j++ )
				{
					if( ns[i] == m_nWinNumbers[j] )
					{
						bIsWin = true;
					}
				}

				// Each number is printed as two digits inside an NGUI color tag, e.g. 7 becomes
				// "[ff0000]07[-] " when it is a win.
				szLine += string.Format( "{1}{0:00}[-] ", ns[i], bIsWin == true ? "[ff0000]" : "[ffffff]" );
			}

			m_Lotto.tlPaper.Add(szLine);
		}

		m_Lotto.tlPaper.scrollValue = 0;
	}

	private void Machine(bool bOn)
	{
		// Light
		m_Lotto.aeMachine.enabled			= bOn;
		m_Lotto.objLight.SetActive(bOn);

		if( bOn )
		{
			TweenScale[] arrTS = m_Lotto.objLight.transform.GetComponentsInChildren<TweenScale>();
			foreach( TweenScale ts in arrTS )
			{
				ts.ResetToBeginning();
				ts.PlayForward();
			}
		}
	}

	/// <summary> 다이얼로그와 볼을 활성화 시킴</summary>
	private void SetBallChoice()
	{
		// Guard against a fifth call; the chain in BallOut stops choosing after WIN_BALL_COUNT
		// balls.
		if( m_nBallCount >= WIN_BALL_COUNT )
		{
			Debug.LogWarningFormat("# Set Ball Error : {0} ", string.Join(", ", m_nWinNumbers));
			return;
		}

		GameObject ball = m_mapBall[ m_nWinNumbers[m_nBallCount] ].gameObject;
		// Only the chosen ball is moved to the "Gate" layer, so only it can pass the gate collider
		// that leads to BallOut.
		ball.layer = LayerMask.NameToLayer("Gate");

		DelayLocal(()=>{

		 //- 딜러 볼 보여주기 연출 1.3
			m_Dealer.m_DealerControl.LottoLookAt(ball);

		},1f);
		// The count rises now, so BallOut's m_nBallCount - 1 refers to the ball just chosen.
		m_nBallCount ++;
	}

	/// <summary> 공이 컬라이더에 충돌처리시 호출 </summary>
	public void BallOut(Collider2D other)
	{
		other.gameObject.layer			= LayerMask.NameToLayer("Ball");	//- 게이트 벗어남 (일반 공 레이어로 바꾸어줌)

		LottoBall pWinball				= other.gameObject.GetComponent<LottoBall>();
		// Index of the ball chosen last; -1 before any choice.
		int nCurrentOutNumber			= m_nBallCount - 1;
		
		if( pWinball == null || 
		   nCurrentOutNumber < 0 || nCurrentOutNumber >= WIN_BALL_COUNT || 
		   nCurrentOutNumber == m_nLastOutIndex || pWinball.BALL_NUMBER != m_nWinNumbers[nCurrentOutNumber] )
		{
			return;
		}

		// Recording the index first makes any later collision for the same choice return early.
		m_nLastOutIndex					= nCurrentOutNumber;

		//- 딜러 볼 보여주기 연출 1.6 0.8s
		m_Dealer.m_DealerControl.LottoPick(pWinball);

		// 0.8s
		DelayLocal(()=>{

			GameObject goBall = pWinball.gameObject;
			goBall.SetActive(false);

		},0.8f);

		// 1.5s
		DelayLocal(()=>{

			GameObject obj = NGUITools.AddChild(m_Lotto.gridWinBall.gameObject, m_Lotto.pfWinBall);
			obj.GetComponent<LottoBall>().CopyBall(pWinball);
			m_Lotto.gridWinBall.Reposition();	//- 0.0625s

			//- 0.0625s
			UpdatePaper();

		},1.5f);

		// The next ball is chosen 2 seconds after this one leaves, and the final ball instead
		// schedules the results sequence.
		if( m_nBallCount < WIN_BALL_COUNT )
		{	
			//- 일정 시간 이후 다음 공 선택
			DelayLocal(()=>{

				SetBallChoice();

			},2f);
		}
		else
		{

			//- 특정 시간 이후 당첨 정보를 표시한다. 
			DelayLocal(()=>{
				               m_Lotto.labelWinCount.gameObject.SetActive(true);

				// Prize amounts are right-aligned to width 6 and win counts to width 2.
				m_Lotto.labelWinCount.text = string.Format("No.1 {0,6} x {1,2}\nNo.2 {2,6} x {3,2}" ,m_pResult.nPrize_1, m_pResult.nWinCnt_1,m_pResult.nPrize_2, m_pResult.nWinCnt_2 );

				tryMyWin();

			},1.5f);

			DelayLocal(()=>
			           {
				Machine(false);											//- 기계 비활성화

			},2f);

			DelayLocal(()=>
			           {
								
				MonoSingleton<LobbyManager>.instance.OnLottoFinished();// 종료 패킷 대기

			},Mathf.Max(m_fShowFinishTime - Time.realtimeSinceStartup - 1f , 5f));

			if( m_fShowFinishTime - Time.realtimeSinceStartup <= 3f )
			{
				Debug.LogWarningFormat( "# Lotto Finish : {0:0.00}", m_fShowFinishTime - Time.realtimeSinceStartup );
			}
		}
	}

	private void tryMyWin() 
	{
		// 내 당첨로또 검색.
		foreach( int[] ns in MonoSingleton<DataManager>.instance.nLottosList )
		{
			// A ticket counts as a win with at least 3 numbers in common; Intersect drops
			// duplicates before counting.
			if( ns.Intersect(m_nWinNumbers).Count() >= WIN_BALL_COUNT-1 )
			{
				objMyWin.SetActive(true);
				break;
			}
		}

		// 내 로또 가지고 있을때만.
		if( MonoSingleton<DataManager>.instance.nLottosList.Count > 0 )
		{
			m_Dealer.m_DealerControl.PlayAni( ( objMyWin.activeSelf == true) ?  "L_Result(W)" : "L_Result(L)" );
		}
	}

	public void StartRankingShow(pktRanker_BroadAnnounce pkt)
	{
		gameObject.SetActive(true);
		m_Lotto.objRoot.SetActive(false);
		m_Ranking.objRoot.SetActive(true);
		objMyWin.SetActive(false);

		m_Dealer.m_DealerControl.ShowIntro("R_Intro", m_Dealer.transRanking);
		m_Dealer.m_DealerControl.LookAtOff();

		// The ranking deadline is one second shorter than the broadcast time.
		m_fShowFinishTime = Time.realtimeSinceStartup + (pkt.nSecShowTime-1);

		m_Ranking.m_Prize.UpdateAmount(pkt.nTotalPrize);

		m_pRanks_1 = pkt.pRankers_1;
		m_pRanks_2 = pkt.pRankers_2;

		UpdateList ();

		// 자동 종료
		DelayLocal(()=>{
			
			MonoSingleton<LobbyManager>.instance.OnRankerShowFinished();
			gameObject.SetActive(false);

		}, m_fShowFinishTime - Time.realtimeSinceStartup);
	}

	private void UpdateList()
	{
		gameObject.SetActive(true);

		m_Ranking.ranklist[0].UpdateList_Ranker(m_pRanks_1, 1);
		m_Ranking.ranklist[1].UpdateList_Ranker(m_pRanks_2, 2);

		// The player has won if their nickname appears in either ranking list.
		bool bWin = m_pRanks_1.Any(n => n.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME) || m_pRanks_2.Any(n => n.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME);

		DelayLocal(()=>
		{
			// 내 랭킹 정보가 있으면 내 이름 보여주기.
			objMyWin.SetActive(bWin);
			m_Dealer.m_DealerControl.PlayAni( bWin ?  "R_Result(W)" : "R_Result(L)" );

		},3);
	}
}
