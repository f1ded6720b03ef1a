/*
 * Builds a horizontal ticker of lotto winners from the comma-separated LOTTO_INFO.szWinners. Each
 * label shows a winner with the shared win prize, and Update moves the centre to the next winner
 * every 15 seconds when there are at least two.
 */
using UnityEngine;
using System.Collections.Generic;

public class LottoWinner : MonoBehaviour
{
	public GameObject pfSlot;
	public UIWrapContent wrapH;

	private List<Transform> m_transWinList = new List<Transform>();
	private UICenterOnChild m_pCenter;

	private int m_nCurrent;

	public void InitSet()
	{
		m_transWinList.Clear();

		NGUITools.DestroyChildren( wrapH.transform );

		// A null or empty winner string leaves the ticker empty, and Update then does nothing.
		if ( string.IsNullOrEmpty( MonoSingleton<DataManager>.instance.LOTTO_INFO.szWinners ) ) return;

		string[] szWinners = MonoSingleton<DataManager>.instance.LOTTO_INFO.szWinners.Split( ',' );
		for ( int i = 0; i < szWinners.Length; ++i )
		{
			GameObject obj = NGUITools.AddChild( wrapH.gameObject, pfSlot );
			obj.GetComponent<UILabel>().text = string.Format( "{0} [00EF97]{1:N0}[-]", szWinners[i], MonoSingleton<DataManager>.instance.LOTTO_INFO.nWinPrize );
			m_transWinList.Add( obj.transform );
		}

		wrapH.SortAlphabetically();
		m_pCenter = wrapH.GetComponent<UICenterOnChild>();
		m_pCenter.CenterOn( m_transWinList[0] );
	}

	float m_fNextWinnerTimer;
	void Update()
	{
		if ( m_transWinList.Count <= 1 ) return;

		// The timer starts at zero, so the first Update centres immediately and then waits 15
		// seconds. m_nCurrent is not reset by InitSet, so the cycle continues modulo the new
		// winner count.
		m_fNextWinnerTimer -= Time.deltaTime;
		if ( m_fNextWinnerTimer < 0.0f )
		{
			m_pCenter.CenterOn( m_transWinList[m_nCurrent++ % m_transWinList.Count] );
			m_fNextWinnerTimer = 15;
		}
	}
}
