/*
 * Fills one ranking column. UpdateInfo stores the ranking type, shows the total prize and rebuilds
 * the rows with the type and minimum stage. It then resets the scroll on the next frame and fills
 * the player's own slot. The own slot and the reset button are visible only to cash users.
 * OnClickMyRankInit asks LobbyManager to reset the player's records for the stored type.
 */
using UnityEngine;

public class Ranker_List : MonoBehaviour
{
	public GameObject pfSlot;
	public UIScrollView scrollView;
	public UIGrid grid;
	public UILabel labelPrize;
	public Ranker_Slot mySlot;

	public GameObject objResetBtn;
	public GameObject objAutoReset;

	private int m_eType;

	public void UpdateInfo( pktRankerList pRankInfo )
	{
		m_eType = pRankInfo.eType;

		labelPrize.text = pRankInfo.nTotalPrize.ToString( "N0" );

		NGUITools.DestroyChildren( grid.transform );
		foreach ( pktRanker pData in pRankInfo.pRanks )
		{
			GameObject obj = NGUITools.AddChild( grid.transform, pfSlot );
			obj.name = pData.nRank.ToString();
			obj.GetComponent<Ranker_Slot>().InitSet_Ranker( pData, pRankInfo.eType, pRankInfo.nMinStage );
		}
		grid.Reposition();
		CoroutineUtils.OnNextFrameRoutine( () => {
			scrollView.ResetPosition();
		} );

		mySlot.gameObject.SetActive( MonoSingleton<DataManager>.instance.IS_CASH_USER );
		objResetBtn.gameObject.SetActive( MonoSingleton<DataManager>.instance.IS_CASH_USER );
		// InitSet_Ranker returns early on a null rank or name, so the own slot then keeps its
		// previous text.
		mySlot.InitSet_Ranker( pRankInfo.pMyRank, pRankInfo.eType, pRankInfo.nMinStage );
	}

	public void OnClickMyRankInit()
	{
		MonoSingleton<LobbyManager>.instance.ResetRankerData( m_eType );
		MonoSingleton<MsgBox>.instance.Admin_ShowStatusBar( "Your records have been erased", 3.0f );
	}

	public void UpdateResetBtn(bool bAuto)
    {
		// Shows or hides the auto-reset indicator for this column.
		objAutoReset.SetActive(bAuto);
    }

}
