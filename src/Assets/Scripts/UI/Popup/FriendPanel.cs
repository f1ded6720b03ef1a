/*
 * A friend popup with two tabs: tab 1 lists friends, and tab 2 sends chips to a named user and
 * shows the log of chips sent. An overlay copies a referral link to the clipboard. Open shows the
 * panel, selects the current tab and requests the friend list; the reply sets the reward label and
 * rebuilds the list for the current tab. m_nSel holds the selected tab, counted from 1;
 * CategoryTab clamps it, shows the matching view and rebuilds through UpdateList. Handlers on the
 * slots are bound by method name, and they read the clicked button's parent to fill in the
 * recipient.
 */
using UnityEngine;

public class FriendPanel : MonoBehaviour
{
    [System.Serializable]
    public class cFriend
    {
        public GameObject pfSlot;

        public UIScrollView scrollView;
        public UIGrid grid;
    };

    [System.Serializable]
    public class cSendChip
    {
        public GameObject pfSlot;

        public UIScrollView scrollView;
        public UIGrid grid;

        public UIInputWebGL inputFriendName;

        public UIInputWebGL inputChipAmount;
        public GameObject objValidMark;
        public GameObject objSendChipBtn;		
    };

    [System.Serializable]
    public class cInvite
    {
        public GameObject objRoot;
        public UILabel labelUrl;
    };

    /// <summary>
    /// Both arrays are indexed by m_nSel - 1.
    /// </summary>
    public UIToggle[] tgButtons;
    public GameObject[] objViews;

    public UILabel labelRewardChip;

    public cFriend m_Friend = new cFriend();
    public cSendChip m_SendChip = new cSendChip();
    public cInvite m_Invite = new cInvite();


    /// <summary>
    /// The selected tab, counted from 1, so tab 1 is the friend list.
    /// </summary>
    int m_nSel = 1;

    public void Open()
    {
        gameObject.SetActive(true);
        m_Invite.objRoot.SetActive(false);
        CategoryTab(m_nSel);
        
        // The toggle is set one frame later through CoroutineUtils, after CategoryTab has already
        // shown the view.
        CoroutineUtils.OnNextFrameRoutine(() =>
        {
            tgButtons[m_nSel-1].value = true;
        });

        

        WebSocketManager.instance.Request_FriendList((pkt) =>
        {
            labelRewardChip.text = string.Format("+{0}", pkt.nRewardChip);
            UpdateList();
        });
    }
  
    public void OnClickClose()
    {
        // Stores the last tab in PlayerPrefsManager.TAB_EVENT on close.
        PlayerPrefsManager.TAB_EVENT = m_nSel;
        
        gameObject.SetActive(false);
    }

    public void OnClickCategoryTab()
    {
        // The tab number is taken from the button name after its underscore, so Tab_2 selects 2;
        // text that is not a number makes Convert.ToInt32 throw.
        int nSel = System.Convert.ToInt32(UIButton.current.name.Split('_')[1]);
        CategoryTab(nSel);
    }

    public void CategoryTab(int nSel)
    {
        // Clamped to the number of toggles, so a request for 5 with two toggles selects 2; then
        // only the view at index m_nSel - 1 stays active.
        m_nSel = Mathf.Clamp(nSel, 1, tgButtons.Length);

        for (int i = 0; i < objViews.Length; i++)
        {
            objViews[i].SetActive((m_nSel - 1) == i);
        }

        UpdateList();
    }

    void UpdateList()
    {
        // A tab other than 1 or 2 only switches the view and rebuilds nothing.
        if (m_nSel == 1)
        {
            UpdateListFriend();
        }
        else if(m_nSel == 2)
        {
            OpenSendTab();
        }            
    }
    public void ShowFriendList()
    {
        // The panel is shown after 0.1 seconds, while the friend grid is emptied at once.
        CoroutineUtils.DelaySecondsRoutine(() =>
        {
            gameObject.SetActive(true);
        }, 0.1f);
        

        NGUITools.DestroyChildren(m_Friend.grid.transform);
    }
    void UpdateListFriend()
    {
        int nIdx = 0;
        // The grid is emptied before rebuilding, and nIdx numbers the rows from 1.
        NGUITools.DestroyChildren(m_Friend.grid.transform);
        foreach (pktFriend f in DataManager.instance.mapFriends.Values)
        {
            GameObject objSlot = NGUITools.AddChild(m_Friend.grid.transform, m_Friend.pfSlot);
            // The slot is named after the friend, and OnClickInviteSend reads that name back from
            // the button's parent.
            objSlot.name = f.szName;

            FriendSlot slot = objSlot.GetComponent<FriendSlot>();
            slot.InitSet(f, ++nIdx);

            EventDelegate ev = new EventDelegate();
            ev.Set(this, "OnClickInviteSend");
            slot.objBgBtn.GetComponent<UIButton>().onClick.Add(ev);
        }
        m_Friend.grid.Reposition();

        m_Friend.scrollView.ResetPosition();
    }

