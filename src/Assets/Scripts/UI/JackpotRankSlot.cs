/*
 * Fills one jackpot leaderboard row from a pktJackpotRank. The date is formatted and dimmed
 * according to the period type.
 */
using System;
using UnityEngine;

public class JackpotRankSlot : MonoBehaviour
{
	public UILabel labelRank;
	public UILabel labelName;
	public UILabel labelBetting;
	public UILabel labelReward;
	public UILabel labelDate;

	public void InitSet(pktJackpotRank pRank, PeriodType eType)
	{
		// Rank 0 produces a placeholder row that shows only the full, unshortened name.
		if (0 == pRank.nRank)
		{
			labelRank.text = "-";
			labelName.text = pRank.szName;
			labelBetting.text = "-";
			labelReward.text = "-";
			labelDate.text = "-";

			return;
		}

		labelRank.text = pRank.nRank.ToString();
		labelName.text = DataManager.GetShortName(pRank.szName);
		// The local player's own entry is shown in cyan.
		labelName.color = (pRank.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME) ? Color.cyan : Color.white;
		labelBetting.text = pRank.nBetting.ToString("N0");
		labelReward.text = pRank.nReward.ToString("N0");

		DateTime dt = DateTime.Parse(pRank.szDate).ToLocalTime();

		// A date counts as recent within 8 hours for Hourly, 7 days for Monthly and 30 days for
		// Annually. Recent dates keep alpha 1, others drop to 0.7, and any other period is always
		// dimmed.
		bool bHighlight = (eType == PeriodType.Hourly && DateTime.Now.Subtract(dt).TotalHours < 8) ||
							(eType == PeriodType.Monthly && DateTime.Now.Subtract(dt).TotalDays < 7) ||
							(eType == PeriodType.Annually && DateTime.Now.Subtract(dt).TotalDays < 30);
		
		Color color = labelDate.color;
		color.a = (bHighlight) ? 1f : 0.7f;
		labelDate.color = color;

		// Hourly rows show the local time, such as 9:05; other periods show month/day, such as
		// 3/07.
		labelDate.text = (eType == PeriodType.Hourly) ? string.Format("{0}:{1:D2}", dt.Hour, dt.Minute) : string.Format("{0}/{1:D2}", dt.Month, dt.Day);
	}
}
