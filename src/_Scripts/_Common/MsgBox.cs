/*
 * Provides one shared overlay with several tabs (a button dialog, a text-input dialog, a timed
 * status bar and a server-wait indicator) plus a separate fade and loading panel. SetTab shows the
 * root and only the chosen tab. HideMsg hides the root and re-enables the scene's EventSystem,
 * which ShowMsgBox disables. Only one pending bool callback and one string callback are held at a
 * time, and the button handlers clear each one after invoking it. The shared _ElapseTime drives
 * auto-hiding in Update: status bars always count it down, while dialogs count down only when it
 * is positive. The fade coroutines and loading helpers work on the loading panel independently of
 * the tabs.
 */
using System.Collections;
using UnityEngine;

public class MsgBox : MonoSingleton<MsgBox>
{
    /// <summary>
    /// Indexed by eBoxTabType casts in SetTab and Update, so the array order must match that enum.
    /// </summary>
    public GameObject[] objTab = new GameObject[(int)eBoxTabType.COUNT];
    public GameObject objMsgRoot;

    /// <summary>
    /// Kept so OnClickOk can handle MB_EXIT differently from the other types.
    /// </summary>
    private MsgType _curType;
    /// <summary>
    /// Countdown in seconds shared by all tabs: ShowStatusBar sets it, ShowMsgBox zeroes it and
    /// Update decrements it.
    /// </summary>
    private float _ElapseTime;
    /// <summary>
    /// Cached on the first ShowMsgBox. Caching matters because GameObject.Find does not return
    /// inactive objects, and this object is deactivated while a box is shown.
    /// </summary>
    private GameObject objEventSystem;

    [System.Serializable]
    public class cBox
    {
        public GameObject objOkBtn;
        public UILabel labelOkBtnText;

        public GameObject objCancelBtn;
        public UILabel labelCancelBtnText;

        public UILabel labelMsgText;
    }
    public cBox m_Box = new cBox();

    [System.Serializable]
    public class cInput
    {
        public UILabel labelMsgText;
        public UIInput inputStr;
    }
    public cInput m_Input = new cInput();

    [System.Serializable]
    public class cBar
    {
        public UILabel labelText;
        public UISprite sprTextBg;
    }
    public cBar m_Bar = new cBar();

    [System.Serializable]
    public class cWaiting
    {
        public UILabel labelText;
        public UISprite sprTextBg;
    }
    public cWaiting m_Waiting = new cWaiting();

    [System.Serializable]
    public class cLoading
    {
        public GameObject objRoot;
        public UILabel labelText;
        public UISprite sprTextBg;
    }
    public cLoading m_Loading = new cLoading();

    void Awake()
    {
        IS_WAIT_SERVER = false;
        _curType = MsgType.MB_OK;
    }

    public bool IsActiveMsg()
    {
        return objMsgRoot.activeSelf;
    }

    public void HideMsg()
    {
        // Restores input to the rest of the scene. It is skipped if ShowMsgBox never found an
        // EventSystem.
        if (objEventSystem != null)
            objEventSystem.SetActive(true);

        IS_WAIT_SERVER = false;
        NGUITools.SetActive(objMsgRoot, false);
    }

    /// <summary>
    /// Shows the root and only the tab at index k. An index outside objTab hides every tab but
    /// leaves the root visible. It also clears IS_WAIT_SERVER, so switching to any tab ends a
    /// pending wait.
    /// </summary>
    void SetTab(int k)
    {
        IS_WAIT_SERVER = false;
        NGUITools.SetActive(objMsgRoot, true);
        for (int i = 0; i < objTab.Length; ++i)
        {
            if (i == k)
            {
                NGUITools.SetActive(objTab[i], true);
            }
            else
            {
                NGUITools.SetActive(objTab[i], false);
            }
        }
    }

