/*
 * Lets the player turn a Numi amount into chips at a rate supplied by the server. Each time the
 * panel is enabled or the app regains focus, it asks the server for the balance and rate, stores
 * them in DataManager and refreshes the labels. Input from the field or the on-screen pad is
 * multiplied by the rate to show a live preview. OnClickCharge rounds that result down to whole
 * chips before passing both amounts to the QR panel's Exchange. Writes to the field go through
 * SetInput so the pad buffer stays in step, and OnChargeChipFinish is the completion callback.
 */
using System.Collections;
using UnityEngine;

public class ChargeChipPanel : MonoBehaviour
{
    public GameObject objNumberPad;

    public UIInput inputValue;
    public UILabel labelOutput;
    public UILabel labelTotalMunmi;

    public GameObject objRefreshBtn;

    int m_nP2TRate;

    /// <summary>
    /// Starts at 100 and is replaced by the server rate in UpdateStatus, so previews made before
    /// the first reply use 100.
    /// </summary>
    int m_nExchanageRate = 100;

    int m_nCursor = 0;
    string m_szInput;

    void Awake()
    {
        objNumberPad.SetActive(Global.instance.IS_MOBILE_WEBGL);
        labelTotalMunmi.text = "-";
    }

    private void OnEnable()
    {
        RefreshAssets();
        SetInput("0");
        labelOutput.text = "0";

        m_nCursor = 0;
        m_szInput = string.Empty;
    }

    void OnApplicationFocus(bool isFocus)
    {
        Debug.LogFormat("> Exchange:Application Focus : {0}", isFocus);

        if (isFocus)
        {
            RefreshAssets();
        }
    }

    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    void RefreshAssets()
    {
        WebSocketManager.instance.Request_NumiBalance((pkt) =>
        {
            // A zero or negative rate counts as a failed lookup and leaves every stored value
            // unchanged.
            if (pkt.fExRate > 0)
            {
                // The int cast drops any fraction, so a server rate of 2.7 is stored as 2.
                m_nP2TRate = (int)pkt.fExRate;
                DataManager.instance.NumiAmount = pkt.fNumi;
                DataManager.instance.pAsset.nChip = pkt.nMyChip;
                
                UpdateStatus();
            }
            else
            {
                MsgBox.instance.Admin_ShowStatusBar("Get Fail Numi", 3f);
            }
        });
    }

    void UpdateStatus()
    {
        m_nExchanageRate = m_nP2TRate;
        labelTotalMunmi.text = Truncate(DataManager.instance.NumiAmount);
     
        LobbyManager.instance.UpdateAsset();
    }

    public void OnClickRefresh()
    {
        RefreshAssets();
        SetInput("0");
    }

    public void OnClickMaxInput()
    {
        SetInput(Truncate(DataManager.instance.NumiAmount));
        OnChangeInput();
    }

    void SetInput(string value)
    {
        inputValue.value = value;
        SyncPadBuffer();
    }

    public void OnChangeInput()
    {
        double fIn  = inputValue.value == string.Empty ? 0 : System.Convert.ToDouble(inputValue.value);
        double fOut = (fIn * m_nExchanageRate);
        // N0 shows whole chips with group separators: 12.5 at rate 100 gives 1250 and is shown as
        // 1,250.
        labelOutput.text = fOut.ToString("N0");
    }

    public void OnClickCharge()
    {
        if (string.IsNullOrEmpty(inputValue.value))
        {
            return;
        }
        
        double fIn  = System.Convert.ToDouble(inputValue.value);
        double fOut = (fIn * m_nExchanageRate);

        // Refuses amounts that yield less than one chip or exceed the Numi held; at rate 100, an
        // input of 0.005 gives 0.5 chips and is refused.
        if (fOut < 1 || fIn > DataManager.instance.NumiAmount)
        {
            MsgBox.instance.Admin_ShowStatusBar("Invalid Number", 3f);
            return;
        }
        else
        {
            // Chips are floored and the Numi amount is worked back from them, so only the Numi
            // that buys whole chips is sent: 1.239 at rate 100 gives 123.9, floored to 123, which
            // sends 1.23 and shows it in the field.
            fOut = System.Math.Floor(fOut);
            fIn = fOut / m_nExchanageRate;
            SetInput(fIn.ToString());
        }
        
        Debug.LogFormat("> Send_ChargeChip : {0} => {1}", fIn, fOut);
        CommonManager.instance.m_QrPanel.Exchange(fIn, fOut);
    }

    public void OnChargeChipFinish(bool bSuccess)
    {
        // Runs whether or not the charge succeeded, so the labels refresh and the input clears in
        // both cases.
        UpdateComplete();

        if (bSuccess)
        {
            StartCoroutine(coChargeOk());
        }
        else
        {
            MsgBox.instance.Admin_DialogOk("Charge Fail");
        }
    }

    IEnumerator coChargeOk()
    {
        // Waits for the chip effect to travel from the output label to the top bar's chip label
        // before showing the dialog.
        yield return EffectManager.instance.coGetInChip(labelOutput.transform, LobbyManager.instance.m_Top.labelMyChip.transform);
        MsgBox.instance.Admin_DialogOk("Charge Completed");
    }

    void UpdateComplete()
    {
        UpdateStatus();
        SetInput(string.Empty);
        
    }

    string Truncate(double fValue)
    {
        // Cuts to two decimals through decimal instead of rounding, so 3.789 becomes 3.78; the
        // decimal cast throws for values outside decimal's range.
        return (System.Math.Truncate((decimal)fValue * 100) / 100).ToString();
    }

    void SyncPadBuffer()
    {
        // A null field value is treated as empty, and the cursor is placed at the end of the text.
        m_szInput = inputValue.value ?? string.Empty;
        m_nCursor = m_szInput.Length;
    }

    public void OnClickNumber()
    {
        // A lone 0 is dropped so that the first digit replaces it instead of producing 05.
        if (m_szInput == "0")
            m_szInput = "";

        // The digit is the part of the pressed button's name after the first underscore, so a name
        // such as Key_7 appends 7.
        string szNum = UIButton.current.name.Split('_')[1];
        m_szInput += szNum;

        SetInput(m_szInput);

        m_nCursor += szNum.Length;
        

        Debug.LogFormat("> Cursor + : {0}", m_nCursor);
    }

    public void OnClickBackSpace()
    {
        Debug.LogFormat("> Cursor - : {0}", m_nCursor);

        // At zero the buffer is empty and there is nothing to delete; otherwise the last character
        // is removed.
        if (m_nCursor == 0)
        {
            return;
        }
        
        m_nCursor--;
        m_szInput = m_szInput.Remove(m_szInput.Length - 1, 1);
        SetInput(m_szInput);
    }


}
