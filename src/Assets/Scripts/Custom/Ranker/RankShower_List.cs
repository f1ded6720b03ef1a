/*
 * Rebuilds a grid of ranking rows, one slot per entry named by its rank and filled with
 * InitSet_Show using the given type. It then repositions the grid and resets the scroll on the
 * next frame.
 */
using UnityEngine;

public class RankShower_List : MonoBehaviour
{
	public GameObject pfSlot;
	public UIScrollView scrollView;
	public UIGrid grid;
	public UILabel labelPrize;

	public void UpdateList_Ranker( pktRanker[] pRanks, int eType )
	{
		NGUITools.DestroyChildren( grid.transform );
		foreach ( pktRanker pData in pRanks )
		{
			GameObject obj = NGUITools.AddChild( grid.transform, pfSlot );
			obj.name = pData.nRank.ToString();
			obj.GetComponent<Ranker_Slot>().InitSet_Show( pData, eType );
		}
		grid.Reposition();
		CoroutineUtils.OnNextFrameRoutine( () => {
			scrollView.ResetPosition();
		} );
	}

}
