// The Login scene: the log-in buttons and the mentor dialog, and the managers that it keeps into the Lobby scene
// (the patcher, the message box, the connection with its QR panel and disconnect sign, the Telegram bridge).
using System.Linq;
using UnityEngine;
using static SceneKit;

public static class LoginScene
{
    public static void Build()
    {
        if (Object.FindObjectOfType<Global>(true) == null)
            BuildManagers();

        var login = Add<LoginManager>("LoginManager", Obj("UI Root").transform);
        login.objButtons = Obj("Buttons", login);
        login.objMentorDlg = Obj("MentorDlg", login);
        login.inputMentor = Add<UnityEngine.UI.InputField>("inputMentor", login.objMentorDlg.transform);
        FillPlaceholders();
    }

    /// The managers, kept from scene to scene.
    public static void BuildManagers()
    {
        // Global must stay in this list: both scenes test for Global to decide whether to build
        // these again.
        var managers = new Component[]
        {
            Add<Global>("Global"), Add<DataManager>("DataManager"), Add<TableManager>("TableManager"),
            Add<WebSocketManager>("WebSocketManager"), BuildSound(), BuildMsgBox(),
            BuildCommon(), Add<Patcher>("Patcher"),
            Add<TelegramPlugin>("TelegramPlugin"),      // the Telegram web app's events arrive at this object
        };
        // Each manager is its own root object, so each one is kept across scene loads.
        foreach (var manager in managers) Object.DontDestroyOnLoad(manager.gameObject);
    }

    /// The clips the game plays by name (blank: there is no sound here).
    static SoundManager BuildSound()
    {
        var sound = Add<SoundManager>("SoundManager");
        // One clip for each eSound name, in declaration order, then "Lobby" and "Show". Each clip
        // is one silent sample at 44100 Hz.
        sound.m_clips = System.Enum.GetNames(typeof(eSound)).Concat(new[] { "Lobby", "Show" })
                                   .Select(name => AudioClip.Create(name, 1, 1, 44100, false)).ToArray();
        return sound;
    }

    static CommonManager BuildCommon()
    {
        var common = Add<CommonManager>("CommonManager");
        common.objDisconnect = Obj("Disconnect", common, false);
        // Inactive at load; its label reads "Reconnecting".
        Label("labelDisconnect", common.objDisconnect.transform, "Reconnecting");
        var qr = common.m_QrPanel = Add<QrEncodePanel>("QrEncodePanel", common);
        qr.m_qrController = qr.gameObject.AddComponent<QRCodeEncodeController>();
        qr.objUiRoot = Obj("QrRoot", qr);
        qr.txImage = Add<UITexture>("txImage", qr.objUiRoot.transform);
        qr.labelTitle = Label("labelTitle", qr.objUiRoot.transform);
        qr.labelRemainTime = Label("labelRemainTime", qr.objUiRoot.transform);
        qr.labelStatus = Label("labelStatus", qr.objUiRoot.transform);
        return common;
    }

    static MsgBox BuildMsgBox()
    {
        var box = Add<MsgBox>("MsgBox");
        box.objMsgRoot = Obj("MsgRoot", box, false);
        // objTab comes sized by MsgBox; tab i is named after eBoxTabType value i. A value that is
        // not defined takes its number as its name.
        for (int i = 0; i < box.objTab.Length; i++)
            box.objTab[i] = Obj(((eBoxTabType)i).ToString(), box.objMsgRoot.transform);
        var tab = box.objTab[(int)eBoxTabType.BOX].transform;
        box.m_Box.labelMsgText = Label("labelMsgText", tab);
        box.m_Box.objOkBtn = Obj("OkBtn", tab);
        box.m_Box.labelOkBtnText = Label("labelOkBtnText", box.m_Box.objOkBtn.transform);
        box.m_Box.objCancelBtn = Obj("CancelBtn", tab);
        box.m_Box.labelCancelBtnText = Label("labelCancelBtnText", box.m_Box.objCancelBtn.transform);
        box.m_Bar.labelText = Label("labelText", box.objTab[(int)eBoxTabType.BAR].transform);
        box.m_Input.labelMsgText = Label("labelMsgText", box.objTab[(int)eBoxTabType.INPUT].transform);
        box.m_Waiting.labelText = Label("labelText", box.objTab[(int)eBoxTabType.WAITING].transform);
        return box;
    }
}
