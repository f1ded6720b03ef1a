/*
 * Reads version and maintenance settings from Unity Remote Config at startup and keeps a notice
 * string refreshed while the lobby is open. Awake keeps a single instance, signs in anonymously
 * when online and requests the configs. ApplyRemoteSettings routes each completed fetch by its
 * origin: it runs the full version check on the first remote result or a forced recheck, and
 * otherwise only refreshes the notice. When the bundle is older than the remote version, the user
 * is sent to StartUpdater, which launches a local updater executable or, if it is missing,
 * downloads it under a timeout and tries again. The flag m_bForceVersionCheck, shared by
 * RecheckRemoteVersion, ApplyRemoteSettings and Update, pauses notice polling while a forced check
 * is pending.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Threading.Tasks;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.RemoteConfig;
using System.Net;
using System.Net.Security;
using GameProtocol;
using System.Diagnostics;
using System.Collections.Generic;

public partial class Patcher : MonoBehaviour
{
	/// <summary>
	/// Static handle to the one live Patcher. OnDestroy clears it only when called on that same
	/// instance.
	/// </summary>
	public static Patcher instance;

    /// <summary>
    /// Set by RecheckRemoteVersion so the next Remote-origin result runs the full check instead of
    /// only refreshing the notice. Any fetch result or a failed request clears it.
    /// </summary>
    bool m_bForceVersionCheck = false;

    const string KEY_VERSION = "Version";
    const string KEY_URL_FTP = "Url_Ftp";
    const string KEY_CHECK_TIME = "CheckTime";
    const string KEY_INFORM = "Inform";
    const string KEY_VERSION_BLOCK = "Version_Block";

    const string UPDATER_FILE = "Updater2.exe";

    /// <summary>
    /// Used by Update as the filter argument so the periodic fetch asks only for the listed keys.
    /// </summary>
    public struct filterAttributes
    {
        public string[] key;
    }

	void Awake()
	{
		// A duplicate removes only this component, not its GameObject, and skips initialization.
		if (instance != null && instance != this)
		{
			Destroy(this);
			return;
		}
		instance = this;

        // Not awaited, so Awake returns at once while sign-in and the fetch continue. Failures are
        // only logged inside AsyncAwake.
        AsyncAwake();
    }

    private async Task AsyncAwake()
    {
        try
        {
            // Without an internet connection, Unity Services init and sign-in are skipped, but the
            // fetch below is still requested.
            if (Utilities.CheckForInternetConnection())
            {
                await UnityServices.InitializeAsync();
                if (!AuthenticationService.Instance.IsSignedIn)
                {
                    await AuthenticationService.Instance.SignInAnonymouslyAsync();
                }
            }

            // The handler is attached before the first fetch so its completion is not missed.
            // OnDestroy detaches it.
            RemoteConfigService.Instance.FetchCompleted += ApplyRemoteSettings;
            RemoteConfigService.Instance.FetchConfigs(new userAttributes(), new appAttributes());
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarningFormat("# Patcher AsyncAwake Fail : {0}", e.Message);
        }
    }

    void OnDestroy()
    {
        if (RemoteConfigService.Instance != null)
        {
            RemoteConfigService.Instance.FetchCompleted -= ApplyRemoteSettings;
        }

        // Cancels and disposes a pending updater download, and restores the certificate callback
        // that DownloadUpdater swapped in.
        if (m_webClient != null)
        {
            // Detaching first stops the cancellation from reaching OnDownloadUpdaterCompleted and
            // its failure dialog.
            m_webClient.DownloadDataCompleted -= OnDownloadUpdaterCompleted;
            m_webClient.CancelAsync();
            m_webClient.Dispose();
            m_webClient = null;
            ServicePointManager.ServerCertificateValidationCallback = m_prevCertValidator;
        }

        if (instance == this)
            instance = null;
    }

    void ApplyRemoteSettings(ConfigResponse configResponse)
    {
        // Default and Cached results never run the version check and drop any forced-check
        // request. Only Remote results act on the config.
        switch (configResponse.requestOrigin)
        {
            case ConfigOrigin.Default:
                UnityEngine.Debug.Log("> Remote : Default");
                m_bForceVersionCheck = false;
                break;
            case ConfigOrigin.Cached:
                UnityEngine.Debug.Log("> Remote : Cached");
                m_bForceVersionCheck = false;
                break;
            case ConfigOrigin.Remote:
                if (m_bForceVersionCheck)
                {
                    m_bForceVersionCheck = false;
                    OnUnityRemoteUpdate();
                }
                else
                {
                    // Once the first check has passed, only the notice is refreshed. Until then,
                    // each Remote result retries the full check and stores whether it passed.
                    if (MonoSingleton<Global>.instance.IS_INIT_REMOTE_PASS)
                        UpdateInform();
                    else
                        MonoSingleton<Global>.instance.IS_INIT_REMOTE_PASS = OnUnityRemoteUpdate();
                }
                break;
        }
    }

    // Unity Remote Config만 재조회
    public void RecheckRemoteVersion()
    {
        // Does nothing before the first check has passed or while maintenance is flagged.
        if (!MonoSingleton<Global>.instance.IS_INIT_REMOTE_PASS)
            return;
        if (MonoSingleton<Global>.instance.IS_UNDER_INSPECTION)
            return;

        try
        {
            m_bForceVersionCheck = true;
            RemoteConfigService.Instance.FetchConfigs(new userAttributes(), new appAttributes());
        }
        catch (Exception e)
        {
            m_bForceVersionCheck = false;
            UnityEngine.Debug.LogWarningFormat("# RecheckRemoteVersion Fail : {0}", e.Message);
        }
    }

    /// <summary>
    /// Returns true only when the app may continue: no maintenance, bundle above the block version,
    /// and bundle not older than the remote version. For example, bundle 10 with block 10 shows the
    /// reinstall dialog; bundle 10 with block 9 and remote 11 shows the update dialog; bundle 11
    /// with remote 11 returns true.
    /// </summary>
    bool OnUnityRemoteUpdate()
    {
        RuntimeConfig runtime = RemoteConfigService.Instance.appConfig;

        int nVersion = runtime.GetInt(KEY_VERSION, 0);
        Global.REMOTE_VERSION = nVersion;
        Global.REMOTE_FTP_URL = runtime.GetString(KEY_URL_FTP, "");

        if (Application.platform != RuntimePlatform.WebGLPlayer && Global.IS_SERVICE)
        {
            string time = runtime.GetString(KEY_CHECK_TIME, "");
            // Maintenance is checked only on non-WebGL service builds. Any non-empty time marks
            // it, shows that time, and exits when the dialog is closed.
            if (time != string.Empty)
            {
                MonoSingleton<Global>.instance.IS_UNDER_INSPECTION = true;
                MonoSingleton<MsgBox>.instance.Admin_DialogOk(string.Format("Server maintenance\n({0})", time), (bSuccess) =>
                {
                    MonoSingleton<CommonManager>.instance.Exit();
                });
                return false;
            }

            if (Define.BUNDLE_VERSION < nVersion)
            {
                UnityEngine.Debug.LogFormat("# OnUnity Remote Update : Ver({0} -> {1})", Define.BUNDLE_VERSION, nVersion);
            }

        }
        UpdateInform();

        int nVersionBlock = runtime.GetInt(KEY_VERSION_BLOCK, 0);
        // The comparison is inclusive, so a bundle equal to the block version is also refused.
        if (Define.BUNDLE_VERSION <= nVersionBlock)
        {
            MonoSingleton<MsgBox>.instance.Admin_DialogOk("Please install it again", (bSuccess) =>
            {
                MonoSingleton<CommonManager>.instance.Exit();
            });
            return false;
        }

        if (Define.BUNDLE_VERSION < nVersion)
        {
            MonoSingleton<MsgBox>.instance.Admin_DialogOk(string.Format("I need an update\n({0} -> {1})", Define.BUNDLE_VERSION, nVersion), (bSuccess) =>
            {
                StartUpdater(false);
            });
        }
        else
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The first notice poll comes about 5 s after polling becomes possible, then every 10 s.
    /// </summary>
    float m_fTimer = 5;
    void Update()
	{
        // Polling runs only in the lobby, after the initial check has passed and while no forced
        // check is pending.
        if (MonoSingleton<CommonManager>.instance == null ||
            MonoSingleton<Global>.instance == null ||
            m_bForceVersionCheck ||
            !MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE ||
            !MonoSingleton<Global>.instance.IS_INIT_REMOTE_PASS)
            return;

        // Remote Inform
        m_fTimer -= Time.deltaTime;
        if (m_fTimer < 0)
        {
            m_fTimer = 10;

            var filter = new filterAttributes
            {
                key = new string[] { KEY_INFORM },
            };
            // Its Remote completion reaches ApplyRemoteSettings, which then only calls
            // UpdateInform because IS_INIT_REMOTE_PASS is already set.
            RemoteConfigService.Instance.FetchConfigs(new userAttributes(), new appAttributes(), filter);
        }
    }

    void UpdateInform()
    {
        Global.REMOTE_INFORM = RemoteConfigService.Instance.appConfig.GetString(KEY_INFORM, "");
        // The lobby is asked to redraw only when it is the current scene. Otherwise only the
        // global value changes.
        if (MonoSingleton<CommonManager>.instance.IS_LOBBY_SCENE)
        {
            MonoSingleton<LobbyManager>.instance.UpdateInform();
        }
    }

    /// <summary>
    /// bPatched is true when called after a download. If the updater is still missing then, the
    /// user is told to reinstall instead of downloading again, so the download-and-retry cycle runs
    /// at most once.
    /// </summary>
    void StartUpdater(bool bPatched)
    {
        string strRootPath = System.Environment.CurrentDirectory + "\\";

        ProcessStartInfo si = new ProcessStartInfo();
        si.FileName = strRootPath + UPDATER_FILE;
        si.UseShellExecute = false;

        string strUrl = Global.REMOTE_FTP_URL;
        // Arguments are the base URL, the archive name name_version.zip and the executable name.
        // For example, version 12 gives "url name_12.zip name.exe".
        si.Arguments = string.Format("{0} {1}_{2}.zip {3}.exe", strUrl, Define.GAME_NAME, Global.REMOTE_VERSION, Define.GAME_NAME);
        si.WorkingDirectory = strRootPath;
        UnityEngine.Debug.LogFormat("> Updater : {0}, {1}", bPatched, strRootPath);

        if (System.IO.File.Exists(strRootPath + UPDATER_FILE))
        {
            try
            {
                // If a launch without the shell is not supported, it retries through the shell.
                // The app then exits at once.
                Process.Start(si);
            } catch (System.NotSupportedException)
            {
                si.UseShellExecute = true;
                Process.Start(si);
            }
            UnityEngine.Debug.Log("> Para : " + si.Arguments);
            MonoSingleton<CommonManager>.instance.ExitImmediate();
        }
        else
        {
            if (bPatched)
            {
                MonoSingleton<MsgBox>.instance.Admin_DialogOk("Please reinstall it", (bSuccess) =>
                {
                    MonoSingleton<CommonManager>.instance.Exit();
                });
            }
            else
            {
                DownloadUpdater();
            }
        }
    }

    string m_strRootPath;
    RemoteCertificateValidationCallback m_prevCertValidator;
    WebClient m_webClient;
    Coroutine m_downloadTimeoutCo;
    const float DOWNLOAD_TIMEOUT_SEC = 30f;
    void DownloadUpdater()
    {
        m_strRootPath = System.Environment.CurrentDirectory + "\\";

        string url = Global.REMOTE_FTP_URL + "/" + UPDATER_FILE;

        // The previous global validator is saved so it can be restored when the download ends or
        // this object is destroyed.
        m_prevCertValidator = ServicePointManager.ServerCertificateValidationCallback;
        ServicePointManager.ServerCertificateValidationCallback = Validator;

        // using 미사용: 비동기 download 중 Dispose되면 콜백에서 ObjectDisposed.
        var wc = new WebClient();
        // Kept in a field so DownloadTimeout and OnDestroy can cancel it.
        m_webClient = wc;
        wc.DownloadDataCompleted += OnDownloadUpdaterCompleted;
        wc.DownloadDataAsync(new Uri(url));

        // Any earlier timer is stopped so only one timeout watches the current download.
        if (m_downloadTimeoutCo != null) StopCoroutine(m_downloadTimeoutCo);
        m_downloadTimeoutCo = StartCoroutine(DownloadTimeout());
    }

    IEnumerator DownloadTimeout()
    {
        // Real time keeps the 30 s limit independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(DOWNLOAD_TIMEOUT_SEC);
        m_downloadTimeoutCo = null;
        if (m_webClient != null && m_webClient.IsBusy)
        {
            UnityEngine.Debug.LogWarningFormat("# Updater download timeout ({0}s)", DOWNLOAD_TIMEOUT_SEC);
            // Cancelling completes the download with e.Cancelled set, which leads to the timeout
            // dialog.
            m_webClient.CancelAsync();
        }
    }

    bool Validator(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // Accepts a server certificate only when no SSL policy errors were reported.
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }
    void OnDownloadUpdaterCompleted(object sender, DownloadDataCompletedEventArgs e)
    {
        if (m_downloadTimeoutCo != null)
        {
            StopCoroutine(m_downloadTimeoutCo);
            m_downloadTimeoutCo = null;
        }
        // The field is cleared first so OnDestroy does not cancel or dispose this client again.
        m_webClient = null;

        (sender as WebClient)?.Dispose();
        ServicePointManager.ServerCertificateValidationCallback = m_prevCertValidator;

        // Every failure path below shows a dialog and exits when it is closed.
        if (e.Cancelled)
        {
            MonoSingleton<MsgBox>.instance.Admin_DialogOk("Update timed out", (bSuccess) =>
            {
                MonoSingleton<CommonManager>.instance.Exit();
            });
            return;
        }

        // m_strRootPath was captured when the download started, so the file is written where
        // StartUpdater looks.
        string path = m_strRootPath + UPDATER_FILE;
        if (e.Error == null)
        {
            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Create))
                {
                    fs.Write(e.Result, 0, e.Result.Length);
                }
                // Retries with bPatched true. If the file still cannot be found, the user is asked
                // to reinstall.
                StartUpdater(true);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarningFormat("# Updater save fail : {0}", ex.Message);
                MonoSingleton<MsgBox>.instance.Admin_DialogOk("Update save failed", (bSuccess) =>
                {
                    MonoSingleton<CommonManager>.instance.Exit();
                });
            }
        }
        else
        {
            UnityEngine.Debug.LogWarningFormat("# Updater download error : {0}", e.Error != null ? e.Error.Message : "unknown");
            MonoSingleton<MsgBox>.instance.Admin_DialogOk("Update download failed", (bSuccess) =>
            {
                MonoSingleton<CommonManager>.instance.Exit();
            });
        }
    }
}
