/*
 * Converts Numi to game chips, with the direction flag set to Meta-to-Game in Awake. Each time the
 * panel is enabled or the app regains focus, it fetches the balance and rate from the server, and
 * UpdateStatus works out the rate to display along with both totals. Input from the field or the
 * on-screen pad is multiplied by the rate for a two-decimal preview. OnClickExchange reduces the
 * amount to a whole number that still buys whole output units, then passes both amounts to the QR
 * panel. The pad keeps its own buffer in m_szInput, with its length counted in m_nCursor, and
 * writes it straight into the field.
 */
using UnityEngine;

public class ExchangePanel : MonoBehaviour
{
    public GameObject objNumberPad;

    public UIInput inputValue;
    public UILabel labelOutput;
    public UILabel labelExchangeRate;
    public UILabel labelTotalGame;
    public UILabel labelTotalMeta;

    public Transform transGame;
    public Transform transMeta;

    public GameObject objRefreshBtn;

    /// <summary>
    /// The rate applied to the input. It is the server rate in the Meta-to-Game direction and the
    /// reciprocal of that rate otherwise.
    /// </summary>
    double m_fExchanageRate;
    double m_fP2TRate;
    bool m_bMeta2Game;

    int m_nCursor = 0;

    string m_szInput;

    void Awake()
    {
        m_bMeta2Game = true;

        objNumberPad.SetActive(Global.instance.IS_MOBILE_WEBGL);
        // The refresh button is hidden on mobile; there, a refresh depends on enabling the panel
        // or on the app regaining focus.
        objRefreshBtn.SetActive(!Global.instance.IS_MOBILE);

        labelOutput.text = "0";
    }

    private void OnEnable()
    {
        RefreshAssets();

        m_nCursor = 0;
        m_szInput = string.Empty;
    }

    void OnApplicationFocus(bool isFocus)
    {
        Debug.LogFormat("> Exchange:Application Focus : {0}", isFocus);

        if(isFocus)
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
            // A rate of zero or below is treated as a failure, so UpdateStatus never sees a zero
            // rate coming from this path.
            if (pkt.fExRate > 0)
            {
                m_fP2TRate = pkt.fExRate;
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
        // In the reverse direction the reciprocal is used, so a server rate of 4 is shown and
        // applied as 0.25.
        m_fExchanageRate        = m_bMeta2Game ? m_fP2TRate : 1.0d / m_fP2TRate;
        labelExchangeRate.text  = m_fExchanageRate.ToString();
        labelTotalMeta.text     = Truncate(DataManager.instance.NumiAmount);
        // The chip count is an integer, so Truncate shows it with no decimals.
        labelTotalGame.text     = Truncate(DataManager.instance.pAsset.nChip);

        LobbyManager.instance.UpdateAsset();
    }

    void UpdateComplete()
    {
        UpdateStatus();

        // Clears the pad buffer as well as the field; OnChangeInput then sets the preview to 0.00.
        m_nCursor = 0;
        m_szInput = string.Empty;
        inputValue.value = string.Empty;
        OnChangeInput();
    }

    public void OnClickWay()
    {
    }

    public void OnClickChargeChip()
    {
        HttpManager.instance.RunWalletApp_ChargeChip();
    }

    public void OnClickRefresh()
    {
        RefreshAssets();
    }

    public void OnClickMaxInput()
    {
        inputValue.value = Truncate(m_bMeta2Game ? DataManager.instance.NumiAmount : DataManager.instance.pAsset.nChip);
        OnChangeInput();
    }

    public void OnChangeInput()
    {
        double fIn  = inputValue.value == string.Empty ? 0 : System.Convert.ToDouble(inputValue.value);
        double fOut = (fIn * m_fExchanageRate);
        // The F format shows two decimals by default, rounding the product.
        labelOutput.text = fOut.ToString("F");
    }

    public void OnClickExchange()
    {
        if (string.IsNullOrEmpty(inputValue.value))
            return;

        double fIn  = System.Convert.ToDouble(inputValue.value);
        double fOut = (fIn * m_fExchanageRate);

        // Refuses zero, negative amounts, and amounts larger than the balance on the source side
        // of the current direction.
        if (fIn <= 0 || fIn > (m_bMeta2Game ? DataManager.instance.NumiAmount : DataManager.instance.pAsset.nChip))
        {
            MsgBox.instance.Admin_ShowStatusBar("Invalid Number", 3f);
            return;
        }
        else
        {
            // Floors the output to whole units, divides back by the rate and floors again, so the
            // amount sent is a whole number: 2.5 at rate 100 gives 250, then 2.5, floored to 2,
            // which sends 2 for 200.
            fIn = System.Math.Floor(System.Math.Floor(fOut) / m_fExchanageRate);            
            inputValue.value = fIn.ToString();
            fOut = (fIn * m_fExchanageRate);
        }
        // Catches amounts that flooring reduces to zero, such as 0.5 at rate 1.
        if (fIn <= 0)
        {
            MsgBox.instance.Admin_ShowStatusBar("Invalid Number", 3f);
            return;
        }
        
        Debug.LogFormat("> Send_BuyPoint : {0} => {1}", fIn, fOut);

        // Only the Meta-to-Game direction sends anything; in the other direction the method ends
        // after validation.
        if (m_bMeta2Game)
        {
            CommonManager.instance.m_QrPanel.Exchange(fIn, fOut);
        }
    }

    public void OnBuyPointFinish(bool bSuccess)
    {
        UpdateComplete();
        MsgBox.instance.Admin_DialogOk(bSuccess ? "Exchange Completed" : "Exchange Fail");
    }

    string Truncate(double fValue)
    {
        // Cuts to two decimals through decimal without rounding, so 3.789 shows as 3.78.
        return (System.Math.Truncate((decimal)fValue * 100) / 100).ToString();
    }

    public void OnClickNumber()
    {
        // The appended text is the part of the pressed button's name after its first underscore.
        string szNum = UIButton.current.name.Split('_')[1];
        m_szInput += szNum;
        inputValue.value = m_szInput;

        m_nCursor += szNum.Length;

        Debug.LogFormat("> Cursor + : {0}", m_nCursor);
    }

    public void OnClickBackSpace()
    {
        Debug.LogFormat("> Cursor - : {0}", m_nCursor);

        // Nothing is deleted when the count is zero; otherwise the last buffered character is
        // dropped and the buffer is written back to the field.
        if (m_nCursor == 0)
        {
            return;
        }
            
        m_nCursor--;
        m_szInput = m_szInput.Remove(m_szInput.Length - 1, 1);
        inputValue.value = m_szInput;
    }
}