    public void OnClickInviteSend()
    {
        CategoryTab(2);
        // Order matters: CategoryTab(2) runs OpenSendTab, which clears the name field, so the
        // friend's name must be filled in afterwards.
        ValidUserOk(true, UIButton.current.transform.parent.name);
    }

    public void OpenSendTab()
    {   
        // Empties the log grid and resets the recipient fields before requesting the log; the
        // reply rebuilds the grid.
        NGUITools.DestroyChildren(m_SendChip.grid.transform);
        ValidUserOk(false);

        CoroutineUtils.OnNextFrameRoutine(() =>
        {
            tgButtons[m_nSel-1].value = true;
        });

        WebSocketManager.instance.Request_SendChipLog((bSuccess) =>
        {
            UpdateListSendChip();
        });
    }

    public void OnClickSearchName()
    {
        string szName = m_SendChip.inputFriendName.value;
        

        // An empty name or the player's own nickname is refused without a server call.
        if (szName == string.Empty || szName == DataManager.instance.USER_NICKNAME)
        {
            MsgBox.instance.ShowStatusBar("Invalid friend name.");
            return;
        }

        WebSocketManager.instance.Request_SearchUser(m_SendChip.inputFriendName.value, (bSuccess) =>
        {
            // The valid mark and the send button are shown only when the user is found.
            m_SendChip.objValidMark.SetActive(bSuccess);
            m_SendChip.objSendChipBtn.SetActive(bSuccess);
        });
    }

    public void OnClickSendChip()
    {
        string szName = m_SendChip.inputFriendName.value;
        // Parsed before the name check; int.Parse throws on empty or non-numeric text.
        int nChip = int.Parse(m_SendChip.inputChipAmount.value);

        if (szName.Length > 0)
        {
            MsgBox.instance.Admin_DialogYesNo("Are you sure you want to send chips to " + szName + "?", (bYes) =>
            {
                if (bYes)
                {
                    WebSocketManager.instance.Request_SendChip(szName, nChip, (szMsg) =>
                    {
                        // An empty message means success; the friend list is requested again to
                        // refresh the reward label and the current tab.
                        if(szMsg == string.Empty)
                        {
                            WebSocketManager.instance.Request_FriendList((pkt) =>
                            {
                                labelRewardChip.text = string.Format("+{0}", pkt.nRewardChip);
                                UpdateList();
                            });
                            MsgBox.instance.ShowStatusBar("The chip was sent successfully");
                        }
                        else
                        {
                            MsgBox.instance.ShowStatusBar(szMsg);
                        }
                        
                    });
                }
            });
        }
        else{
            m_SendChip.inputFriendName.value = string.Empty;

            MsgBox.instance.ShowStatusBar("Please enter a friend's name.");
        }
    }

    /// <summary>
    /// Sets the mark, the send button and the recipient name together; the default empty name
    /// clears the field.
    /// </summary>
    void ValidUserOk(bool bSuccess, string szName = "")
    {
        m_SendChip.objValidMark.SetActive(bSuccess);
        m_SendChip.objSendChipBtn.SetActive(bSuccess);
        m_SendChip.inputFriendName.value = szName;
    }

    void UpdateListSendChip()
    {
        // Appends without clearing, relying on OpenSendTab to empty the grid first.
        foreach (pktSendChip f in DataManager.instance.m_pSendChipList)
        {
            GameObject objSlot = NGUITools.AddChild(m_SendChip.grid.transform, m_SendChip.pfSlot);
            objSlot.name = f.szName;

            SendChipSlot slot = objSlot.GetComponent<SendChipSlot>();
            slot.InitSet(f);

            EventDelegate ev = new EventDelegate();
            ev.Set(this, "OnClickName");
            slot.btnName.onClick.Add(ev);
        }
        m_SendChip.grid.Reposition();

        m_SendChip.scrollView.ResetPosition();
    }

    public void OnClickName()
    {
        // The name comes from the UILabel on the clicked button's parent.
        ValidUserOk(true, UIButton.current.transform.parent.GetComponent<UILabel>().text);
    }

    public void OnClickInvite()
    {
        m_Invite.objRoot.SetActive(true);

        // The overlay is already showing, so when there is no link it stays open with its earlier
        // label text.
        string szUrl = TelegramPlugin.getMyReferralLink();

        if(string.IsNullOrEmpty(szUrl))
        {
            MsgBox.instance.ShowStatusBar("Invite link is not ready yet.");
            return;
        }

        WebGLPlugin.pCopyToClipboard(szUrl);
        MsgBox.instance.ShowStatusBar("Invite link copied!");
        m_Invite.labelUrl.text = szUrl;
    }

    public void OnClickInviteClose()
    {
        m_Invite.objRoot.SetActive(false);
    }
}
