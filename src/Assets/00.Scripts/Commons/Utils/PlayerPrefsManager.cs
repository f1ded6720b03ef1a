/*
 * Exposes each stored setting as a static property over PlayerPrefs, with its own key and a
 * default returned while the key is absent; booleans are stored as ints 1 and 0. Push flags use
 * one key per PushType, "PUSH_" plus the member name, and the methods here only ever set them to
 * true.
 */
using UnityEngine;

public static class PlayerPrefsManager
{
    /// <summary>
    /// Only a stored 1 reads as true: a 2 written by other code reads false, and a missing key
    /// reads back def.
    /// </summary>
    static bool GetBool(string key, bool def) { return PlayerPrefs.GetInt(key, def ? 1 : 0) == 1; }
    static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }

    public static bool AUTO_BET { get { return GetBool("AUTO_BET", false); } set { SetBool("AUTO_BET", value); } }
    public static bool IS_JACKPOT_SOUND { get { return GetBool("IS_JACKPOT_SOUND", true); } set { SetBool("IS_JACKPOT_SOUND", value); } }
    public static bool IS_TABLE_COLOR { get { return GetBool("IS_TABLE_COLOR", true); } set { SetBool("IS_TABLE_COLOR", value); } }
    public static bool MUTE_BGM { get { return GetBool("MUTE_BGM", false); } set { SetBool("MUTE_BGM", value); } }
    public static bool MUTE_SOUND { get { return GetBool("MUTE_SOUND", false); } set { SetBool("MUTE_SOUND", value); } }
    public static bool RANKER_AUTO_RESET { get { return GetBool("RANKER_AUTO_RESET", false); } set { SetBool("RANKER_AUTO_RESET", value); } }
    public static bool RANKER_AUTO_STOP { get { return GetBool("RANKER_AUTO_STOP", false); } set { SetBool("RANKER_AUTO_STOP", value); } }
    /// <summary>
    /// Volumes read 1 until saved; nothing here limits the stored range.
    /// </summary>
    public static float VOLUME_BGM { get { return PlayerPrefs.GetFloat("VOLUME_BGM", 1f); } set { PlayerPrefs.SetFloat("VOLUME_BGM", value); } }
    public static float VOLUME_SOUND { get { return PlayerPrefs.GetFloat("VOLUME_SOUND", 1f); } set { PlayerPrefs.SetFloat("VOLUME_SOUND", value); } }
    public static int CHIP_UNIT { get { return PlayerPrefs.GetInt("CHIP_UNIT", 1); } set { PlayerPrefs.SetInt("CHIP_UNIT", value); } }
    public static int INSTALL_APK_VERSION { get { return PlayerPrefs.GetInt("INSTALL_APK_VERSION", 0); } set { PlayerPrefs.SetInt("INSTALL_APK_VERSION", value); } }
    public static int ROOM_ID { get { return PlayerPrefs.GetInt("ROOM_ID", 0); } set { PlayerPrefs.SetInt("ROOM_ID", value); } }
    public static int TAB_ADMIN { get { return PlayerPrefs.GetInt("TAB_ADMIN", 0); } set { PlayerPrefs.SetInt("TAB_ADMIN", value); } }
    public static int TAB_EVENT { get { return PlayerPrefs.GetInt("TAB_EVENT", 0); } set { PlayerPrefs.SetInt("TAB_EVENT", value); } }
    public static int TAB_RANK { get { return PlayerPrefs.GetInt("TAB_RANK", 0); } set { PlayerPrefs.SetInt("TAB_RANK", value); } }
    public static string PENDING_REFERRER { get { return PlayerPrefs.GetString("PENDING_REFERRER", ""); } set { PlayerPrefs.SetString("PENDING_REFERRER", value); } }

    // 새 소식 표시(push mark)를 한 번 보면 끈다.
    public static bool IsPushDisable(PushType t)
    {
        // For PushType.Lotto the key is "PUSH_Lotto"; a flag never set reads false.
        return GetBool("PUSH_" + t, false);
    }

    // 이번에 꺼졌으면 true
    public static bool SetPushDisable(PushType t)
    {
        // Returns false if the flag was already on, so a caller can tell the first disable from
        // later ones.
        if (IsPushDisable(t))
            return false;
        SetBool("PUSH_" + t, true);
        return true;
    }
}
