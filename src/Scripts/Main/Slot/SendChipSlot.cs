/*
 * Fills one row of the sent-chips list. The date string is parsed and shown in local time as
 * month-day hour:minute. The amount is shown with group separators, e.g. 1500 as "1,500", inside
 * NGUI color tags.
 */
using UnityEngine;

public class SendChipSlot : MonoBehaviour
{
	public UILabel		labelDate;
	public UILabel		labelName;
	public UILabel		labelChip;
	public UIButton		btnName;

	public void InitSet(pktSendChip pChip)
	{
		System.DateTime pLocalTime = System.DateTime.Parse(pChip.szDate).ToLocalTime();
		labelDate.text = pLocalTime.ToString("MM-dd HH:mm");

		labelName.text = pChip.szName;

		labelChip.text = "[A5FF92]" + pChip.nChip.ToString("N0") + "[805037]  Send[-]";
	}
}
