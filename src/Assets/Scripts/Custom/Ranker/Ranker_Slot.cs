/*
 * Fills one ranker row in two modes. InitSet_Ranker serves the live board: it dims the score, the
 * stage count or the name to 0.7 alpha when each fails its check. InitSet_Show serves shown
 * results: it uses the full name and puts the prize in the stage-count label.
 */
using UnityEngine;

public class Ranker_Slot : MonoBehaviour
{
	public UILabel labelRank;
	public UILabel labelName;
	public UILabel labelScore;
	public UILabel labelStageCnt;
	public GameObject objFail;

	public void InitSet_Ranker( pktRanker pRank, int eType, int nMinStage )
	{
		// A null packet or name leaves the row unchanged.
		if ( pRank == null || pRank.szName == null ) return;

		labelRank.text = ( pRank.nRank > 0 ) ? pRank.nRank.ToString() : "-";
		labelName.text = DataManager.GetShortName( pRank.szName );
		labelName.color = ( pRank.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME ) ? Color.cyan : Color.white;
		labelStageCnt.text = pRank.nStageCnt.ToString();
		// Type 1 scores are stored in hundredths, so 12345 shows "123.45"; other types show
		// grouped, as "12,345".
		labelScore.text = ( eType == 1 ) ? ( ( pRank.nScore / 100.0f ) ).ToString( "0.00" ) : pRank.nScore.ToString( "N0" );

		bool bValidScore = MonoSingleton<DataManager>.instance.ValidRankerScore( eType, pRank.nScore );
		labelScore.alpha = bValidScore ? 1.0f : 0.7f;
		// The stage count is dimmed below the minimum, so 3 stages against a minimum of 5 shows at
		// 0.7.
		labelStageCnt.alpha = ( pRank.nStageCnt >= nMinStage ) ? 1.0f : 0.7f;
		labelName.alpha = pRank.bValid ? 1.0f : 0.7f;
	}

	public void InitSet_Show( pktRanker pRank, int eType )
	{
		objFail.SetActive( false );

		labelRank.text = pRank.nRank.ToString();
		labelName.text = pRank.szName;
		labelName.color = ( pRank.szName == MonoSingleton<DataManager>.instance.USER_NICKNAME ) ? Color.cyan : Color.white;
		// In this mode the stage-count label holds the prize.
		labelStageCnt.text = pRank.nPrize.ToString();
		labelScore.text = ( eType == 1 ) ? ( ( pRank.nScore / 100.0f ) ).ToString( "0.00" ) : pRank.nScore.ToString( "N0" );
	}

}
