/*
 * Runs a settings panel for music, effect sound, jackpot sound and table colour, stored through
 * PlayerPrefsManager. Awake loads the stored values into the toggles and sliders. While a channel
 * is muted its slider shows 0, but the last non-zero volume is kept in a field so unmuting
 * restores it. Handlers ignore events until the frame after OnEnable, so widget changes fired
 * during setup are not written back, and OnDisable saves any volume that changed. A separate
 * routine downloads a file from a shared-drive link into the device's download folder and then
 * starts another Android app.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class MorePanel : MonoBehaviour
{
    public UIToggle tgBgm;
    public UIToggle tgSound;
    public UIProgressBar pbBgm;
    public UIProgressBar pbSound;
    public UIToggle tgJackpot;
    public GameObject objJackpotDisable;

    public RadioButton rbTableColor;

    float m_fBgmVolume;
    float m_fSoundVolume;

    /// <summary>
    /// False until one frame after enabling and again after disabling; every handler returns early
    /// while it is false.
    /// </summary>
    bool m_bOnChangable;
    void Awake()
    {
        tgBgm.value = !PlayerPrefsManager.MUTE_BGM;
        tgSound.value = !PlayerPrefsManager.MUTE_SOUND;

        m_fBgmVolume = PlayerPrefsManager.VOLUME_BGM;
        m_fSoundVolume = PlayerPrefsManager.VOLUME_SOUND;
        pbBgm.value = tgBgm.value ? m_fBgmVolume : 0f;
        pbSound.value = tgSound.value ? m_fSoundVolume : 0f;

        tgJackpot.value = PlayerPrefsManager.IS_JACKPOT_SOUND;
        // The jackpot toggle is covered when effects are muted or DataManager's profit flag is
        // off.
        objJackpotDisable.SetActive(!tgSound.value || !MonoSingleton<DataManager>.instance.bRevival_Profit);
        // Radio index 0 means the table-colour option is on and 1 means it is off;
        // OnToggleTableColor uses the same mapping.
        rbTableColor.Select(PlayerPrefsManager.IS_TABLE_COLOR ? 0 : 1);
    }

    private void OnEnable()
    {
        CoroutineUtils.OnNextFrameRoutine(()=>
        {
            m_bOnChangable = true;
        });
    }

    private void OnDisable()
    {
        m_bOnChangable = false;

        if (PlayerPrefsManager.VOLUME_BGM != m_fBgmVolume)
            PlayerPrefsManager.VOLUME_BGM = m_fBgmVolume;

        if(PlayerPrefsManager.VOLUME_SOUND != m_fSoundVolume)
            PlayerPrefsManager.VOLUME_SOUND = m_fSoundVolume;
    }

    public void OnToggleTableColor()
    {
        if (!m_bOnChangable)
            return;

        PlayerPrefsManager.IS_TABLE_COLOR = rbTableColor.GetActiveIndex() == 0;
    }

    public void OnToggleJackpot()
    {
        if (!m_bOnChangable)
            return;

        Debug.LogFormat("> Toggle : {0}", tgJackpot.value);
        // The chained assignment stores the setting and applies it to SoundManager in one
        // statement.
        PlayerPrefsManager.IS_JACKPOT_SOUND = MonoSingleton<SoundManager>.instance.IS_JACKPOT_SOUND = tgJackpot.value;
    }

    public void OnToggleBgm()
    {
        if (!m_bOnChangable)
            return;

        MonoSingleton<SoundManager>.instance.SetMuteBgm(!tgBgm.value);
        pbBgm.value = tgBgm.value ? m_fBgmVolume : 0f;
    }

    public void OnChangeBgmVolume()
    {
        if (!m_bOnChangable)
            return;

        MonoSingleton<SoundManager>.instance.SetBgmVolume(pbBgm.value);

        // Zero is not remembered, so dragging to 0 keeps the earlier level for the next unmute.
        if (pbBgm.value > 0f)
            m_fBgmVolume = pbBgm.value;

        // Keeps the toggle in step with the slider: dragging to 0 turns music off and dragging
        // above 0 turns it back on, through the toggle's own click handling.
        if ((tgBgm.value && pbBgm.value == 0f) || (!tgBgm.value && pbBgm.value > 0f))
            tgBgm.OnClick();
    }

    public void OnChangeSoundVolume()
    {
        if (!m_bOnChangable)
            return;

        // Unlike music, the volume goes to SoundManager only when it is above zero; reaching 0
        // mutes through the toggle instead.
        if(pbSound.value > 0f)
        {
            MonoSingleton<SoundManager>.instance.SetSoundVolume(pbSound.value);
            m_fSoundVolume = pbSound.value;
        }

        if ((tgSound.value && pbSound.value == 0f) || (!tgSound.value && pbSound.value > 0f))
            tgSound.OnClick();
    }

    public void OnToggleEffect()
    {
        if (!m_bOnChangable)
            return;

        MonoSingleton<SoundManager>.instance.SetMuteEffect(!tgSound.value);
        pbSound.value = tgSound.value ? m_fSoundVolume : 0f;
        objJackpotDisable.SetActive(!tgSound.value || !MonoSingleton<DataManager>.instance.bRevival_Profit);
    }

    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    string m_szPatchTestUrl = "https://drive.google.com/file/d/FILE_ID_PLACEHOLDER/view?usp=sharing";
    /// <summary>
    /// Turns the share link into a direct download, saves the bytes as a zip in the download
    /// folder, then starts the other app; on failure it only logs.
    /// </summary>
    IEnumerator coPatchTest()
    {
        string url = GetGoogleDriveDownloadLinkFromUrl(m_szPatchTestUrl);
        Debug.LogFormat("> File : {0}", url);

        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            yield return uwr.SendWebRequest();
            if (uwr.result == UnityWebRequest.Result.Success)
            {
                string szSave = string.Format("{0}/{1}.zip", GetDownloadFolder(), "mCareTable");
                Debug.LogFormat("> Save : {0}", szSave);
                System.IO.File.WriteAllBytes(szSave, uwr.downloadHandler.data);

                Debug.LogFormat(">> Save Apk : {0} {1}", szSave, uwr.downloadHandler.data.Length);
                RunApp();
            }
            else
            {
                Debug.Log(">> Error ");
            }
        }
    }

    public static string GetDownloadFolder()
    {
        // Removes every "Android" from the persistent data path, keeps the text before the first
        // double slash and appends /Download. For example,
        // /storage/emulated/0/Android/data/pkg/files becomes /storage/emulated/0//data/pkg/files,
        // and the result is /storage/emulated/0/Download.
        return Application.persistentDataPath.Replace("Android", "").Split(new string[] { "//" }, StringSplitOptions.None)[0] + "/Download";
    }

    void RunApp()
    {
        // Gets the launch intent for the named package from the Unity player's current Android
        // activity and starts it; this needs an Android runtime.
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", "com.sec.android.app.myfiles");

        activity.Call("startActivity", launchIntent);
    }

    private static string GetGoogleDriveDownloadLinkFromUrl(string url)
    {
        // Accepts two link shapes. The first is an id= parameter that ends at & or at the end of
        // the string. The second is a file/d/ segment that ends at /, ? or the end, so
        // file/d/ABC/view gives ABC. Any other shape returns an empty string. An id= found at
        // index 0 falls through to the second shape.
        int start = url.IndexOf("id=");
        int end;

        if (start > 0)
        {
            start += 3;

            end = url.IndexOf('&', start);

            if (end < 0)
            {
                end = url.Length;
            }
        }
        else
        {
            start = url.IndexOf("file/d/");

            if (start < 0)
            {
                return string.Empty;
            }

            start += 7;

            end = url.IndexOf('/', start);

            if (end < 0)
            {
                end = url.IndexOf('?', start);

                if (end < 0)
                {
                    end = url.Length;
                }
            }
        }

        return string.Format("https://drive.google.com/uc?id={0}&export=download", url.Substring(start, end - start));
    }
}
