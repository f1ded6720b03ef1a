/*
 * Shows the room list, with one RoomSlot per room in DataManager's room list. Open asks the server
 * for room data, and the reply callback rebuilds the list and sets m_bReady. Once ready, the chart
 * toggles rebuild the list with index 1 for "Sum" or 0 otherwise. The admin buttons set
 * DataManager.ADMIN_TRIPLE_NO and rebuild with index 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoomPanel : MonoBehaviour
{
	public UIGrid gridRooms;
	public GameObject pfSlot;

	/// <summary>
	/// Stays false until the first room-data reply arrives, so toggle events fired while the panel
	/// opens do not build from stale data.
	/// </summary>
	[SerializeField]
	public bool m_bReady;

	public GameObject objAdminTriple;

	public void Open()
	{
		gameObject.SetActive(true);

		RequestRoomData();

		// The admin selection resets on every open, so the list always starts without an admin
		// filter.
		MonoSingleton<DataManager>.instance.ADMIN_TRIPLE_NO = 0;
		objAdminTriple.SetActive(false);
	}

	public void OnClickClose()
	{
		gameObject.SetActive(false);
	}

	public void OnToggleChart()
	{
		// UIToggle fires for the toggle turning off as well, so only the one turning on rebuilds.
		if( m_bReady == false || UIToggle.current.value == false )
		{
			return;
		}

		MonoSingleton<DataManager>.instance.ADMIN_TRIPLE_NO = 0;
		objAdminTriple.SetActive(false);

		int nIndex = ( (UIToggle.current.name.Contains("Sum") ) ? 1 : 0 );
		UpdateRoomList(nIndex);
	}

	public void RequestRoomData()
	{
		MonoSingleton<WebSocketManager>.instance.Request_RoomData( 
			(pktRoom[] pRooms) =>
			{
				MonoSingleton<DataManager>.instance.SetRoomData(pRooms);

				// The index is the text after the first '_' in the active toggle's name in group
				// 81; a name like "X_1" gives 1.
				string szName = UIToggle.GetActiveToggle(81).name;
				int nIndex = Convert.ToInt32( szName.Split('_')[1] );
				UpdateRoomList(nIndex);

				m_bReady = true;
			}
		);
	}

	public void UpdateRoomList(int nIndex)
	{
		// Old slots are destroyed first, so a rebuild never stacks onto the previous list.
		NGUITools.DestroyChildren(gridRooms.transform);

		List<pktRoom> m_pRoomList = MonoSingleton<DataManager>.instance.m_pRoomList;

		for( int i=0 ; i<m_pRoomList.Count ; i++ )
		{
			GameObject obj = NGUITools.AddChild(gridRooms.transform, pfSlot);
			obj.name = m_pRoomList[i].pInfo.szName;
			// The list position i becomes the slot's room id, which RoomSlot later uses to index
			// m_pRoomList.
			obj.GetComponent<RoomSlot>().InitSet( m_pRoomList[i], i, nIndex );
		}

		gridRooms.Reposition();
	}

	public void OnClickAdminTripleSelBtns()
	{
		if( MonoSingleton<DataManager>.instance.IS_ADMIN_SUPER )
		{
			objAdminTriple.SetActive(true);
		}
	}

	public void OnClickAdminTriple()
	{
		string szName = UIButton.current.name;
		// The number after '_' in the clicked button's name is stored; a button named "B_3" stores
		// 3.
		MonoSingleton<DataManager>.instance.ADMIN_TRIPLE_NO = Convert.ToInt32( szName.Split('_')[1] );

		UpdateRoomList(0);
	}
}
