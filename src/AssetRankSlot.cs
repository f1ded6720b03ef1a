/*
 * Fills one ranking row's labels and live marker from a single rank packet.
 */
using UnityEngine;

public class AssetRankSlot : MonoBehaviour
{
    public UILabel labelRank;
    public UILabel labelName;
    public UILabel labelStageCnt;
    public UILabel labelProfit;
    public UILabel labelChip;
    public UILabel labelMine;
    public UILabel labelItem;
    public UILabel labelCountry;
    public GameObject objLive;

    public void InitSet(pktAdminAssetRank pRank)
    {
        labelRank.text = pRank.nRank.ToString();
        labelName.text = DataManager.GetShortName(pRank.szName);
        labelName.color = Color.white;
        labelChip.text = pRank.nChip.ToString("N0");
        labelMine.text = pRank.nMine.ToString("N0");
        labelStageCnt.text = pRank.nStageCnt.ToString("N0");
        labelCountry.text = pRank.szCountryCode;
        // Positive profit is shown white with a "+" prefix, and zero or negative profit is shown
        // orange. N0 supplies the minus sign and "[-]" closes the color. For example, 1500 gives
        // "[FFFFFF]+1,500[-]" and -20 gives "[FF7D00]-20[-]".
        labelProfit.text = string.Format("{0}{1}{2:N0}[-]", pRank.nProfit > 0 ? "[FFFFFF]" : "[FF7D00]", pRank.nProfit > 0 ? "+" : "", pRank.nProfit);
        labelItem.text = pRank.nItem.ToString("N0");

        objLive.SetActive(pRank.bLive);
    }
}
