/*
 * Fills one profit ranking row. Rank and profit show only when profit is positive or the viewer is
 * an admin user; otherwise each shows a dash.
 */
using UnityEngine;

public class ProfitRankSlot : MonoBehaviour
{
	public UILabel labelRank;
	public UILabel labelName;
	public UILabel labelStageCnt;
	public UILabel labelProfit;

	public void InitSet(pktProfitRank pRank)
	{
		labelRank.text =(pRank.nProfit > 0 || MonoSingleton<DataManager>.instance.IS_ADMIN_USER) ? pRank.nRank.ToString() : "-";
		labelName.text = DataManager.GetShortName(pRank.szName);
		labelName.color = (pRank.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME) ? Color.cyan : Color.white;
		// The stage count is masked from 10000 up unless the row is the viewer's own or the viewer
		// is an admin user. For example, 9,999 shows but 10,000 shows ------.
		labelStageCnt.text = (pRank.nStageCnt < 10000 || pRank.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME || MonoSingleton<DataManager>.instance.IS_ADMIN_USER) ? pRank.nStageCnt.ToString("N0") : "------";
		labelProfit.text = (pRank.nProfit > 0 || MonoSingleton<DataManager>.instance.IS_ADMIN_USER) ? pRank.nProfit.ToString("N0") : "-";
	}
}
