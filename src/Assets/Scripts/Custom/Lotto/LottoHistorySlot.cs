/*
 * Fills one lotto history row with the round number modulo 1000, the draw date in local time, the
 * total prize, the winner counts, the four winning numbers zero-padded, and a marker for rounds
 * the player won.
 */
using UnityEngine;
using System;

public class LottoHistorySlot : MonoBehaviour
{
	public UILabel labelRound;
	public UILabel labelDate;
	public UILabel labelWinNumber;
	public UILabel labelWinCnt;
	public UILabel labelPrize;
	public GameObject objWin;


	public void InitSet( pktLotto_Result pRound, bool bWin )
	{
		// Only the last three digits are shown, so round 12345 appears as "345".
		labelRound.text = ( pRound.nRound % 1000 ).ToString();
		DateTime dt = DateTime.Parse( pRound.szDate ).ToLocalTime();

		labelDate.text = dt.ToString( "M/d  HH:mm" );
		labelPrize.text = pRound.nTotalPrize.ToString( "N0" );

		// The first count is dropped when it is zero: counts (0, 3) show "3", while (1, 3) show
		// "1, 3".
		labelWinCnt.text = ( pRound.nWinCnt_1 == 0 ) ? string.Format( "{0}", pRound.nWinCnt_2 ) : string.Format( "{0}, {1}", pRound.nWinCnt_1, pRound.nWinCnt_2 );

		string[] nNumbers = pRound.szWinNumber.Split( ',' );
		// Holds exactly four numbers. A winning string with fewer parts leaves zeros that print as
		// "00", and one with more than four parts does not fit.
		int[] nWinNumbers = new int[4];
		for ( int i = 0; i < nNumbers.Length; ++i )
			nWinNumbers[i] = Convert.ToInt32( nNumbers[i] );

		string szNumbers = string.Empty;
		for ( int i = 0; i < 4; ++i )
			szNumbers += string.Format( "{0:00} ", nWinNumbers[i] );

		labelWinNumber.text = szNumbers;

		objWin.SetActive( bWin );
	}

}
