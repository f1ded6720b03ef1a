/*
 * Passes any 2D trigger entry by a collider whose name contains "Ball" to the parent panel's
 * BallOut, and does nothing when no parent is assigned.
 */
using UnityEngine;

public class LottoGoal : MonoBehaviour
{
	public ShowPanel m_Parent;

	void OnTriggerEnter2D( Collider2D other )
	{
		if ( other.name.Contains( "Ball" ) == false ) return;

		if ( m_Parent != null )
			m_Parent.BallOut( other );
	}

}
