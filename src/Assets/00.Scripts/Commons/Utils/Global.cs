/*
 * Holds values shared across the game: static fields for platform and remote settings, and
 * instance fields on the Global singleton for server URLs, packet version, room id and mode flags.
 * tryInitLoad gates the one-time table load through TableManager.
 */
using System;
using UnityEngine;

public class Global : MonoSingleton<Global>
{
    public static bool IS_SERVICE = true;
    public static bool LOBBY_START = false;
    public static int eFLATFORM = 0;            // 0:PC, 1:Android, 2:WebGL
    public static int REMOTE_VERSION;
    public static string REMOTE_FTP_URL = "";
    public static string REMOTE_INFORM = "";
    public static string WALLET_ID = "com.numine.wallet";
    public static string WALLET_URL = "wallet.numine.io";
    public static string WEBGL_BROWSER = "";
    public static string WEBGL_FLATFORM = "";
    public static Color COLOR_CHIP = new Color(1f, 0.88f, 0.2f);
    public static Color COLOR_MINE = new Color(0.3f, 0.85f, 1f);

    // 서버 주소: 설정(환경변수)이 없으면 이 컴퓨터
    public string URL_WSS = Environment.GetEnvironmentVariable("SOCIALDICE_URL_WSS") ?? "ws://127.0.0.1:8080";
    /// <summary>
    /// Each variable is read once, as the component is built; one set to an empty string stays
    /// empty, since ?? only replaces null.
    /// </summary>
    public string URL_HTTPS = Environment.GetEnvironmentVariable("SOCIALDICE_URL_HTTPS") ?? "http://127.0.0.1:8080";
    public string URL_LANDING = Environment.GetEnvironmentVariable("SOCIALDICE_URL_LANDING") ?? "";
    public int PACKET_VER = 1;
    public int ROOM_ID = 0;

    public bool IS_EMUL_SERVER;
    public bool IS_ADMIN_MODE;
    public bool IS_INIT_REMOTE_PASS;
    public bool IS_UNDER_INSPECTION;
    public bool IS_KICKOUT;
    public bool IS_CANT_INPUT;
    public bool IS_MOBILE;
    public bool IS_MOBILE_WEBGL;
    public bool IS_PC_WEBGL;
    public bool IS_ANDROID_WEBGL;

    bool m_bInitLoad;

    // 처음 한 번만 테이블을 읽는다. 읽었으면 true
    public bool tryInitLoad()
    {
        if (m_bInitLoad)
            return false;

        // Set before loading, so if LoadDataAll throws, later calls still return false and do not
        // retry.
        m_bInitLoad = true;
        MonoSingleton<TableManager>.instance.LoadDataAll();
        return true;
    }
}
