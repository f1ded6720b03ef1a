/*
 * Keeps app-wide services in one singleton: the Escape-key exit gesture, forced process
 * termination on quit, reconnect retries while the disconnect overlay is shown, the login handoff
 * into the login or lobby scene, scene switching behind a two-panel loading slide, and an
 * admin-only FPS readout. Update drives most of it each frame. It handles Escape, calls
 * Update_Reconnect only while objDisconnect is active and the user is not kicked out, and ticks
 * the remote-pass timeout that LoginOk arms. ShowDisConnected must be called with true when the
 * connection drops and with false on recovery, because it owns the give-up clock that
 * Update_Reconnect reads.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CommonManager : MonoSingleton<CommonManager>
{
	public QrEncodePanel m_QrPanel;

	public GameObject objExpiredWebGL;

	/// <summary>
	/// Escape presses counted within the current one-second window; DoubleClick resets it to zero,
	/// and Update exits once it reaches two.
	/// </summary>
	int m_nClickCount;

	[Serializable]
	public class cAdmin
	{
		public GameObject objRoot;
		public UILabel labelLog;
		public UILabel[] labelAdminLogs;
	}
	public cAdmin m_Admin = new cAdmin();

	/// <summary>
	/// Writes str into one of the admin log labels, where nLine is 1-based: nLine 1 writes
	/// labelAdminLogs[0]. Nothing happens outside admin mode, when the array is null, or when nLine
	/// is 0 or past the end of the array.
	/// </summary>
	public void AdminLog(int nLine, string str)
	{
		if (MonoSingleton<Global>.instance.IS_ADMIN_MODE && m_Admin.labelAdminLogs != null && nLine - 1 >= 0 && nLine - 1 < m_Admin.labelAdminLogs.Length)
			m_Admin.labelAdminLogs[nLine - 1].text = str;
	}

	/// <summary>
	/// Appends to the single log label with a \n\r separator and, unlike the indexed overload, does
	/// not check admin mode.
	/// </summary>
	public void AdminLog(string str)
	{
		m_Admin.labelLog.text += str + "\n\r";
	}

#region Process

	[DllImport("kernel32.dll")]
	static extern IntPtr GetCurrentProcess();

	[DllImport("kernel32.dll")]
	static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);

	/// <summary>
	/// Awake_Reconnect pushes the retry mark 10 seconds past startup, so together with the 5-second
	/// gap in Update_Reconnect no automatic reconnect fires before about 15 seconds of real time.
	/// </summary>
	void Awake()
	{
		Awake_Reconnect();
	}

	void Start()
	{
		objDisconnect.SetActive(false);

		UpdateAdminMode();
	}

	/// <summary>
	/// Schedules Exit after fDelay seconds through CoroutineUtils.DelaySecondsRoutine; because Exit
	/// goes through Application.Quit, the quit hooks below still run.
	/// </summary>
	public void DelayExit(float fDelay)
	{
		CoroutineUtils.DelaySecondsRoutine(delegate() {
			Exit();
		}, fDelay);
	}

	/// <summary>
	/// 즉시 프로세스를 강제 종료합니다.
	/// </summary>
	public void ExitImmediate()
	{
		TerminateProcess(GetCurrentProcess(), 0);
	}

	/// <summary>
	/// Runs before the first scene loads. Removing the handler before adding it keeps exactly one
	/// subscription even if this method runs more than once.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void RegisterForceQuit()
	{
		Application.wantsToQuit -= ForceTerminateOnQuit;
		Application.wantsToQuit += ForceTerminateOnQuit;
	}

	/// <summary>
	/// On a Windows player the process is killed at once, so nothing after this point runs; on
	/// other platforms it returns true, which lets Unity go on with the quit.
	/// </summary>
	static bool ForceTerminateOnQuit()
	{
		if (Application.platform == RuntimePlatform.WindowsPlayer)
			TerminateProcess(GetCurrentProcess(), 0);
		return true;
	}

	/// <summary>
	/// Kills the process as the last step of quitting; any exception from the native call, such as
	/// kernel32 not being present off Windows, is swallowed so quitting still completes.
	/// </summary>
	void OnApplicationQuit()
	{
		try { TerminateProcess(GetCurrentProcess(), 0); } catch { }
	}

	public void Exit()
	{
		Application.Quit();
	}

	void Update () 
	{
		// Escape is handled in priority order. An open QR panel is closed first, then the lobby
		// gets a chance to consume the press through DoEscape, and only if neither applies does
		// the press count toward the double-press exit.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (m_QrPanel.objUiRoot.activeSelf)
			{
				m_QrPanel.objUiRoot.SetActive(false);
			}
			else if (IS_LOBBY_SCENE && MonoSingleton<LobbyManager>.instance.DoEscape())
			{
			}
			else
			{
				m_nClickCount++;
				// The one-second reset is started only by the first press in a window. A press at
				// 0.8 s after the first one exits; a press at 1.2 s comes after the reset and
				// starts a new count.
				if (!IsInvoking("DoubleClick"))
					Invoke("DoubleClick", 1f);
			}
		}

		// Checked outside the key branch so the exit happens in the same frame as the second
		// press.
		if (m_nClickCount >= 2)
		{
			CancelInvoke("DoubleClick");
			Exit();
		}

		// Reconnect attempts run only while the disconnect overlay is visible and the user has not
		// been kicked out.
		if (!MonoSingleton<Global>.instance.IS_KICKOUT && objDisconnect.activeSelf)
			Update_Reconnect();

		Update_RemotePass();
	}

	void DoubleClick()
	{
		m_nClickCount = 0;
	}

#endregion

    /// <summary>
    /// Shows the admin root to match IS_ADMIN_MODE and restarts the FPS sampler. The coroutine is
    /// started and stopped by its string name, which StopCoroutine(string) needs to find it; a copy
    /// started any other way would not be stopped here.
    /// </summary>
    public void UpdateAdminMode()
    {
		m_Admin.objRoot.SetActive(MonoSingleton<Global>.instance.IS_ADMIN_MODE);
		StopCoroutine("coSystemInfo");
		if (MonoSingleton<Global>.instance.IS_ADMIN_MODE)
			StartCoroutine("coSystemInfo");
    }

#region Reconnect
	public GameObject objDisconnect;
	public float m_fReconnectTime;
	/// <summary>
	/// Real time at which the current outage began, or -1 when connected; only ShowDisConnected
	/// sets and clears it.
	/// </summary>
	float m_fDisconnectStartTime = -1f;
	const float RECONNECT_GIVEUP_SEC = 600f;
	bool m_bReconnectGaveUp;

	void Awake_Reconnect()
	{
		m_fReconnectTime = Time.realtimeSinceStartup + 10f;
	}

	/// <summary>
	/// Does nothing while connected or while running against the emulated server. Otherwise it
	/// fires one connection attempt whenever more than 5 seconds have passed since
	/// m_fReconnectTime. Because Connect moves that mark 5 seconds ahead, attempts land about every
	/// 10 seconds: an attempt at t=100 sets the mark to 105, so the next one fires after t=110.
	/// </summary>
	void Update_Reconnect()
	{
		if (MonoSingleton<WebSocketManager>.instance.IS_CONNECT || MonoSingleton<Global>.instance.IS_EMUL_SERVER)
			return ;

		// Max retry 후에는 더 이상 재접속 시도하지 않음 (사용자 확인 버튼으로 종료)
		if (m_bReconnectGaveUp)
			return;

		// 최대 10분 경과 시 재시도 포기 → 팝업만 표시
		if (m_fDisconnectStartTime >= 0f && Time.realtimeSinceStartup - m_fDisconnectStartTime > RECONNECT_GIVEUP_SEC)
		{
			// The give-up flag stays set until ShowDisConnected(false), so the dialog is raised
			// once per outage and its confirm callback quits the app.
			m_bReconnectGaveUp = true;
			MonoSingleton<MsgBox>.instance.Admin_DialogOk("Please reconnect", delegate(bool bSuccess)
			{
				Exit();
			});
			return;
		}

		if (Time.realtimeSinceStartup - m_fReconnectTime > 5f)
		{
			m_fReconnectTime = Time.realtimeSinceStartup;
				Connect(10);
		}
	}
	/// <summary>
	/// Starts a connection attempt tagged with nFrom and moves the retry mark 5 seconds ahead, so a
	/// manual call also delays the next automatic retry. LoginOk treats a CONNECT_FROM of 10 or
	/// more as a reconnect, and 10 is the value Update_Reconnect passes.
	/// </summary>
	public void Connect(int nFrom)
	{
		m_fReconnectTime = Time.realtimeSinceStartup + 5f;
		MonoSingleton<WebSocketManager>.instance.ConnectServer(nFrom);
	}

	/// <summary>
	/// Only the first true call of an outage records its start time, so repeated true calls do not
	/// extend the 600-second window; false ends the outage and re-enables retrying. The overlay
	/// stays hidden while kicked out, even when bShow is true.
	/// </summary>
	public void ShowDisConnected(bool bShow)
	{
		if (bShow)
		{
			if (m_fDisconnectStartTime < 0f)
				m_fDisconnectStartTime = Time.realtimeSinceStartup;
		}
		else
		{
			m_fDisconnectStartTime = -1f;
			m_bReconnectGaveUp = false;
		}

		objDisconnect.SetActive(!MonoSingleton<Global>.instance.IS_KICKOUT && bShow);
	}
#endregion

#region LoginOk
	bool m_bLoginOkPending;

	/// <summary>
	/// Waits, via CoroutineUtils.WhenTrueRoutine, until IS_INIT_REMOTE_PASS becomes true and then
	/// routes the user by active scene. It also arms the 5-second remote-pass timeout through
	/// m_fTimer. If the flag stays false that long, Update_RemotePass shows the failure dialog.
	/// </summary>
	public void LoginOk()
	{
		// Reentrancy 방지: 대기 루틴 중복 시작 차단
		if (m_bLoginOkPending)
			return;
		m_bLoginOkPending = true;

		CoroutineUtils.WhenTrueRoutine(
			() => { return MonoSingleton<Global>.instance.IS_INIT_REMOTE_PASS; },
			delegate ()
		{
			// The pending flag is cleared before anything else, so a later LoginOk can start a new
			// wait even when this one returns early on a full server.
			m_bLoginOkPending = false;
			ShowDisConnected(false);

			// Rejoin(10) 경로에서 최초 Patcher 버전 체크는 skip 되어 있으므로 여기서 수행
			if (MonoSingleton<WebSocketManager>.instance.CONNECT_FROM >= 10
				&& Patcher.instance != null)
			{
				Patcher.instance.RecheckRemoteVersion();
			}

			if (IS_LOGIN_SCENE)
				MonoSingleton<LoginManager>.instance.LoginOk();
			else if (IS_LOBBY_SCENE)
			{
					// GetLoginRoomNo returns -1 when no room passes its IsEmpty check; the user is
					// then told the server is full, and the app quits on confirm instead of
					// entering a room.
					int nRoomNo = MonoSingleton<DataManager>.instance.GetLoginRoomNo();
					if (nRoomNo == -1)
					{
						MonoSingleton<MsgBox>.instance.Admin_DialogOk("Full User", delegate(bool bSuccess)
						{
							MonoSingleton<CommonManager>.instance.Exit();
						});
						return ;
					}
					else
						MonoSingleton<Global>.instance.ROOM_ID = nRoomNo;

					MonoSingleton<LobbyManager>.instance.GotoRoom();
			}
		}
		);
		m_fTimer = 5f;
	}

	/// <summary>
	/// Remote-pass countdown in seconds; the huge initial value keeps it from firing before LoginOk
	/// sets it to 5.
	/// </summary>
	float m_fTimer = 1000000f;
	/// <summary>
	/// Counts down only while the remote pass is not initialised and no inspection is running. Once
	/// below zero it resets to the huge value before showing the failure dialog, so the dialog
	/// appears once and quitting follows its confirmation.
	/// </summary>
	void Update_RemotePass()
	{
		if (MonoSingleton<Global>.instance.IS_INIT_REMOTE_PASS)
			return ;

		if (MonoSingleton<Global>.instance.IS_UNDER_INSPECTION)
			return ;

		m_fTimer -= Time.deltaTime;
		if (m_fTimer < 0f)
		{
            m_fTimer = 1000000f;
            MonoSingleton<MsgBox>.instance.Admin_DialogOk("Remote Fail", delegate (bool bSuccess)
			{
				Exit();
			});
		}
	}
#endregion

#region SCENE

    /// <summary>
    /// Tracked apart from the active scene. Only ChangeScene and the string overload of
    /// coLoadingSlide update these fields, so IsFromLogin and IsFromSelfScene reflect only changes
    /// made through this class. IsFromSelfScene is true only before the first such change, while
    /// strScenePrev is still null.
    /// </summary>
    string strSceneCur = "Login";
    string strScenePrev = null;

    public bool IS_LOGIN_SCENE
    {
        get { return SceneManager.GetActiveScene().name == "Login"; }
    }

    public bool IS_LOBBY_SCENE
    {
        get { return SceneManager.GetActiveScene().name == "Lobby"; }
    }

    public bool IsFromLogin
    {
        get { return strScenePrev == "Login"; }
    }

	public bool IsFromSelfScene
	{
		get { return strScenePrev == null; }
	}

    public string GetSceneName()
    {
        return SceneManager.GetActiveScene().name;
    }

	public void GotoLogin(bool bLogin)
	{
		MonoSingleton<DataManager>.instance.IS_GUEST = !bLogin;
		ChangeScene("Login");
	}

    /// <summary>
    /// LoadScene completes the switch on a later frame, so the name fields are already updated when
    /// the new scene's objects start.
    /// </summary>
    public void ChangeScene(string strScene)
    {
        SceneManager.LoadScene(strScene);
        strScenePrev = strSceneCur;
        strSceneCur = strScene;
    }
#endregion

#region LOADING SLIDE
    /// <summary>
    /// Restarts the plain slide; because coSlide is started by name, StopCoroutine(string) cancels
    /// a running one first.
    /// </summary>
    public void ChangeSlide()
    {
        StopCoroutine("coSlide");
        StartCoroutine("coSlide");
    }

    Coroutine m_coRoomSlide;
    /// <summary>
    /// Only the latest room transition runs: a previous one is stopped through its stored handle
    /// before the new one starts.
    /// </summary>
    public void ChangeRoomSlide(int nRoomNo)
    {
        if (m_coRoomSlide != null) StopCoroutine(m_coRoomSlide);
        m_coRoomSlide = StartCoroutine(coLoadingSlide(nRoomNo));
    }

    private const float UPDATE_INTERVAL = 1.0f;

    [Serializable]
    public class cLoadingSlide
    {
        public GameObject objRoot;
        public TweenPosition twLeft;
        public TweenPosition twRight;
    }
    public cLoadingSlide m_LoadingSlide = new cLoadingSlide();

	/// <summary>
	/// Room switch under the loading panels, about 1.1 seconds in total. It waits 0.5 s for the
	/// panels to close, exits the room, waits 0.1 s with ROOM_ID at -1, sets the new ROOM_ID and
	/// enters the room, then waits 0.5 s before the panels open.
	/// </summary>
	IEnumerator coLoadingSlide(int nRoomNo)
	{
        LoadingStart();

		yield return new WaitForSeconds(0.5f);
		MonoSingleton<LobbyManager>.instance.RoomInOut(true, true);

        MonoSingleton<Global>.instance.ROOM_ID = -1;		// 2번 연속으로 Room에 들어가면 첫번째 폴링이 UpdateRoom에서 잘못 처리하므로 이전 RoomNo 초기화 후 연결
        yield return new WaitForSeconds(0.1f);
		MonoSingleton<Global>.instance.ROOM_ID = nRoomNo;

        MonoSingleton<LobbyManager>.instance.RoomInOut(false, false);
		yield return new WaitForSeconds(0.5f);

		LoadingEnd();
	}

    /// <summary>
    /// Scene switch behind the closed panels. Activation is held back, and Unity's load progress
    /// stops at 0.9 in that state, so the loop exits at 0.9 rather than waiting for isDone. The
    /// following wait pads the load to at least half a second: a 0.2 s load waits 0.3 s more, and a
    /// load over 0.5 s gives a negative wait that ends on the next frame.
    /// </summary>
    IEnumerator coLoadingSlide(string strScene)
    {
        LoadingStart();

        yield return new WaitForSeconds(m_LoadingSlide.twLeft.duration);

        DateTime dt = DateTime.Now;
        AsyncOperation async = SceneManager.LoadSceneAsync(strScene);
        async.allowSceneActivation = false;

        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
                break;

            yield return null;
        }
        TimeSpan mill = DateTime.Now - dt;

        yield return new WaitForSeconds(0.5f - (float)mill.TotalSeconds);
        
        async.allowSceneActivation = true;
        strScenePrev = strSceneCur;
        strSceneCur = strScene;

        yield return new WaitForSeconds(0.1f);
        LoadingEnd();

        yield return new WaitForSeconds(m_LoadingSlide.twLeft.duration);
    }

    IEnumerator coSlide()
    {
        LoadingStart();
        yield return new WaitForSeconds(m_LoadingSlide.twLeft.duration);
        yield return new WaitForSeconds(1.0f);
        LoadingEnd();
    }

    /// <summary>
    /// Closes the two panels: the left one tweens from x -960 to 1 and the right one from 960 to
    /// -1, so they meet at the centre. Resetting before setting from and to restarts a tween even
    /// if it is already playing.
    /// </summary>
    void LoadingStart()
    {
        m_LoadingSlide.twLeft.ResetToBeginning();
        m_LoadingSlide.twLeft.from = new Vector3(-960f, 0f, 0f);
        m_LoadingSlide.twLeft.to = new Vector3(1f, 0f, 0f);
        m_LoadingSlide.twLeft.PlayForward();

        m_LoadingSlide.twRight.ResetToBeginning();
        m_LoadingSlide.twRight.from = new Vector3(960f, 0f, 0f);
        m_LoadingSlide.twRight.to = new Vector3(-1f, 0f, 0f);
        m_LoadingSlide.twRight.PlayForward();
    }

    /// <summary>
    /// Runs the LoadingStart motion in reverse, sending the panels back out to x -960 and 960.
    /// </summary>
    void LoadingEnd()
    {
        m_LoadingSlide.twLeft.ResetToBeginning();
        m_LoadingSlide.twLeft.from = new Vector3(1f, 0f, 0f);
        m_LoadingSlide.twLeft.to = new Vector3(-960f, 0f, 0f);
        m_LoadingSlide.twLeft.PlayForward();

        m_LoadingSlide.twRight.ResetToBeginning();
        m_LoadingSlide.twRight.from = new Vector3(-1f, 0f, 0f);
        m_LoadingSlide.twRight.to = new Vector3(960f, 0f, 0f);
        m_LoadingSlide.twRight.PlayForward();
    }
#endregion

#region SYSTEM

	[Serializable]
	public class cSystem
	{
		public GameObject objRoot;
		public UILabel labelFps;
		public UILabel labelMemory;
	}
	public cSystem m_System = new cSystem();
	/// <summary>
	/// Frames per second from the last one-second sample of coSystemInfo; it keeps its last value
	/// after admin mode ends.
	/// </summary>
	public int FramesPerSec { get; protected set; }

	/// <summary>
	/// Samples frame count and real time around a one-second wait and divides one by the other.
	/// Real time is used because WaitForSeconds follows scaled time. For example, 58 frames in 1.02
	/// s gives 56.86, which rounds to 57 and shows white; below 30 shows yellow and below 10 red.
	/// The loop ends and hides the panel once admin mode turns off.
	/// </summary>
	IEnumerator coSystemInfo()
	{
		m_System.objRoot.SetActive(true);
		while (MonoSingleton<Global>.instance.IS_ADMIN_MODE)
		{
			int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;

			yield return new WaitForSeconds(UPDATE_INTERVAL);

			float deltaTime = Time.realtimeSinceStartup - lastTime;
			int deltaFrames = Time.frameCount - lastFrameCount;

			FramesPerSec = Mathf.RoundToInt(deltaFrames / deltaTime);
			m_System.labelFps.text = FramesPerSec.ToString() + " fps";
			if (FramesPerSec < 10)
				m_System.labelFps.color = Color.red;
			else if (FramesPerSec < 30)
				m_System.labelFps.color = Color.yellow;
			else
				m_System.labelFps.color = Color.white;

			m_System.labelMemory.text = "-";
		}
		m_System.objRoot.SetActive(false);
	}
#endregion

	public static bool IsAppInstalled(string bundleID)
	{
		return false;
	}

	/// <summary>
	/// Android-only restart. It builds the launch intent for this app's own package, wraps it in a
	/// PendingIntent and sets an alarm one second after the current wall-clock time. It then
	/// finishes the activity and kills this process, so the alarm starts the app anew.
	/// </summary>
	public void RunSelfApp()
	{
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject intent = currentActivity.Call<AndroidJavaObject>("getPackageManager").Call<AndroidJavaObject>("getLaunchIntentForPackage", Application.identifier);
			int FLAG_ACTIVITY_CLEAR_TOP = 0x20000000;
			intent.Call<AndroidJavaObject>("setFlags", FLAG_ACTIVITY_CLEAR_TOP);

			AndroidJavaObject pendingIntent = new AndroidJavaClass("android.app.PendingIntent").CallStatic<AndroidJavaObject>("getActivity", currentActivity, 0, intent, 0x08000000);
			AndroidJavaObject alarmManager = currentActivity.Call<AndroidJavaObject>("getSystemService", "alarm");
			long millis = new AndroidJavaClass("java.lang.System").CallStatic<long>("currentTimeMillis");
			alarmManager.Call("set", 1, millis + 1000, pendingIntent);

			Debug.LogError("alarm_manager set time " + (millis + 1000));

			currentActivity.Call("finish");

			AndroidJavaClass process = new AndroidJavaClass("android.os.Process");
			int pid = process.CallStatic<int>("myPid");
			process.CallStatic("killProcess", pid);
		}
	}
}