    System.Action<bool> m_callback;
    /// <summary>
    /// Only one callback is kept. A dialog opened before the previous one was answered replaces it
    /// with a warning, and the old callback is never invoked.
    /// </summary>
    void SetCallback(System.Action<bool> callback)
    {
        if (m_callback != null) Debug.LogWarning("# MsgBox: 이전 다이얼로그 콜백이 처리되기 전에 덮어써집니다.");
        m_callback = callback;
    }

    #region 어드민 전용 인터페이스

    public void Admin_DialogYesNo(string szMsg, System.Action<bool> callback)
    {
        SetCallback(callback);
        ShowMsgBox(szMsg, MsgType.MB_OK_CANCEL);
    }

    public void Admin_DialogOk(string szMsg, System.Action<bool> callback = null)
    {
        SetCallback(callback);
        ShowMsgBox(szMsg, MsgType.MB_OK);
    }

    #endregion

    /// <summary>
    /// Looks up the localized text for eK and shows a two-button box. The callback receives true
    /// for OK and false for Cancel.
    /// </summary>
    public void DialogYesNo(eString eK, System.Action<bool> callback)
    {
        SetCallback(callback);
        ShowMsgBox(MonoSingleton<GameString>.instance.GetString(eK), MsgType.MB_OK_CANCEL);
    }

    public void DialogOk(eString eK, System.Action<bool> callback = null)
    {
        SetCallback(callback);
        ShowMsgBox(MonoSingleton<GameString>.instance.GetString(eK), MsgType.MB_OK);
    }


    public void Admin_ShowMsgBox(string szMsg, MsgType type = MsgType.MB_OK, GameObject targetName = null, string funcName = "", object value = null)
    {
        ShowMsgBox(szMsg, type, targetName, funcName, value);
    }

    /// <summary>
    /// Disables the EventSystem so only the box takes input, and keeps it disabled until HideMsg.
    /// </summary>
    public void ShowMsgBox(string szMsg, MsgType type = MsgType.MB_OK, GameObject targetName = null, string funcName = "", object value = null)
    {
        if (objEventSystem == null)
            objEventSystem = GameObject.Find("EventSystem");

        if (objEventSystem != null)
            objEventSystem.SetActive(false);
        
        // Zero turns off the dialog countdown in Update, so the box stays until a button is
        // clicked.
        _ElapseTime = 0;
        SetTab((int)eBoxTabType.BOX);

        m_Box.labelMsgText.text = szMsg;

        // The cancel button's local position is the reference point. Single-button types centre OK
        // at x = 0, and two-button types mirror it to the opposite side.
        Vector3 newPos = m_Box.objCancelBtn.transform.localPosition;
        if (type == MsgType.MB_OK || type == MsgType.MB_EXIT)
        {
            m_Box.objCancelBtn.SetActive(false);
            newPos.x = 0;
            m_Box.objOkBtn.transform.localPosition = newPos;

            if (type == MsgType.MB_EXIT)
                m_Box.labelOkBtnText.text = MonoSingleton<GameString>.instance.GetString(eString.MSG_BUTTON_EXIT);
            else
                m_Box.labelOkBtnText.text = MonoSingleton<GameString>.instance.GetString(eString.MSG_BUTTON_OK);
        }
        else if (type == MsgType.MB_OK_CANCEL || type == MsgType.MB_RETRY)
        {
            m_Box.objCancelBtn.SetActive(true);
            // For example, cancel at x = 150 puts OK at x = -150.
            newPos.x *= -1;
            m_Box.objOkBtn.transform.localPosition = newPos;

            if (type == MsgType.MB_OK_CANCEL)
            {
                m_Box.labelOkBtnText.text = MonoSingleton<GameString>.instance.GetString(eString.MSG_BUTTON_OK);
                m_Box.labelCancelBtnText.text = MonoSingleton<GameString>.instance.GetString(eString.MSG_BUTTON_CANCEL);
            }
            else
            {
                m_Box.labelOkBtnText.text = MonoSingleton<GameString>.instance.GetString(eString.MSG_BUTTON_RETRY);
                m_Box.labelCancelBtnText.text = MonoSingleton<GameString>.instance.GetString(eString.MSG_BUTTON_EXIT);
            }
        }

        // yes or no, 2개중 하나를 선택하는 스크립트
        _curType = type;
    }

    

