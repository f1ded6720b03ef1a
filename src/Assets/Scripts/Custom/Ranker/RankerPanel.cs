/*
 * Shows the ranker window. ShowRankList requests the lists from the server and also activates the
 * panel after 0.1 seconds. UpdateList fills the two columns and shows the auto-reset and auto-stop
 * options only under bRevival_Profit, forcing each shared flag off when its option is hidden. The
 * toggles write their flag to DataManager and PlayerPrefsManager.
 */
using UnityEngine;

public class RankerPanel : MonoBehaviour
{
	public Ranker_List[] ranklist;
	private pktRankerList[] m_RankLists;

	public GameObject objAutoReset;
	public UIToggle tgAutoReset;
	
	public GameObject objAutoStop;
	public UIToggle tgAutoStop;

	void Awake()
	{
		objAutoReset.SetActive( false );
		objAutoStop.SetActive( false );
	}

	public void OnClickClose()
	{
		gameObject.SetActive( false );
	}


	public void ShowRankList()
	{
		MonoSingleton<WebSocketManager>.instance.Request_RankerList( ( pktRankerAck pkt ) => {
			m_RankLists = pkt.ranklists;
			UpdateList();
		} );

		CoroutineUtils.DelaySecondsRoutine( () => {
			gameObject.SetActive( true );
		}, 0.1f );
	}

	void UpdateList()
	{
		// The reply may arrive before the delayed activation, so the panel is activated here too.
		gameObject.SetActive( true );

		// The reply must contain at least two lists, one for each column.
		ranklist[0].UpdateInfo( m_RankLists[0] );
		ranklist[1].UpdateInfo( m_RankLists[1] );

		objAutoReset.SetActive( MonoSingleton<DataManager>.instance.bRevival_Profit );
		if ( objAutoReset.activeSelf == false )
			MonoSingleton<DataManager>.instance.m_bRankerAutoReset = false;

		tgAutoReset.value = MonoSingleton<DataManager>.instance.m_bRankerAutoReset;

		// Auto-stop is offered only when the player also has fewer than 1000 chips.
		objAutoStop.SetActive( MonoSingleton<DataManager>.instance.bRevival_Profit && MonoSingleton<DataManager>.instance.pAsset.nChip < 1000 );
		if ( objAutoStop.activeSelf == false )
			MonoSingleton<DataManager>.instance.m_bRankerAutoStop = false;

		tgAutoStop.value = MonoSingleton<DataManager>.instance.m_bRankerAutoStop;
	}

	public void OnToggleAutoReset()
	{
		MonoSingleton<DataManager>.instance.m_bRankerAutoReset = UIToggle.current.value;
        PlayerPrefsManager.RANKER_AUTO_RESET = UIToggle.current.value;
        // The lobby's auto-reset mark shows only while profit revival is on and auto-reset is
        // enabled.
        MonoSingleton<LobbyManager>.instance.m_Ranker.objAutoResetMark.SetActive( MonoSingleton<DataManager>.instance.bRevival_Profit && MonoSingleton<DataManager>.instance.m_bRankerAutoReset );
	}

	public void OnToggleAutoStop()
	{
		MonoSingleton<DataManager>.instance.m_bRankerAutoStop = UIToggle.current.value;
        PlayerPrefsManager.RANKER_AUTO_STOP = UIToggle.current.value;
    }

}
