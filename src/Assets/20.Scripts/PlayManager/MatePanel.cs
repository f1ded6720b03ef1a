/*
 * Drives a daily betting panel showing yesterday's, today's and tomorrow's rounds, plus a history
 * tab. Open resets the bet controls and the tab, clears the number-pad buffer and the cached
 * history, then requests round info. The panel is shown only when that reply arrives, and the
 * reply is passed to UpdateData. Tomorrow's count and bet are typed into two inputs or entered on
 * the pad, whose digits build up in m_szInput and go to whichever input was clicked last.
 * OnClickBet sends the values, and CanBetSet locks or unlocks the controls; history is fetched at
 * most once per Open and drawn by UpdateHistory.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class MatePanel : MonoBehaviour
{
    public GameObject objBetTabBtn;
    public GameObject objHistoryTabBtn;

    public DigitalPrize m_Prize;
    public UILabel labelMyChip;

    /// <summary>
    /// Labels and inputs for the next round; OnClickBet reads the two inputs back as the player's
    /// count and bet.
    /// </summary>
    [Serializable]
    public class cTomorrow
    {
        public UILabel labelBlock;
        public UIInput inputCount;
        public UIInput inputBet;
        public UILabel labelUserCnt;
    }
    public cTomorrow m_Tomorrow = new cTomorrow();

    [Serializable]
    public class cToday
    {
        public UILabel labelBlock;
        public UILabel labelPrize;
        public UILabel labelCount;
        public UILabel labelMyBetMine;
        public UILabel labelMyBetCnt;
        public UILabel labelRemainTime;
    }
    public cToday m_Today = new cToday();

    [Serializable]
    public class cYesterday
    {
        public UILabel labelBlock;
        public UILabel labelCount;
        public UILabel labelPrize;
        public UILabel labelWinner;
        public UILabel labelWinnerMine;
        public UILabel labelWinnerCnt;

        public UILabel labelMyBetMine;
        public UILabel labelMyBetCnt;
    }
    public cYesterday m_Yesterday = new cYesterday();

    [Serializable]
    public class cHistory
    {
        public GameObject objRoot;
        public GameObject pfSlot;
        public UIScrollView scrollView;
        public UIGrid grid;
    }
    public cHistory m_History = new cHistory();

    public GameObject objBetBtn;
    public GameObject objCompleted;
    public GameObject objNumberPad;
    public GameObject objGuest;

    public Transform transTomorrowPick;

    /// <summary>
    /// Digits typed on the number pad so far; OnClickClear empties it when the panel opens or a new
    /// input takes focus.
    /// </summary>
    string m_szInput;
    /// <summary>
    /// Input that pad digits are written into; OnClickInput takes it from the event source.
    /// </summary>
    UIInput m_inputCur;

    /// <summary>
    /// Cached history rounds: null means not yet requested since Open, and an empty array means a
    /// request is in flight.
    /// </summary>
    pktMate_Result[] m_pHistorys;

    public void OnClickClose()
    {
        gameObject.SetActive(false);
        MonoSingleton<LobbyManager>.instance.HideBlockCount();
    }

    public void Open()
    {
        objCompleted.SetActive(false);
        objBetBtn.SetActive(!objCompleted.activeSelf);
        transTomorrowPick.gameObject.SetActive(false);
        objGuest.SetActive(!MonoSingleton<DataManager>.instance.IS_CASH_USER);

        OnClickBetTab();
        OnClickClear();
        m_pHistorys = null;
        MonoSingleton<WebSocketManager>.instance.Request_MateInfo((pktMate_InfoAck pkt) =>
        {
            gameObject.SetActive(true);
            UpdateData(pkt);
        });
    }

    public void UpdateData(pktMate_InfoAck pkt)
    {
        if (MonoSingleton<DataManager>.instance.IS_CASH_USER)
        {
            labelMyChip.text = MonoSingleton<DataManager>.instance.pAsset.nChip.ToString("N0");
        }

        // Next UTC midnight is built by adding a day and reparsing only the date part. For
        // example, at 22:15:30 UTC the label shows 01:44:30.
        DateTime dtTomorrow = DateTime.UtcNow;
        dtTomorrow = dtTomorrow.AddDays(1);
        dtTomorrow = DateTime.Parse(string.Format("{0:yyyy-MM-dd}", dtTomorrow));

        m_Today.labelRemainTime.text = dtTomorrow.Subtract(DateTime.UtcNow).ToString(@"hh\:mm\:ss");

        m_Today.labelBlock.text = MonoSingleton<TableManager>.instance.GetTbBlockExp(pkt.pToday.nBlockNo);
        m_Today.labelPrize.text = pkt.pToday.nPrize.ToString("N0");
        m_Today.labelCount.text = pkt.pToday.nCount.ToString();
        m_Today.labelMyBetMine.text = pkt.pToday.nMyBet.ToString("N0");
        m_Today.labelMyBetCnt.text = pkt.pToday.nMyCount.ToString();

        m_Yesterday.labelBlock.text = MonoSingleton<TableManager>.instance.GetTbBlockExp(pkt.pYesterday.nBlockNo);
        m_Yesterday.labelCount.text = pkt.pYesterday.nCount.ToString();
        m_Yesterday.labelPrize.text = pkt.pYesterday.nPrize.ToString("N0");
        m_Yesterday.labelWinner.text = pkt.szWinner;
        m_Yesterday.labelWinnerMine.text = pkt.nWinnerBet.ToString("N0");
        m_Yesterday.labelWinnerCnt.text = pkt.nWinnerCount.ToString();
        m_Yesterday.labelMyBetMine.text = pkt.pYesterday.nMyBet.ToString("N0");
        m_Yesterday.labelMyBetCnt.text = pkt.pYesterday.nMyCount.ToString();

        m_Prize.UpdateAmount(pkt.pTomorrow.nPrize);
        m_Tomorrow.labelBlock.text = MonoSingleton<TableManager>.instance.GetTbBlockExp(pkt.pTomorrow.nBlockNo);
        // Zero means no bet has been placed yet, so the field is left empty for the player to type
        // in.
        m_Tomorrow.inputCount.value = pkt.pTomorrow.nMyCount == 0 ? "" : pkt.pTomorrow.nMyCount.ToString();
        m_Tomorrow.inputBet.value = pkt.pTomorrow.nMyBet == 0 ? "" : pkt.pTomorrow.nMyBet.ToString();
        m_Tomorrow.labelUserCnt.text = pkt.pTomorrow.nUserCnt.ToString("N0");

        // Betting stays open only for cash users who hold at least one mine and have not yet bet
        // on tomorrow's round.
        CanBetSet(MonoSingleton<DataManager>.instance.IS_CASH_USER
            && MonoSingleton<DataManager>.instance.pAsset.nMine >= 1
            && pkt.pTomorrow.nMyBet == 0);

        // Block 0 means no block is picked; otherwise the marker moves to that block's lobby
        // position after a one-second delay.
        if (pkt.pTomorrow.nBlockNo != 0)
        {
            CoroutineUtils.DelaySecondsRoutine(() =>
            {
                transTomorrowPick.gameObject.SetActive(true);
                transTomorrowPick.position = MonoSingleton<LobbyManager>.instance.GetBlockCenterPos(pkt.pTomorrow.nBlockNo);
            }, 1);
        }
    }

    /// <summary>
    /// Broadcast after a bet is placed; it refreshes only the participant count and tomorrow's
    /// prize.
    /// </summary>
    public void OnBroadBuy(pktMate_BroadBet pkt)
    {
        m_Tomorrow.labelUserCnt.text = pkt.nUserCnt.ToString("N0");
        m_Prize.UpdateAmount(pkt.nPrize);
    }

    /// <summary>
    /// Checks the chip balance first, then parses both inputs; an empty or non-numeric field fails
    /// TryParse and stops with a status message. On reply the asset is refreshed, and the controls
    /// stay unlocked only if the bet failed.
    /// </summary>
    public void OnClickBet()
    {
        if(MonoSingleton<DataManager>.instance.pAsset.nChip < 1)
        {
            MonoSingleton<MsgBox>.instance.ShowStatusBar("Not Enough Chip", 3);
            return;
        }

        int nCount, nBet;
        if (!int.TryParse(m_Tomorrow.inputCount.value, out nCount) || !int.TryParse(m_Tomorrow.inputBet.value, out nBet))
        {
            MonoSingleton<MsgBox>.instance.ShowStatusBar("Invalid Number", 3);
            return;
        }

        MonoSingleton<WebSocketManager>.instance.Send_MateBetReq(nCount, nBet, (bool bSuccess) =>
        {
            MonoSingleton<LobbyManager>.instance.UpdateAsset();
            labelMyChip.text = MonoSingleton<DataManager>.instance.pAsset.nChip.ToString("N0");

            CanBetSet(!bSuccess);
        });
    }

    /// <summary>
    /// Switches between the editable state (bet button, enabled inputs, black backgrounds) and the
    /// completed state (completion marker, disabled inputs, white backgrounds). The pad shows only
    /// when the global input flag is set and betting is allowed.
    /// </summary>
    void CanBetSet(bool bCan)
    {
        objCompleted.SetActive(!bCan);
        objBetBtn.SetActive(!objCompleted.activeSelf);
        m_Tomorrow.inputCount.enabled = bCan;
        m_Tomorrow.inputBet.enabled = bCan;

        m_Tomorrow.inputCount.GetComponent<UISprite>().color = bCan ? Color.black : Color.white;
        m_Tomorrow.inputBet.GetComponent<UISprite>().color = bCan ? Color.black : Color.white;

        objNumberPad.SetActive(MonoSingleton<Global>.instance.IS_CANT_INPUT & bCan);
    }

    public void OnClickClear()
    {
        m_szInput = string.Empty;
    }

    public void OnClickInput()
    {
        // The clicked input becomes the pad target and the buffer restarts, so digits typed for
        // the previous field do not carry over.
        m_inputCur = UIEventTrigger.current.transform.GetComponent<UIInput>();
        OnClickClear();
    }

    public void OnClickNumber()
    {
        if (m_inputCur == null || !m_inputCur.enabled)
            return;

        // The digit is the part of the button name after the first underscore, so pad buttons must
        // be named in that form; a name like Num_7 appends 7.
        string[] tmp = UIButton.current.name.Split('_');
        string szNumber = tmp[1];

        // Digits are appended, so pressing 1 and then 5 sets the input to 15.
        m_szInput += szNumber;

        if (m_inputCur != null)
        {
            m_inputCur.isSelected = true;
            m_inputCur.value = m_szInput;
        }
        else
        {
            OnClickClear();
        }
    }

    /// <summary>
    /// Hides the history root, and both tab buttons follow from it: the bet-tab button hides and
    /// the history-tab button shows.
    /// </summary>
    public void OnClickBetTab()
    {
        m_History.objRoot.SetActive(false);
        objBetTabBtn.SetActive(m_History.objRoot.activeSelf);
        objHistoryTabBtn.SetActive(!objBetTabBtn.activeSelf);
    }

    public void OnClickHistoryTab()
    {
        m_History.objRoot.SetActive(true);

        // Only the first visit after Open sends a request. Old slots are removed first, and the
        // empty array marks the request as pending so repeated clicks do not send it again.
        if(m_pHistorys == null)
        {
            NGUITools.DestroyChildren(m_History.grid.transform);
            m_pHistorys = new pktMate_Result[0];
            MonoSingleton<WebSocketManager>.instance.Request_MateHistoryReq((pktMate_HistoryAck pkt) =>
            {
                m_pHistorys = pkt.pRounds;
                UpdateHistory();
            });
        }

        objBetTabBtn.SetActive(m_History.objRoot.activeSelf);
        objHistoryTabBtn.SetActive(!objBetTabBtn.activeSelf);
    }

    /// <summary>
    /// Adds one MateSlot per round under the grid, in array order. The scroll view is reset one
    /// frame after Reposition.
    /// </summary>
    public void UpdateHistory()
    {
        if (m_pHistorys == null)
            return;

        foreach (pktMate_Result pRound in m_pHistorys)
        {
            GameObject objSlot = NGUITools.AddChild(m_History.grid.transform, m_History.pfSlot);
            MateSlot slot = objSlot.GetComponent<MateSlot>();

            slot.InitSet(pRound);
        }

        m_History.grid.Reposition();
        CoroutineUtils.OnNextFrameRoutine(() =>
        {
            m_History.scrollView.ResetPosition();
        });
    }
}
