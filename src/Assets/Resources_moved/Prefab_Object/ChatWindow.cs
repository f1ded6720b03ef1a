/*
 * Chat panel: sends typed chat from the NGUI field, shows incoming chat in the all, chat and bet
 * text lists, and spends shout, emotion and emoticon items. Outgoing messages go through
 * Send_UserChat with a type number: none for plain text, 1 and 2 for free and item emoticons, 3
 * for shouts and 4 for emotions. Item actions first request item use and send only in the success
 * callback, then refresh the item counts. Incoming packets pack room number and chat type into
 * eType, and only types 0 and 9 are printed as text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ChatWindow : MonoBehaviour
{
	[Serializable]
	public class cShout 
	{
		public InputField InputShout_U;
		public GameObject objBoard;
	}
	public cShout m_Shout = new cShout();

	[Serializable]
	public class cItemCount 
	{
		public LabelWithShadow labelShout;
		public LabelWithShadow labelEmotion;
		public LabelWithShadow labelEmoticon;
	}

	public cItemCount m_ItemCount = new cItemCount();

	public UITextList tlAll;
	public UITextList tlChat;
	public UITextList tlBet;

	public UILabel labelInput;
	public GameObject objEmoticonPanel;

	public UIInput inputChat_N;
	public InputField InputChat_U;

	// Use this for initialization
	void Awake()
    {
		InputChat_U.gameObject.SetActive(false);
		inputChat_N.gameObject.SetActive(true);

		// On mobile WebGL, the component named WebGLInput on the shout field is turned off and
		// activate-on-select is disabled. A WebGLPromptInput is added only if none exists, and
		// confirming it submits the shout.
		if (m_Shout != null && m_Shout.InputShout_U != null)
		{
			if (Global.instance.IS_MOBILE_WEBGL)
			{
				var webGLInputComponent = m_Shout.InputShout_U.gameObject.GetComponent("WebGLInput") as Behaviour;
				if (webGLInputComponent != null) webGLInputComponent.enabled = false;
				m_Shout.InputShout_U.shouldActivateOnSelect = false;
			}

			if (m_Shout.InputShout_U.gameObject.GetComponent<WebGLPromptInput>() == null)
				m_Shout.InputShout_U.gameObject.AddComponent<WebGLPromptInput>().OnConfirmed = _ => OnSubmitShout_Ugui();
		}
    }
	
	void Start()
	{
		inputChat_N.label.maxLineCount = 1;

		CoroutineUtils.DelaySecondsRoutine(() =>
		{
			UIToggle.GetActiveToggle(6).value = true;
		}, 0.1f);
	}

    // Update is called once per frame
    void Update()
    {
		// Acts only when input is blocked, the screen is full, the app runs on Telegram and on
		// mobile WebGL: focusing the uGUI chat field leaves full screen and refreshes the dealer
		// view.
		if (Global.instance.IS_CANT_INPUT) 
		{
			if (!WebGLPlugin.IsFullScreen()) return;
			if (!DataManager.instance.IS_TELEGRAM) return;

			if (Global.instance.IS_MOBILE_WEBGL && InputChat_U.isFocused)
			{
				// 검증 대기 중 전체 화면 해제
				WebGLPlugin.ExitFullScreen();
				LobbyManager.instance.m_DealerControl.Refresh();
			}
		} 
    }

	public void OnClickFullScreen()
	{
		if (!DataManager.instance.IS_TELEGRAM) return;

		if (!Global.instance.IS_MOBILE_WEBGL) return;

		// Locks the screen only on Telegram on mobile WebGL, and only when not already in full
		// screen.
		if (!WebGLPlugin.IsFullScreen())
		{
			WebGLPlugin.ScreenLock();

			LobbyManager.instance.m_DealerControl.Refresh();
		}
	}

	public void OnSubmit_Ngui()
	{
		if (DataManager.instance.IS_GUEST)
		{
			MsgBox.instance.ShowStatusBar("Guest cannot use chat", 3f);
			return;
		}

		string szText = inputChat_N.value;

		if (szText.Length > 0)
		{
            string szFittered = NGUIText.StripSymbols(szText); // [F467K][-]
            
            if (!string.IsNullOrEmpty(szFittered))
            {
                // Editor 사용 시 명령
                if (Application.platform == RuntimePlatform.WindowsEditor && szFittered[0] == '/')
				{
					WebSocketManager.instance.Request_AdminCheat(szFittered.Substring(1), (bool bSuccess) =>
					{
					});
				}
				else
					WebSocketManager.instance.Send_UserChat(szFittered);

                inputChat_N.value = string.Empty;
            }
		}
	}

	public void OnSubmit_Ugui()
	{
		if (DataManager.instance.IS_GUEST) return;

		string szText = InputChat_U.text;

		if (szText.Length > 0)
		{
			string szFittered = NGUIText.StripSymbols(szText); // [F467K][-]

			if (!string.IsNullOrEmpty(szFittered))
			{
				WebSocketManager.instance.Send_UserChat(szFittered);

				InputChat_U.text = string.Empty;
			}
		}
	}

	public void AddSystemMsg(string szMsg)
	{
		tlAll.Add(szMsg);
	}

	public void AddJackpot(string szMsg)
	{
		tlAll.Add(szMsg);
	}

	public void AddChat(pktUserChat pkt)
    {
		// eType is room number times 10 plus chat type. For example, 37 is room 3, type 7, which
		// goes to UseChatItem, and 50 is room 5, type 0, which is printed. The room number must
		// index m_pRoomList.
		int nRoomNo = pkt.eType / 10;
		int nRoomType = (int)DataManager.instance.m_pRoomList[nRoomNo].pInfo.eType;

		int nChatType = pkt.eType % 10;
		if (nChatType == 0 || nChatType == 9)
		{
			// Messages from the current room are plain; others are greyed with an NGUI colour tag
			// and carry the room type in brackets.
			string szMsg = nRoomNo == Global.instance.ROOM_ID ? 
				string.Format("> {0} : {1}", pkt.szName, pkt.szMsg) :
				string.Format("[BBBBBB]> {0} : {1} [{2}][-]", pkt.szName, pkt.szMsg, nRoomType);
			tlChat.Add(szMsg);
			tlAll.Add(szMsg);
		}
		else
		{
			LobbyManager.instance.UseChatItem(pkt);
		}
		
	}

	public void AddBet(string szMsg)
	{
		tlBet.Add(szMsg);
	}

	#region Emoticon
	public void OnClickEmoticonBtn()
	{
		objEmoticonPanel.SetActive(!objEmoticonPanel.activeSelf);
	}

	public void OnClickEmoticon()
	{
		// The number after the underscore in the button name decides the path. 512 gives item 51
		// and emoticon 2, needs the item and is sent as type 2 after use. 510 and below are sent
		// as type 1 with no item.
		string szNo = UIButton.current.name.Split('_')[1];

		int nItemFull = Convert.ToInt32(szNo);
		int nItemNo = nItemFull / 10;

		if (nItemFull > 510)
		{
			if (DataManager.instance.IsItemUsable(nItemNo) == false)
			{
				MsgBox.instance.ShowStatusBar("You need the [Emoticon] item", 3.0f);
				return;
			}

			WebSocketManager.instance.Request_ItemUse(nItemNo, (bool bSuccess) =>
			{
				if (bSuccess)
				{
					LobbyManager.instance.RefreshItems();
					SendEmoticon(nItemFull % 10, 2);
				}
			});
		}
		else
			SendEmoticon(nItemFull % 10, 1);
	}

	private void SendEmoticon(int nItemNo, int nType)
    {
		string szTextId = (nItemNo % 10).ToString();
		WebSocketManager.instance.Send_UserChat(szTextId, nType);
		objEmoticonPanel.SetActive(false);
		UpdateItemCount();
	}
    #endregion

    #region Item
    public void OnClickItemTab()
    {
		this.UpdateItemCount();
    }

	/// <summary>
	/// Item 52 is the shout, 53 the emotion and 51 the emoticon item, the same numbers the item
	/// actions in this class spend.
	/// </summary>
	private void UpdateItemCount()
	{
		m_ItemCount.labelShout.SetText(DataManager.instance.GetItemCountStr(52));
		m_ItemCount.labelEmotion.SetText(DataManager.instance.GetItemCountStr(53));
		m_ItemCount.labelEmoticon.SetText(DataManager.instance.GetItemCountStr(51));
	}

	public void OnClickCloseShot()
    {
		m_Shout.InputShout_U.text = string.Empty;
		m_Shout.InputShout_U.transform.parent.gameObject.SetActive(false);
		m_Shout.InputShout_U.gameObject.SetActive(false);
		m_Shout.objBoard.SetActive(false);
	}

	public void OnClickItemShout()
	{
		if (DataManager.instance.IsItemUsable(52) == false)
		{
			MsgBox.instance.ShowStatusBar("You need the [Shout] item", 3.0f);
			return;
		}

		// On mobile WebGL the field is only selected, matching the activate-on-select setting made
		// in Awake.
		m_Shout.InputShout_U.transform.parent.gameObject.SetActive(true);
		m_Shout.InputShout_U.gameObject.SetActive(true);
		m_Shout.objBoard.SetActive(true);

		m_Shout.InputShout_U.Select();
		if (!Global.instance.IS_MOBILE_WEBGL) m_Shout.InputShout_U.ActivateInputField();
	}

	public void OnSubmitShout_Ugui()
	{
		string szText = m_Shout.InputShout_U.text;
		if (szText.Length > 0)
		{
			string szFittered = NGUIText.StripSymbols(szText);
			if (!string.IsNullOrEmpty(szFittered))
			{
				// The shout item is spent first; the text is sent as type 3 and cleared only on
				// success, so a failed use leaves it in the field.
				WebSocketManager.instance.Request_ItemUse(52, (bool bSuccess) =>
				{
					if (bSuccess)
					{
						WebSocketManager.instance.Send_UserChat(szFittered, 3);

						m_Shout.InputShout_U.text = string.Empty;
						m_Shout.InputShout_U.transform.parent.gameObject.SetActive(false);
						m_Shout.objBoard.SetActive(false);
						this.UpdateItemCount();
					}
				});
			}
		}
	}
	
	public void OnClickEmotion()
    {
		if (DataManager.instance.IsItemUsable(53) == false)
		{
			MsgBox.instance.ShowStatusBar("You need the [Emotion] item", 3.0f);
			return;
		}

		// Read before the request, since UIButton.current refers to the clicked button only while
		// the click handler runs.
		string szNo = UIButton.current.name.Split('_')[1];

		WebSocketManager.instance.Request_ItemUse(53, (bool bSuccess) =>
		{
			if (bSuccess)
			{
				WebSocketManager.instance.Send_UserChat(szNo, 4);
				this.UpdateItemCount();
			}
		});
	}

	#endregion
}
