/*
 * Fills one history row from a round result: it parses the date string, converts it to local time
 * and shows it as month-day, prints numbers with thousands separators, and renames the GameObject
 * to that date.
 */
using System;
using UnityEngine;

public class MateSlot : MonoBehaviour
{
    public UILabel labelDate;
    public UILabel labelBlock;
    public UILabel labelCount;
    public UILabel labelPrize;
    public UILabel labelWinner;
    public UILabel labelWinnerCount;
    public UILabel labelWinnerBet;
    public UILabel labelUserCnt;

    public void InitSet(pktMate_Result pRound)
    {
        // DateTime.Parse throws on an unparsable szDate, which would stop the UpdateHistory loop
        // partway.
        DateTime dtDate = DateTime.Parse(pRound.szDate).ToLocalTime();

        labelDate.text = dtDate.ToString("MM-dd");
        labelPrize.text = pRound.nPrize.ToString("N0");
        labelBlock.text = MonoSingleton<TableManager>.instance.GetTbBlockExp(pRound.nBlockNo);
        labelCount.text = pRound.nCount.ToString("N0");
        labelWinner.text = pRound.szWinner;
        labelWinnerCount.text = pRound.nWinnerCount.ToString("N0");
        labelWinnerBet.text = pRound.nWinnerBet.ToString("N0");
        labelUserCnt.text = pRound.nUserCnt.ToString("N0");
        name = labelDate.text;
    }
}
