/*
 * Runs the login screen. On start it either begins guest initialization or starts a normal login
 * connection at once, and it shows or hides the download, QR and APK buttons according to platform
 * flags in Global and DataManager. Each click handler sets DataManager's guest and wallet-app
 * flags, then asks CommonManager to connect with a different ConnectType. LoginOk runs once login
 * has succeeded: it either changes to the Lobby scene or opens the mentor dialog, and the mentor
 * dialog waits for the WebSocketManager reply before changing scene. OnClickOpenApk, Update and
 * OnApplicationFocus share a small timer that shows the APK download button unless the page
 * regains focus first.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class LoginManager : MonoSingleton<LoginManager>
{
    public ServerType Connect_To_Server;
    public UILabel labelVersion;
    public GameObject objButtons;
    public GameObject objLoading;

    public GameObject objQrBtn;
    public GameObject objApkBtns; // Download & Open APK parent
    public GameObject objDownloadApkBtn; // Download APK button
    public GameObject objDownloadPcBtn; // Download PC button
    public GameObject objViewQrBtn; // View QR code button
    public GameObject objMentorDlg;
    public InputField inputMentor;

    public UILabel labelTouchScreen;

    public UILabel labelDebug;

    public void AdminLog(string str)
    {
        // Each call appends the string followed by a newline and a carriage return, so messages
        // build up in the label across calls.
        labelDebug.text += str + "\n\r";
    }

    /// <summary>
    /// Set by OnClickOpenApk and cleared by Awake and whenever focus returns. While it is true,
    /// Update shows the APK download button once m_dtApk has passed.
    /// </summary>
    private bool m_bApkCheck = false;
    private DateTime m_dtApk;
    
    private void Awake()
    {
        m_bApkCheck = false;
        
        Define.SetResolution();
        
        // Seeds the stored install version with the current bundle version only while the stored
        // value is still 0. Later runs keep whatever was saved.
        if (PlayerPrefsManager.INSTALL_APK_VERSION == 0)
            PlayerPrefsManager.INSTALL_APK_VERSION = Define.BUNDLE_VERSION;

        objMentorDlg.SetActive(false);

        // Adds the WebGL prompt helper only if the input exists and lacks it, so repeated Awake
        // calls never stack duplicate components.
        if (inputMentor != null && inputMentor.GetComponent<WebGLPromptInput>() == null)
            inputMentor.gameObject.AddComponent<WebGLPromptInput>();

        if (!Global.IS_SERVICE)
            labelTouchScreen.text = "Test Server";
    }

    // Start is called before the first frame update
    void Start()
    {
        Keyboard keyboard = InputSystem.GetDevice<Keyboard>();
        if (keyboard != null)
        {
            keyboard.SetIMEEnabled(true);
        }
        
        labelVersion.text = string.Format("Ver {0}", Define.BUNDLE_VERSION);

        // Guest sessions skip the login connection and go straight to Global's init load. Every
        // other session starts a normal login immediately, without waiting for a button press.
        if (MonoSingleton<DataManager>.instance.IS_GUEST)
        {
            MonoSingleton<Global>.instance.tryInitLoad();
        }
        else
        {
            OnClickLogin();
        }

        // Telegram: hide web-download UI entirely.
        if (MonoSingleton<DataManager>.instance.IS_TELEGRAM)
        {
            objApkBtns.SetActive(false);
            objQrBtn.SetActive(false);
        }
        else
        {
            objApkBtns.SetActive(MonoSingleton<Global>.instance.IS_ANDROID_WEBGL);
        }

        // Disable the bottom download APK button on the WebGL page by default
        objDownloadApkBtn.SetActive(false);
        objDownloadPcBtn.SetActive(MonoSingleton<Global>.instance.IS_PC_WEBGL);

        objViewQrBtn.SetActive(MonoSingleton<Global>.instance.IS_MOBILE);
    }

    public void OnClickQR()
    {
        MonoSingleton<DataManager>.instance.IS_GUEST = false;
        MonoSingleton<DataManager>.instance.IS_RUN_WALLET_APP = false;
        objButtons.SetActive(false);

        MonoSingleton<CommonManager>.instance.Connect(ConnectType.CONNECT_MAIN_3);
    }

    public void OnClickLogin()
    {
        MonoSingleton<DataManager>.instance.IS_GUEST = false;
        // The wallet-app flag follows the mobile flag. OnClickQR instead always clears it and uses
        // a different ConnectType.
        MonoSingleton<DataManager>.instance.IS_RUN_WALLET_APP = MonoSingleton<Global>.instance.IS_MOBILE;

        objButtons.SetActive(false);
        
        MonoSingleton<CommonManager>.instance.Connect(ConnectType.CONNECT_MAIN);
    }

    public void OnClickGuestin()
    {
        MonoSingleton<DataManager>.instance.IS_GUEST = true;
        MonoSingleton<CommonManager>.instance.Connect(ConnectType.CONNECT_MAIN_2);

        LoadingStart();
    }

    public void LoadingStart()
    {
        objButtons.SetActive(false);
    }

    public void LoginOk()
    {
        // Telegram mini app: skip the mentor prompt entirely and go
        // straight to the lobby.
        if (MonoSingleton<DataManager>.instance.IS_TELEGRAM)
        {
            objLoading.SetActive(true);
            MonoSingleton<CommonManager>.instance.ChangeScene("Lobby");
            return;
        }

        // Guests, users who already have a mentor value and referrer logins go straight to the
        // lobby. Example: a non-guest with an empty MENTOR and no referrer gets objMentorDlg
        // instead.
        if (MonoSingleton<DataManager>.instance.IS_GUEST || MonoSingleton<DataManager>.instance.MENTOR != string.Empty || MonoSingleton<DataManager>.instance.LOGIN_WITH_REFERRER)
        {
            objLoading.SetActive(true);
            MonoSingleton<CommonManager>.instance.ChangeScene("Lobby");
        }
        else
        {
            objMentorDlg.SetActive(true);
        }
    }

    /// <summary>
    /// Clearing the input makes OnClickMentorSend send the placeholder "?" rather than an empty
    /// value.
    /// </summary>
    public void OnClickMentorSKip()
    {
        inputMentor.text = string.Empty;
        OnClickMentorSend();
    }

    public void OnClickMentorSend()
    {
        string strMentor = inputMentor.text;
        // An empty mentor is replaced by "?", so the request always carries a non-empty value.
        if (strMentor == string.Empty)
        {
            strMentor = "?";
        }

        // On failure the dialog stays open and nothing else happens. Only a successful reply
        // closes it and loads the Lobby.
        MonoSingleton<WebSocketManager>.instance.Request_MentorSet(strMentor, (bSuccess) =>
        {
            if (bSuccess)
            {
                objMentorDlg.SetActive(false);
                objLoading.SetActive(true);
                MonoSingleton<CommonManager>.instance.ChangeScene("Lobby");
            }
        });
    }

    private void Update()
    {
        // Uses wall-clock time, so the button appears about one second after OnClickOpenApk unless
        // OnApplicationFocus cleared the flag in the meantime.
        if (m_bApkCheck && DateTime.Now > m_dtApk)
        {
            objDownloadApkBtn.SetActive(true);
        }
    }

    public void OnClickOpenApk()
    {
        // Tries to hand off to an installed client through a custom URL scheme, then arms the
        // one-second check that Update polls.
        WebGLPlugin.OpenURL("dicetest://gameClient");
        m_dtApk = DateTime.Now.AddSeconds(1);
        m_bApkCheck = true;
    }
    public void OnClickDownloadApk()
    {
        // Builds base/name_version.apk and inserts "_Test" before the extension when not on the
        // service server. For example, version 12 on a test build gives base/name_12_Test.apk.
        Application.OpenURL(string.Format("{0}/{1}_{2}{3}.apk", Global.REMOTE_FTP_URL, Define.GAME_NAME, Global.REMOTE_VERSION, Global.IS_SERVICE ? "" : "_Test"));
    }
    public void OnClickDownloadPC()
    {
        Application.OpenURL(string.Format("{0}/{1}_{2}{3}.zip", Global.REMOTE_FTP_URL, Define.GAME_NAME, Global.REMOTE_VERSION, Global.IS_SERVICE ? "" : "_Test"));
    }
    
    /// <summary>
    /// Regaining focus means the open attempt switched away and came back, so the pending check is
    /// cancelled and the download button is hidden.
    /// </summary>
    private void OnApplicationFocus(bool isFocus)
    {
        if (isFocus)
        {
            m_bApkCheck = false;
            objDownloadApkBtn.SetActive(false);
        }
    }
}
