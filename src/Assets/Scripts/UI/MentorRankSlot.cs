/*
 * Fills one mentor ranking row, with point and reward using thousands separators. The name is
 * shown unshortened and the player's own row is shown in cyan.
 */
using UnityEngine;

public class MentorRankSlot : MonoBehaviour
{
	public UILabel labelRank;
	public UILabel labelName;
	public UILabel labelPoint;
	public UILabel labelReward;

	public void InitSet(pktMentorRank pRank)
	{
		labelRank.text = pRank.nRank.ToString();
		labelName.text = pRank.szName;
		labelName.color = (pRank.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME) ? Color.cyan : Color.white;
		labelPoint.text = pRank.nPoint.ToString("N0");
		labelReward.text = pRank.nReward.ToString("N0");
	}
}