    /// <summary>
    /// Hides the box first, then invokes the callback. For MB_EXIT the callback is dropped without
    /// being called.
    /// </summary>
    public void OnClickOk()
    {
        HideMsg();
        if (_curType == MsgType.MB_EXIT)
        {
            m_callback = null;
            return;
        }
        m_callback?.Invoke(true);
        m_callback = null;
    }

    /// <summary>
    /// Reports false to the callback. In MB_RETRY boxes this button is labelled Exit.
    /// </summary>
    public void OnClickCancel()
    {
        HideMsg();
        m_callback?.Invoke(false);
        m_callback = null;
    }
    
    /// <summary>
    /// Seconds before a Waiting display hides itself, unless another tab has replaced it by then.
    /// </summary>
    public static float TIME_WAIT_SERVER_REPLY = 6.0f;
    
    /// <summary>
    /// A 1000-second duration keeps the bar up until something else hides it.
    /// </summary>
    public void ShowStatusBarContinue(eString eK)
    {
        ShowStatusBar(MonoSingleton<GameString>.instance.GetString(eK), 1000.0f);
    }

    public void ShowStatusBar(eString eK, float timeE = 1.5f)
    {
        ShowStatusBar(MonoSingleton<GameString>.instance.GetString(eK), timeE);
    }

    public void Admin_ShowStatusBar(string str, float timeE = 3.0f)
    {
        ShowStatusBar(str, timeE);
    }

    public void ShowStatusBar(string str, float timeE = 3.0f)
    {
        SetTab((int)eBoxTabType.BAR);

        m_Bar.labelText.text = str;
        // Sizes the background to the printed text plus 24 px of width and 12 px of height. For
        // example, text printed at 200x30 gives a 224x42 sprite.
        m_Bar.sprTextBg.SetDimensions((int)(m_Bar.labelText.printedSize.x + 24), (int)(m_Bar.labelText.printedSize.y + 12));

        // Update subtracts frame time from this and hides the bar when it reaches zero or below.
        _ElapseTime = timeE;
    }

    void Update()
    {
        // Nothing needs timing while the root is hidden, or if it was never assigned.
        if (objMsgRoot == null || objMsgRoot.activeSelf == false) return;

        if (objTab[(int)eBoxTabType.BAR] != null)
        {
            if (objTab[(int)eBoxTabType.BAR].activeSelf == true)
            {
                _ElapseTime -= Time.deltaTime;
                if (_ElapseTime <= 0)
                    HideMsg();
            }
        }

        if (objTab[(int)eBoxTabType.BOX] != null)
        {
            if (objTab[(int)eBoxTabType.BOX].activeSelf == true)
            {
                if (_ElapseTime > 0)
                {
                    _ElapseTime -= Time.deltaTime;
                    if (_ElapseTime <= 0)
                        HideMsg();
                }
            }
        }
    }

    public bool IS_WAIT_SERVER { get; set; }

    /// <summary>
    /// A null str hides the label and shows only the indicator. Otherwise the background is padded
    /// around the text the same way as the status bar.
    /// </summary>
    public void Waiting(string str = null)
    {
        SetTab((int)eBoxTabType.WAITING);
        IS_WAIT_SERVER = true;

        m_Waiting.labelText.gameObject.SetActive(str != null);
        if (str != null)
        {
            m_Waiting.labelText.text = str;
            m_Waiting.sprTextBg.SetDimensions((int)(m_Waiting.labelText.printedSize.x + 24), (int)(m_Waiting.labelText.printedSize.y + 12));
        }
        
        // Cancelling first restarts the timer, so each Waiting call moves the timeout to
        // TIME_WAIT_SERVER_REPLY seconds after the latest call.
        CancelInvoke("OnInvokeResetWaiting");
        Invoke("OnInvokeResetWaiting", TIME_WAIT_SERVER_REPLY);
    }

