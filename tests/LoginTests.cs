/*
 * Runs the host against a GameServer inside the test process, on a free loopback port, with a
 * Remote Config file written to disk for each start. Online.Start stops any previous server,
 * brings up a new one, writes the default config keys plus any overrides, and starts the chosen
 * scene. The other helpers call handlers and run frames until a condition holds. LoginJobTests
 * follow guest, QR-wallet and referrer log-ins, the admin lobby, reconnecting and forced quits,
 * using Server.Scan and Server.Push to act as the wallet and the server. LoginRuleTests check that
 * maintenance, a blocked version and a newer version stop at a dialog before the remote check
 * passes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// The stand-in game server in the test process on a free port, and a start of the host against it.
static class Online
{
    /// <summary>
    /// Server and Url are shared by all tests in the process. Each Start replaces both, and the
    /// reconnect test restarts the same Server on the same Url.
    /// </summary>
    public static GameServer Server;
    public static string Url;

    /// remote: the Remote Config keys that differ from a current version with nothing to say.
    public static void Start(string scene = "Login", params (string key, string value)[] remote)
    {
        Server?.Stop();
        // Thirty steps with 10 ms sleeps give about 300 ms of frames.
        for (int i = 0; i < 30; i++) { Engine.Step(); System.Threading.Thread.Sleep(10); }    // the old world's last events
        // Binding port 0 makes the OS pick a free port. The listener is stopped right away so
        // GameServer can bind that port under the URL built from it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "ws://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The empty Log delegate discards the server's log output.
        Server = new GameServer { Log = _ => { } };
        Server.Start(Url);
        // The URL is placed in the SOCIALDICE_URL_WSS environment variable before the host starts.
        Environment.SetEnvironmentVariable("SOCIALDICE_URL_WSS", Url);

        // The defaults mean no update and no maintenance. Version equals BUNDLE_VERSION,
        // Version_Block is 0, and CheckTime is empty. The Inform time and the Url_Ftp base are
        // checked by the guest test and the app-button test.
        var keys = new System.Collections.Generic.Dictionary<string, string>
        {
            ["Version"] = Define.BUNDLE_VERSION.ToString(), ["Version_Block"] = "0", ["CheckTime"] = "",
            ["Inform"] = "Server check at [15:00]", ["Url_Ftp"] = "http://127.0.0.1:1/download",
        };
        // Overrides replace defaults by key. If a key is given twice, the later value wins.
        foreach (var (key, value) in remote) keys[key] = value;
        // A fresh, created folder on every start, so the config file below can be written into it.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "SocialDiceTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Application.persistentDataPath);
        // SettingsPath is pointed into the new folder, and the file holds all keys as one JSON
        // object.
        Unity.Services.RemoteConfig.RemoteConfigService.SettingsPath = Path.Combine(Application.persistentDataPath, "RemoteConfig.json");
        File.WriteAllText(Unity.Services.RemoteConfig.RemoteConfigService.SettingsPath, Newtonsoft.Json.JsonConvert.SerializeObject(keys));

        Global.LOBBY_START = false;         // a new process each start
        GameHost.Start(scene, true);
        Engine.Run(0.3f);
    }

    /// <summary>
    /// Being in the Lobby scene is not enough. InLobby turns true only once the all-chat shows a
    /// Sit at Table line, meaning the player is seated.
    /// </summary>
    public static bool InLobby => SceneManager.GetActiveScene().name == "Lobby" && Lobby.Manager.m_ChatWindow != null
        && Lobby.Manager.m_ChatWindow.tlAll.lines.Any(l => l.Contains("Sit at Table"));

    public static QrEncodePanel Qr => MonoSingleton<CommonManager>.instance.m_QrPanel;
    public static MsgBox Box => MonoSingleton<MsgBox>.instance;
    public static DataManager Data => MonoSingleton<DataManager>.instance;

    /// The Lobby played directly online, logged in as the server's admin, at a table.
    public static void StartLobby()
    {
        // Opening the Lobby scene directly skips the Login screen. Up to 20 s is allowed to
        // connect and sit.
        Start("Lobby");
        Engine.Run(20f, () => InLobby);
    }

    /// A tap, then frames: until the answer is in (at most 20 s), or 0.3 s.
    public static void Tap(string target, string name = null, Func<bool> until = null)
    {
        GameHost.Call(target, name);
        // With no condition the tap just gets 0.3 s of frames. With one, frames run until it
        // holds, for up to 20 s.
        Engine.Run(until == null ? 0.3f : 20f, until);
    }

    /// What an action prints (the OpenURL and Debug stand-ins print).
    public static string Printed(Action action)
    {
        // Console.Out is swapped for a StringWriter. The finally block restores it even if the
        // action throws, so later output still reaches the console.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    public static void GuestIntoLobby()
    {
        Start();
        GameHost.Call("LoginManager.OnClickGuestin", null);
        Engine.Run(20f, () => InLobby);
    }

    /// The QR log-in up to the QR image.
    public static void ShowLoginQr()
    {
        // The texture shown before the click is kept, so a second call waits for a new QR image
        // instead of accepting the old one.
        var before = Qr.txImage.mainTexture;
        GameHost.Call("LoginManager.OnClickLogin", null);
        Engine.Run(20f, () => Qr.txImage.mainTexture != null && Qr.txImage.mainTexture != before);
    }

    /// <summary>
    /// A dialog counts only when the message root and its BOX tab are both active.
    /// </summary>
    public static bool DialogShown => Box.objMsgRoot.activeSelf && Box.objTab[(int)eBoxTabType.BOX].activeSelf;
}

public class LoginJobTests
{
    [Fact]
    public void A_guest_gets_the_rooms_passes_the_remote_config_and_sits_at_a_table_in_the_Lobby()
    {
        Online.GuestIntoLobby();

        Assert.True(Online.InLobby);
        Assert.True(MonoSingleton<Global>.instance.IS_INIT_REMOTE_PASS);
        Assert.True(Online.Data.IS_GUEST);
        Assert.Equal("Guest", Lobby.Text("labelNickname"));
        // The expected label depends on the machine's time zone. For example, at UTC+1 the 06:00
        // UTC time gives 7:00.
        var local = DateTime.SpecifyKind(DateTime.Today.AddHours(6), DateTimeKind.Utc).ToLocalTime();   // 15:00 KST
        Assert.Equal($"Server check at [{local.Hour}:{local.Minute:D2}]", Lobby.Text("labelInform"));
    }

    [Fact]
    public void The_wallet_QR_signs_in_asks_for_a_mentor_and_the_mentor_goes_to_the_server()
    {
        Online.Start();
        Online.ShowLoginQr();

        Assert.Same(Online.Qr.m_qrController.lastTexture, Online.Qr.txImage.mainTexture);
        // 21 modules is the side of the smallest QR symbol, so a narrower texture could not hold a
        // code.
        Assert.True(((Texture2D)Online.Qr.txImage.mainTexture).width >= 21);
        Assert.Equal("Login", Online.Qr.labelTitle.text);
        Engine.Run(1f);
        Assert.True(Online.Qr.objUiRoot.activeSelf);        // polled, until the wallet scans it
        // Scan plays the wallet. After it, the player is named Player_1, the QR panel closes and
        // the mentor dialog opens.
        Online.Server.Scan();
        var login = MonoSingleton<LoginManager>.instance;
        Engine.Run(20f, () => login.objMentorDlg.activeSelf);
        Assert.True(login.objMentorDlg.activeSelf);
        Assert.False(Online.Qr.objUiRoot.activeSelf);
        Assert.Equal("Player_1", Online.Data.USER_NICKNAME);

        // The typed mentor name is sent with OnClickMentorSend, and the server's record for
        // Player_1 keeps it.
        GameHost.Set("LoginManager.inputMentor", "Admin");
        GameHost.Call("LoginManager.OnClickMentorSend", null);
        Engine.Run(20f, () => Online.InLobby);

        Assert.True(Online.InLobby);
        Assert.Equal("Admin", Online.Server.Find("Player_1").szMentorName);
        Assert.Equal("10,000", Lobby.Text("labelMyChip"));
    }

    [Fact]
    public void Closing_the_QR_cancels_the_log_in_and_an_expired_QR_says_so()
    {
        Online.Start();
        Online.ShowLoginQr();
        // The panel is closed before the wallet scans, so the later scan must not sign anyone in,
        // and the login buttons come back.
        GameHost.Call("QrEncodePanel.OnClickClose", null);
        Online.Server.Scan();
        Engine.Run(1f);
        Assert.True(MonoSingleton<LoginManager>.instance.objButtons.activeSelf);
        Assert.False(MonoSingleton<LoginManager>.instance.objMentorDlg.activeSelf);     // no one signed in

        Online.ShowLoginQr();
        // Moving the expiry into the past and running a second of frames lets the panel mark the
        // QR expired before the late scan.
        Online.Qr.m_dtExpired = DateTime.Now.AddSeconds(-1);
        Engine.Run(1f);
        Online.Server.Scan();
        Engine.Run(1f);
        Assert.Equal("Expired", Online.Qr.labelStatus.text);
        Assert.False(Online.Qr.txImage.gameObject.activeSelf);
        Assert.False(MonoSingleton<LoginManager>.instance.objMentorDlg.activeSelf);
    }

    [Fact]
    public void A_skipped_mentor_is_sent_as_a_question_mark_and_a_referrer_in_the_URL_skips_the_dialog_once()
    {
        Online.Start();
        Online.ShowLoginQr();
        Online.Server.Scan();
        Engine.Run(20f, () => MonoSingleton<LoginManager>.instance.objMentorDlg.activeSelf);
        // Skipping the dialog sends a question mark as the mentor name.
        GameHost.Call("LoginManager.OnClickMentorSKip", null);
        Engine.Run(20f, () => Online.InLobby);
        Assert.Equal("?", Online.Server.Find("Player_1").szMentorName);

        // The page URL carries a ref parameter for the second start only. The finally block
        // empties it so later tests start without one.
        Application.absoluteURL = "https://game.example/?ref=CODE7";
        try
        {
            Online.Start();
            Online.ShowLoginQr();
            Online.Server.Scan();
            Engine.Run(20f, () => Online.InLobby);
        }
        finally { Application.absoluteURL = ""; }
        Assert.True(Online.InLobby);
        // Reaching the Lobby without a mentor tap shows the dialog was skipped. The referrer
        // reached the server, and the pending referrer was cleared.
        Assert.Equal("CODE7", Online.Server.Find("Player_1").szReferrer);
        Assert.Equal("", PlayerPrefsManager.PENDING_REFERRER);
    }

    [Fact]
    public void The_Lobby_played_directly_online_logs_in_as_the_admin_and_sits_at_a_table()
    {
        Online.StartLobby();

        Assert.True(Online.InLobby);
        Assert.Equal("Admin", Lobby.Text("labelNickname"));
        Assert.True(Online.Data.IS_ADMIN_USER);
        Assert.False(MonoSingleton<Global>.instance.IS_EMUL_SERVER);
    }

    [Fact]
    public void The_lobbys_log_in_button_goes_back_to_the_login_screen_which_starts_the_QR_log_in()
    {
        Online.GuestIntoLobby();

        GameHost.Call("LobbyManager.OnClickLogin", null);
        Engine.Run(20f, () => Online.Qr.objUiRoot.activeSelf);

        Assert.Equal("Login", SceneManager.GetActiveScene().name);
        Assert.False(Online.Data.IS_GUEST);
        Assert.Equal("Login", Online.Qr.labelTitle.text);
    }

    [Fact]
    public void A_lost_server_shows_the_disconnect_sign_and_the_client_rejoins_when_it_is_back()
    {
        Online.GuestIntoLobby();
        var common = MonoSingleton<CommonManager>.instance;

        Online.Server.Stop();
        Engine.Run(20f, () => common.objDisconnect.activeSelf);
        Assert.True(common.objDisconnect.activeSelf);
        // Clearing the all-chat means InLobby turns true again only on a new Sit at Table line
        // from the rejoin.
        Lobby.Manager.m_ChatWindow.tlAll.Clear();
        Online.Server.Start(Online.Url);
        Engine.Run(30f, () => Online.InLobby);

        Assert.True(Online.InLobby);
        Assert.False(common.objDisconnect.activeSelf);
        Assert.Equal(10, MonoSingleton<WebSocketManager>.instance.CONNECT_FROM);
    }

    [Fact]
    public void The_app_buttons_open_the_app_and_the_download_addresses()
    {
        Online.Start();
        var output = Online.Printed(() =>
        {
            GameHost.Call("LoginManager.OnClickOpenApk", null);
            GameHost.Call("LoginManager.OnClickDownloadApk", null);
            GameHost.Call("LoginManager.OnClickDownloadPC", null);
        });

        // Splitting on newlines and trimming each line removes any carriage returns and the
        // trailing empty entry.
        Assert.Equal(new[] { "OpenURL: dicetest://gameClient", "OpenURL: http://127.0.0.1:1/download/Dice_10405.apk",
            "OpenURL: http://127.0.0.1:1/download/Dice_10405.zip" }, output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd()));
    }

    [Fact]
    public void A_pushed_KickOut_and_an_Invalid_Country_answer_end_the_game_after_their_dialog()
    {
        Online.GuestIntoLobby();
        // Push sends this raw JSON to the client as if the server had sent it on its own.
        Online.Server.Push("{\"Cmd\":\"KickOut\",\"data\":{\"szMsg\":\"Logged in elsewhere\"},\"Error\":\"\"}");
        Engine.Run(20f, () => Online.DialogShown);
        Assert.Equal("< Kick out>\nLogged in elsewhere", Online.Box.m_Box.labelMsgText.text);
        Engine.Run(0.5f);
        Assert.False(MonoSingleton<CommonManager>.instance.objDisconnect.activeSelf);    // not when kicked out
        GameHost.Call("MsgBox.OnClickOk", null);
        Assert.True(Engine.QuitRequested);

        // A fresh Start gives the second case a new server and a new process state after the quit.
        Online.Start();
        Online.ShowLoginQr();
        // The Invalid Country error arrives while the QR is shown. The QR panel is expected to
        // close under the dialog.
        Online.Server.Push("{\"Cmd\":\"GuestIn\",\"Error\":\"Invalid Country\"}");
        Engine.Run(20f, () => Online.DialogShown);
        Assert.Equal("It's not a serviceable area", Online.Box.m_Box.labelMsgText.text);
        Assert.False(Online.Qr.objUiRoot.activeSelf);
        GameHost.Call("MsgBox.OnClickOk", null);
        Assert.True(Engine.QuitRequested);
    }
}

public class LoginRuleTests
{
    static string RemoteDialog(params (string, string)[] remote)
    {
        // Starts the Login scene with the given config overrides and waits for a dialog. It
        // asserts the remote check did not pass and returns the dialog text.
        Online.Start("Login", remote);
        Engine.Run(20f, () => Online.DialogShown);
        Assert.False(MonoSingleton<Global>.instance.IS_INIT_REMOTE_PASS);
        return Online.Box.m_Box.labelMsgText.text;
    }

    [Fact]
    public void The_remote_config_stops_for_maintenance_a_blocked_version_and_an_update()
    {
        Assert.Equal("Server maintenance\n(09:00 ~ 10:00)", RemoteDialog(("CheckTime", "09:00 ~ 10:00")));
        // A non-empty CheckTime also sets IS_UNDER_INSPECTION.
        Assert.True(MonoSingleton<Global>.instance.IS_UNDER_INSPECTION);
        GameHost.Call("MsgBox.OnClickOk", null);
        Assert.True(Engine.QuitRequested);

        // A Version_Block equal to the running BUNDLE_VERSION asks for a reinstall.
        Assert.Equal("Please install it again", RemoteDialog(("Version_Block", Define.BUNDLE_VERSION.ToString())));
        GameHost.Call("MsgBox.OnClickOk", null);
        Assert.True(Engine.QuitRequested);

        // A remote Version one above the bundle shows both numbers in the update dialog and is
        // kept in Global.REMOTE_VERSION.
        int next = Define.BUNDLE_VERSION + 1;
        Assert.Equal($"I need an update\n({Define.BUNDLE_VERSION} -> {next})", RemoteDialog(("Version", next.ToString())));
        Assert.Equal(next, Global.REMOTE_VERSION);
    }
}
