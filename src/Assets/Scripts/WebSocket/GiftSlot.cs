/*
 * Fills one gift row from a pktGift packet: local-time date, type icon, optional sender, and prize
 * amount coloured and unit-marked as chip or mileage. It also shows the remaining validity and
 * exactly one of three things: the received mark, the expired mark or the receive button.
 */
using UnityEngine;

public class GiftSlot : MonoBehaviour
{
    /// <summary>
    /// Indexed by gift type minus one; entries 5 and 6 hold the same name.
    /// </summary>
    private string[] ICONS = { "Icon_BonusM", "Icon_Rank", "Icon_Attendance", "Icon_Lotto", "Icon_Mission", "Icon_EventRank", "Icon_EventRank", "Icon_CheckM", "Icon_Ton", "Icon_LuckyBag"
    , "Icon_Reward", "Icon_Welcome", "Icon_Invite", "Icon_SendChip"};

    public UILabel labelDate;
    public UILabel labelPrize;
    public UISprite sprType;
    public UILabel labelExpire;
    public UISprite sprUnit;
    public GameObject objReceiveBtn;
    public GameObject objExpired;
    public GameObject objReceived;
    public UILabel labelSender;

    public void InitSet(pktGift pGift)
    {
        System.DateTime time = System.DateTime.Parse(pGift.szDate).ToLocalTime();
        labelDate.text = time.ToString("MM-dd HH:mm");

        // Type 1 maps to index 0.
        int nIndex = (int)pGift.eType-1;
        // Out-of-range types fall back to index 5, e.g. type 0 gives -1 and type 15 gives 14, and
        // both show index 5's icon.
        if (nIndex < 0 || nIndex >= ICONS.Length) nIndex = 5;
        sprType.spriteName = ICONS[nIndex];
        sprType.MakePixelPerfect();

        labelSender.gameObject.SetActive(pGift.szSender != string.Empty);
        labelSender.text = pGift.szSender;

        labelPrize.text = pGift.nPrize.ToString("N0");
        labelPrize.color = pGift.bUnitChip == true ? Global.COLOR_CHIP : Global.COLOR_MINE;
        sprUnit.spriteName = pGift.bUnitChip == true ? "Unit_Chip" : "Unit_Mileage";

        // e.g. 1500 minutes is 1 day 1 hour and shows "1d 1h"; 90 minutes shows "1h 30m".
        System.TimeSpan span = System.TimeSpan.FromMinutes(pGift.nValidMin);
        labelExpire.text = (span.Days >= 1) ? string.Format("{0}d {1}h", span.Days, span.Hours) : string.Format("{0}h {1}m", span.Hours, span.Minutes);

        objReceived.SetActive(pGift.bReceived);
        // A received gift shows only the received mark; an unreceived one with zero or negative
        // minutes left shows expired; otherwise the button shows.
        objExpired.SetActive(pGift.bReceived == false && pGift.nValidMin <= 0);
        objReceiveBtn.SetActive(pGift.bReceived == false && pGift.nValidMin > 0);
    }

    public void Received()
    {
        objReceived.SetActive(true);
        objReceiveBtn.SetActive(false);
    }

    
}