    public void OnInvokeResetWaiting()
    {
        CancelInvoke("OnInvokeResetWaiting");

        // If SetTab or HideMsg has already cleared the flag, the timeout leaves the current
        // display alone.
        if (!IS_WAIT_SERVER)
            return;

        HideMsg();
    }

    private readonly float FADE_SPEED = 3.0f;
    private UIPanel m_loadingPanel;

    /// <summary>
    /// Raises the loading panel's alpha from 0 toward 1 over about 1/FADE_SPEED seconds (about 0.33
    /// s at 3.0), then shows strText. Callers run it as a coroutine.
    /// </summary>
    public IEnumerator coFadeOut(string strText)
    {
        m_Loading.objRoot.SetActive(true);
        if (m_loadingPanel == null)
            m_loadingPanel = m_Loading.objRoot.GetComponent<UIPanel>();

        m_fFadeTimer = 1.0f;
        while (m_fFadeTimer > 0)
        {
            // The timer falls from 1 at FADE_SPEED per second, and alpha is its complement. At 60
            // fps each frame adds about 0.05.
            m_fFadeTimer -= Time.deltaTime * FADE_SPEED;
            if (m_loadingPanel != null)
                m_loadingPanel.alpha = 1f - m_fFadeTimer;

            yield return null;
        }

        m_Loading.labelText.gameObject.SetActive(true);
        m_Loading.labelText.text = strText;
    }

    /// <summary>
    /// The reverse of coFadeOut: it hides the label, lowers alpha from 1 toward 0, then deactivates
    /// the panel root.
    /// </summary>
    public IEnumerator coFadeIn()
    {
        m_Loading.labelText.gameObject.SetActive(false);
        if (m_loadingPanel == null)
            m_loadingPanel = m_Loading.objRoot.GetComponent<UIPanel>();

        m_fFadeTimer = 1.0f;
        while (m_fFadeTimer > 0)
        {
            m_fFadeTimer -= Time.deltaTime * FADE_SPEED;
            if (m_loadingPanel != null)
                m_loadingPanel.alpha = m_fFadeTimer;

            yield return null;
        }

        m_Loading.objRoot.SetActive(false);
    }
    
    private float m_fFadeTimer;
    /// <summary>
    /// True from when coFadeOut or StartLoading activates the root until coFadeIn or FinishLoading
    /// deactivates it.
    /// </summary>
    public bool IsFadeOutStarted()
    {
        return m_Loading.objRoot.activeSelf;
    }

    public void StartLoading(string strText = "")
    {
        m_Loading.objRoot.SetActive(true);
        m_Loading.labelText.text = strText;
    }

    public void UpdateLoading(string strText)
    {
        // An empty string hides the panel, and any other text shows it.
        m_Loading.objRoot.SetActive(strText != "");
        m_Loading.labelText.text = strText;
    }

    public void FinishLoading()
    {
        if (m_Loading.objRoot != null)
        {
            m_Loading.objRoot.SetActive(false);
        }
    }

    System.Action<string> m_cbInput;
    public void DialogInput(string szMsg, bool bPwd, System.Action<string> callback = null)
    {
        // Replaces any previous input callback without the warning that SetCallback gives. It
        // clears the field, masks input when bPwd is true and focuses the field.
        m_cbInput = callback;
        SetTab((int)eBoxTabType.INPUT);

        m_Input.labelMsgText.text = szMsg;
        m_Input.inputStr.value = string.Empty;
        m_Input.inputStr.inputType = bPwd ? UIInput.InputType.Password : UIInput.InputType.Standard;
        m_Input.inputStr.isSelected = true;
    }

    public void OnClickOk_Input()
    {
        HideMsg();
        m_cbInput?.Invoke(m_Input.inputStr.value);
        m_cbInput = null;
    }
    public void OnClickCancel_Input()
    {
        HideMsg();
        // Cancel reports string.Empty, which is the same value an empty OK submission produces.
        m_cbInput?.Invoke(string.Empty);
        m_cbInput = null;
    }
}
