/*
 * Fills one monthly mentor row and can mask the point total.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class MonthlyMentorSlot : MonoBehaviour
{
	public UILabel labelRank;
	public UILabel labelName;
	public UILabel labelPoint;
	public UILabel labelPrize;

	public void InitSet(pktMonthlyMentor pRank, bool bHide)
	{
		// Ranks below 1 show as a dash.
		labelRank.text = (pRank.nRank >= 1) ? pRank.nRank.ToString() : "-";
		labelName.text = DataManager.GetShortName(pRank.szName);
		labelName.color = (pRank.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME) ? Color.cyan : Color.white;

		string szPoint = pRank.nPoint.ToString("N0");
		// Admin users always see the real points, whatever bHide says.
		if (MonoSingleton<DataManager>.instance.IS_ADMIN_USER)
		{
			bHide = false;
		}
		// The regex replaces every digit that has another digit before it, so 12,345 becomes
		// 1x,xxx and only the first digit and separators remain.
		labelPoint.text = bHide ? Regex.Replace(szPoint, @"(?<=\d.*)\d", "x") : szPoint;

		labelPrize.text = pRank.nPrize.ToString("N0");
	}
}
