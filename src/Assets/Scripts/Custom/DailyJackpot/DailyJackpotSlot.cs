/*
 * Fills one daily jackpot ranking row from a packet: a rank, or a dash below 1, the shortened name
 * tinted cyan for the local player, the score masked when asked unless the user is a super admin,
 * and the prize with digit grouping.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;


public class DailyJackpotSlot : MonoBehaviour
{
	public UILabel labelRank;
	public UILabel labelName;
	public UILabel labelScore;
	public UILabel labelPrize;

	public void InitSet( pktDailyJackpot pRank, bool bHide )
	{
		labelRank.text = ( pRank.nRank >= 1 ) ? pRank.nRank.ToString() : "-";

		labelName.text = DataManager.GetShortName( pRank.szName );
		labelName.color = ( pRank.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME ) ? Color.cyan : Color.white;

		string szPoint = pRank.nPoint.ToString( "N0" );
		if ( MonoSingleton<DataManager>.instance.IS_ADMIN_SUPER )
			bHide = false;

		// The lookbehind needs an earlier digit, so every digit but the first becomes "x" and the
		// separators stay, turning "12,345" into "1x,xxx".
		labelScore.text = bHide ? Regex.Replace( szPoint, @"(?<=\d.*)\d", "x" ) : szPoint;

		labelPrize.text = pRank.nPrize.ToString( "N0" );
	}

}
