/*
 * Builds wallet-app deep links and wraps Android app-launch and restart calls. The static URL
 * fields are set once, on first use of the class, from MonoSingleton<Global>.instance, so Global
 * must already exist at that point. The cMeta* request classes copy the game code, browser,
 * platform and account values when each object is constructed, and each carries a fixed type tag.
 * Each RunWalletApp_* method puts its values into a slash-separated path and passes it to
 * RunWalletApp_Common, which prefixes https and Global.WALLET_URL and opens it. RunApp and Restart
 * use the Unity Android Java bridge, so they work only on Android.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using static DataManager;

public class HttpManager : MonoSingleton<HttpManager>
{
    public static string TOKEN_NAME = "NUMI";
    public static string GCD = "YOUR_GAME_CODE";

    /// <summary>
    /// Static initializers run once, before the class is first used, so these URLs keep whatever
    /// URL_HTTPS held at that moment.
    /// </summary>
    public static string URL_LOGIN_EMAIL = MonoSingleton<Global>.instance.URL_HTTPS + "/api/users/emailLogin";
    public static string URL_LOGIN_TOKEN = MonoSingleton<Global>.instance.URL_HTTPS + "/api/users/googleLogin";
    public static string URL_GOOGLE_RESISTER = MonoSingleton<Global>.instance.URL_HTTPS + "/api/users/register";

    /// <summary>
    /// pktLoginTokenReq copies this into szToken when each request is constructed, so it must be
    /// set before a login request is built.
    /// </summary>
    public static string META_TOKEN = null;

    #region -------------------------------- Wallet --------------------------------
    [System.Serializable] public class cMetaGetQidAck { public string qid; }

    /// <summary>
    /// The field initializers read GCD, the Global WebGL values and DEVICE_UID at construction, so
    /// later changes to those statics do not affect objects that already exist.
    /// </summary>
    [System.Serializable]
    public class cMetaLoginGetQid
    {
        public string qid;

        public string type = "login";
        public string gcd = GCD;
        public string browser = Global.WEBGL_BROWSER;
        public string platform = Global.WEBGL_FLATFORM;
        public string deviceId = DataManager.DEVICE_UID;
    }
    [System.Serializable]
    public class cMetaBuyChipGetQid
    {
        public string num;
        public string tradeId;

        public string type = "UseToken";
        public string tokenName = TOKEN_NAME;
        public string gcd = GCD;
        public string browser = Global.WEBGL_BROWSER;
        public string platform = Global.WEBGL_FLATFORM;
    }

    [System.Serializable]
    public class cMetaNftMintGetQid
    {
        public string imageHash;
        public string metaHash;
        public string tradeId;

        public string type = "nft-minting";
        public string gcd = GCD;
        public string browser = Global.WEBGL_BROWSER;
        public string platform = Global.WEBGL_FLATFORM;
        /// <summary>
        /// Reads DataManager.instance.USER_ACCOUNT at construction, so DataManager must exist
        /// before this class is instantiated.
        /// </summary>
        public string name = DataManager.instance.USER_ACCOUNT;
    }

    [System.Serializable]
    public class cMetaNftRedeemGetQid
    {
        public string tokenId;

        public string type = "nft-burn";
        public string gcd = GCD;
        public string browser = Global.WEBGL_BROWSER;
        public string platform = Global.WEBGL_FLATFORM;
        public string name = DataManager.instance.USER_ACCOUNT;
    }

    public void RunWalletApp_Login(string szQid)
    {
        // Segment order is login/game code/platform/browser/qid/device id; the values are inserted
        // without any URL escaping.
        var szCommon = $"login/{GCD}/{Global.WEBGL_FLATFORM}/{Global.WEBGL_BROWSER}/{szQid}/{DataManager.DEVICE_UID}";
        RunWalletApp_Common(szCommon);
    }

    public void RunWalletApp_BuyPoint(double nAmount, string tradeId)
    {
        // nAmount is formatted by string interpolation, which uses the current culture; for
        // example 12.5 becomes "12.5" in an invariant-style culture.
        var szCommon = $"buy-point/{GCD}/{Global.WEBGL_FLATFORM}/{Global.WEBGL_BROWSER}/{TOKEN_NAME}/{nAmount}/{tradeId}";
        RunWalletApp_Common(szCommon);
    }

    public void RunWalletApp_ChargeChip()
    {
        var szCommon = $"swap/{GCD}/{Global.WEBGL_FLATFORM}/{Global.WEBGL_BROWSER}/{TOKEN_NAME}";
        RunWalletApp_Common(szCommon);
    }

    public void RunWalletApp_NftMint(pktNft_MintAck pkt)
    {
        // The path order is trade id, then image hash, then meta hash, taken from the mint ack.
        var szCommon = $"nft-minting/{GCD}/{Global.WEBGL_FLATFORM}/{Global.WEBGL_BROWSER}/{pkt.tradeId}/{pkt.imageHash}/{pkt.metaHash}";
        RunWalletApp_Common(szCommon);
    }

    public void RunWalletApp_NftRedeem(string szTokenId)
    {
        var szCommon = $"nft-burn/{GCD}/{Global.WEBGL_FLATFORM}/{Global.WEBGL_BROWSER}/{szTokenId}";
        RunWalletApp_Common(szCommon);
    }

    void RunWalletApp_Common(string szCommon)
    {
        var szAppLink = $"https://{Global.WALLET_URL}/{szCommon}";

        // Both branches open the same link, so the install check only chooses a branch and does
        // not change what is opened.
        if (CommonManager.IsAppInstalled(Global.WALLET_ID))
        {
            UnityEngine.Application.OpenURL(szAppLink);
        }
        else
        {
            UnityEngine.Application.OpenURL(szAppLink);
        }
    }

    public void onDeepLinkActivated(string szUrl)
    {
        // Splitting on all three separators flattens the query; "app?a=1&b=2" gives app, a, 1, b,
        // 2, and the parts are only logged.
        var items = szUrl.Split('?', '=', '&');

        UnityEngine.Debug.LogFormat("# onDeepLinkActivated : {0}", szUrl);
        foreach (var i in items)
        {
            UnityEngine.Debug.Log(i);
        }
    }


    public readonly string MARKET_URL_PATH = "market://details?id=";
    public readonly string META_GATE_APP = "com.mgamewallet";

    /// <summary>
    /// Starts the META_GATE_APP package if the package manager returns a launch intent for it; a
    /// null intent means it is not installed, and the store page is opened instead.
    /// </summary>
    void RunApp()
    {
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject curActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");


        AndroidJavaObject packageManager = curActivity.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject intent = null;
        intent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", META_GATE_APP);

        if (intent != null)
        {
            curActivity.Call("startActivity", intent);
        }
        else
        {
            UnityEngine.Application.OpenURL($"{MARKET_URL_PATH}{this.META_GATE_APP}");
        }


        // Releases the Java references held by the bridge wrappers; intent is disposed only when
        // one was created.
        unity.Dispose();
        curActivity.Dispose();
        packageManager.Dispose();
        if (intent != null)
        {
            intent.Dispose();
        }
    }

    //앱 재시작
    public void Restart()
    {
        // Relaunches this app by scheduling an alarm for its own launch intent one second ahead,
        // then finishing the activity and killing the process; the alarm must be set before the
        // kill, or nothing would bring the app back.
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject curActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            //Android에서 실행한 인텐트 받아오기
            AndroidJavaObject packageManager = curActivity.Call<AndroidJavaObject>("getPackageManager");
            // A null launch intent would make the following setFlags call throw.
            AndroidJavaObject intent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage",
                UnityEngine.Application.identifier);
            intent.Call<AndroidJavaObject>("setFlags", 0x20000000); //FLAG_ACTIVITY_SINGLE_TOP
            //Android에서 PendingIntent.getActivity 받아오기
            AndroidJavaClass PendingIntent = new AndroidJavaClass("android.app.PendingIntent");
            AndroidJavaObject context =
                PendingIntent.CallStatic<AndroidJavaObject>("getActivity", curActivity, 0, intent, 0x08000000); //FLAG_UPDATE_CURRENT
            // AlarmManager 알람 설정
            AndroidJavaObject alarmManager = curActivity.Call<AndroidJavaObject>("getSystemService", "alarm");
            // The trigger time is wall-clock milliseconds now plus 1000, which gives the process
            // time to exit before the relaunch.
            long triggerAtTime = (new AndroidJavaClass("java.lang.System")).CallStatic<long>("currentTimeMillis") + 1000;
            alarmManager.Call("set", 1, triggerAtTime, context);
            UnityEngine.Debug.LogError("alarm_manager set time " + triggerAtTime);
            //종료
            curActivity.Call("finish");
            // Killing the process by its own pid ends the app at once; the pending alarm lives in
            // the system service and still fires.
            AndroidJavaClass process = new AndroidJavaClass("android.os.Process");
            int pid = process.CallStatic<int>("myPid");
            process.CallStatic("killProcess", pid);
        }
    }
    #endregion
}
