/*
 * Admin tool panel. It can grant chips after a yes/no dialog and send cheat commands, either fixed
 * or typed into an input. It can also leave the room, close the socket and return to login.
 */
using UnityEngine;


public class AdminPanel : MonoBehaviour
{
    public UIInput inputCheat;

    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    public void OnClickAdminGetChip()
    {
        MsgBox.instance.Admin_DialogYesNo("정말로 Chip을 받겠습니까?", (bOk) =>
        {
            if (bOk)
            {
                WebSocketManager.instance.SendPacket_AdminGetPoint((bS) =>
                {
                    Debug.LogFormat("> GetPoint 100 : {0}", bS);
                    OnClickClose();
                });
            }
        });
    }

    public void OnClickFreeUser()
    {
        string cheat = "FreeUser 1";
        WebSocketManager.instance.Request_AdminCheat(cheat, (bS) =>
        {
        });
    }

    public void OnClickServerResult()
    {
        TelegramPlugin.shareReferralLink("");
    }

    public void OnClickBetTimeChange()
    {
    }

    public void OnClickSimulate()
    {
        // The room is left before the socket is closed, and only then does the game go back to
        // login.
        WebSocketManager.instance.Send_LeaveRoom(false);
        WebSocketManager.instance.Close();
        CommonManager.instance.GotoLogin(false);
    }

    public void OnSubmitCheat()
    {
        // Symbols are stripped first, and empty input sends nothing.
        string cheat = NGUIText.StripSymbols(inputCheat.value);
        if (!string.IsNullOrEmpty(cheat))
        {
            WebSocketManager.instance.Request_AdminCheat(cheat, (bS) =>
            {
                // The command is echoed to the chat window only when the server reports success.
                if (bS) LobbyManager.instance.m_ChatWindow.AddSystemMsg("# " + cheat);
            });

            // The input is cleared right after sending, before any reply arrives.
            inputCheat.value = string.Empty;
            inputCheat.isSelected = false;
        }
    }
}
