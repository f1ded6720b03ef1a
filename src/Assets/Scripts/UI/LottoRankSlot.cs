/*
 * Fills one lotto leaderboard row. RanksPanel passes nType as its lotto index: 1 for the Monthly
 * toggle and 0 otherwise.
 */
using System;
using UnityEngine;

public class LottoRankSlot : MonoBehaviour
{
	public UILabel labelRank;
	public UILabel labelName;
	public UILabel labelPrize;
	public UILabel labelDate;

	public void InitSet(pktLottoRank pRank, int nType)
	{
		labelRank.text = pRank.nRank.ToString();
		labelName.text = DataManager.GetShortName(pRank.szName);
		labelName.color = (pRank.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME) ? Color.cyan : Color.white;
		labelPrize.text = pRank.nPrize.ToString("N0");

		DateTime dt = DateTime.Parse(pRank.szDate).ToLocalTime();
		// Entries less than a day old show the time, such as 14:03; older ones show month/day,
		// such as 5/09.
		labelDate.text = (DateTime.Now.Subtract(dt).TotalDays < 1) ? string.Format("{0}:{1:D2}", dt.Hour, dt.Minute) : string.Format("{0}/{1:D2}", dt.Month, dt.Day);

		// The highlight window is 7 days for type 1 and 30 days for type 0; any other type stays
		// at alpha 0.7.
		bool bHighlight = (nType == 1 && DateTime.Now.Subtract(dt).TotalDays < 7) ||
							(nType == 0 && DateTime.Now.Subtract(dt).TotalDays < 30);
		
		Color color = labelDate.color;
		color.a = (bHighlight) ? 1f : 0.7f;
		labelDate.color = color;
	}
}
