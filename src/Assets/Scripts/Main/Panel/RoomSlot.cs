/*
 * Draws one room entry: its number, current-room marker, chip icons, occupancy slider, full flag
 * and a dot chart. The chart comes from the room's szSum string when the index is 1 and from
 * szTriple otherwise. UpdateDots turns that comma-separated string into a grid of codes. Each
 * non-zero cell gets a pooled pfDot placed Width by Height apart. Clicking the slot checks the
 * room type, fullness and any current bet, then asks CommonManager to switch rooms.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RoomSlot : MonoBehaviour
{
	private GameObjectPool		m_poolDot;

	public UILabel				labelRoomNo;
	public GameObject			objFull;
	public GameObject			pfDot;
	public UISlider				sliderUser;
	public UIGrid				gridChipUnit;
	public GameObject			objCurrent;
	public Transform			transDot;

	private int					m_nRoomId;

	// Admin
	public UILabel				labelAdminUser;

	/// <summary>
	/// Each chart column has MAX_Y rows, and the work grid is 50 columns wide.
	/// </summary>
	private const int			MAX_Y = 12;

	public int					Width = 34;
	public int					Height = 38;

	private void Awake()
	{
		// Up to 160 dots are pooled under transDot, so a rebuild reuses them instead of creating
		// new objects.
		m_poolDot = new GameObjectPool(pfDot, 160, transDot);

		labelAdminUser.gameObject.SetActive( MonoSingleton<DataManager>.instance.IS_ADMIN_SUPER );
	}

	public void InitSet(pktRoom pRoom, int nRoomId, int nIndex)
	{
		string szDotAll = ( (nIndex==1) ? pRoom.szSum : pRoom.szTriple );

		m_nRoomId = nRoomId;

		// Room ids are 0-based, but the label is 1-based, so id 0 shows "1".
		labelRoomNo.text = (nRoomId+1).ToString();

		objCurrent.SetActive( m_nRoomId == MonoSingleton<Global>.instance.ROOM_ID );

		List<int> nChipList = pRoom.pInfo.nChipList;
		List<Transform> transChipUnits = gridChipUnit.GetChildList();
		for( int i=0 ; i<transChipUnits.Count ; i++ )
		{
			// Only the first nChipList.Count chip units stay visible, and the rest are hidden.
			transChipUnits[i].gameObject.SetActive(	i < nChipList.Count );

			if( i < nChipList.Count )
			{
				transChipUnits[i].GetComponent<UISprite>().spriteName = string.Format("Chip_{0}", nChipList[i]);		// "Chip_1" 형식으로 만들어진다..
			}
		}

		// Float division gives the fill ratio, e.g. 3 of 8 users gives 0.375; if nMaxUser is 0 the
		// result is infinity or NaN instead of an exception.
		sliderUser.value = (float)pRoom.pInfo.nUser / (float)pRoom.pInfo.nMaxUser;

		objFull.SetActive( pRoom.pInfo.nUser >= pRoom.pInfo.nMaxUser );

		if( MonoSingleton<DataManager>.instance.IS_ADMIN_USER )
		{
			labelAdminUser.text = string.Format("{0} / {1}", pRoom.pInfo.nUser, pRoom.pInfo.nMaxUser);
		}

		if( string.IsNullOrEmpty(szDotAll) == false )
		{
			UpdateDots(nIndex, szDotAll);
		}
	}

	/// <summary>
	/// Each comma-separated part is one column whose characters stack upward. A character's code is
	/// its digit ('1' gives 0) or 'a'..'g' + 10000 or 'A'..'G' + 20000, plus 1 + nCol. The first
	/// character adds 100 and the last adds 1000. An empty part writes 100 at row 0.
	/// </summary>
	private void UpdateDots(int nIndex, string szDotAll)
	{
		if( MonoSingleton<DataManager>.instance.IsItemUsable( nIndex == 0 ? ItemCode.PICK_3 : ItemCode.PICK_4 ) == false )
		{
			return;
		}

		// Dots are cleared only after the item check passes, so an unusable item leaves the pool
		// as it was.
		m_poolDot.ClearAllInstance();

		string[]	tempIConStrings				= szDotAll.Split (',');
		int[,]		tempList					= new int[50, MAX_Y];
		int			nByteX=0, nByteY=0, nLastByteX=0;
		int			nMaxLineNum					= 0;
		int			i, j, nPowCol;
		int			nChar;

		for (i=0; i<tempIConStrings.Length; i++) 
		{
			nByteX			= i;
			nPowCol			= 0;

			string temp = tempIConStrings[i];

			int nCol		= 10;

			if( temp.Length == 0 )
			{
				nMaxLineNum				= Mathf.Max( nByteX, nMaxLineNum );

				tempList[nByteX, 0]		= 100;

				nByteX++;
			}
			else
			{
				for (j=0; j<temp.Length; j++) 
				{
					nLastByteX = nByteX;
					nByteY = nPowCol;

					nChar = temp[j];
					int nDot = nChar - '1';

					if( nChar >= 'a' && nChar <= 'g' )
					{
						nDot = nChar - 'a' + 10000;
					}
					else if( nChar >= 'A' && nChar <= 'G' )
					{
						nDot = nChar - 'A' + 20000;
					}

					tempList[nByteX, nPowCol] = nDot + 1 + nCol;

					if( j == 0 )
					{
						tempList[nByteX, nPowCol] += 100;
					}

					if( j == temp.Length-1 )
					{
						tempList[nByteX, nPowCol] += 1000;
					}
					else
					{
						// A column turns sideways at the 12th character, or when the cell above is
						// already filled. Turning adds 10 to this cell and makes nCol 30, so later
						// characters advance nByteX (the column) instead of the row.
						if( nCol == 10 )
						{
							if( j >= 11 || tempList[nByteX, nPowCol+1] != 0 )
							{
								tempList[nByteX, nPowCol] += 10;

								nCol += 20;
							}
						}
					}

					nMaxLineNum						= Mathf.Max( nByteX, nMaxLineNum );

					if( nCol == 10 )
					{
						nPowCol++;
					}
					else
					{
						nByteX++;
					}
				}
			}
		}

		// Example "12": cell [0,0] = 0+1+10+100 = 111, cell [0,1] = 1+1+10+1000 = 1012. Because
		// the string does not end with a comma, this step takes 1000 off the last cell, leaving
		// 12.
		if( szDotAll.Substring(szDotAll.Length-1, 1) != "," )
		{
			tempList[nLastByteX, nByteY] -= 1000;
		}

		// When sideways runs push past the last part's column, the drawn window shifts right. Then
		// only the last tempIConStrings.Length columns are shown.
		int nLineDelta = nMaxLineNum - ( tempIConStrings.Length-1 );
		for( i=0 ; i<tempIConStrings.Length ; i++ )
		{
			for( j=0 ; j<MAX_Y ; j++ )
			{
				if( tempList[ nLineDelta+i, j ] != 0 )
				{
					GameObject objDot = m_poolDot.GetNextObject();
					objDot.transform.localPosition = new Vector3(i*Width, j*Height);

					objDot.GetComponent<RoomDot>().InitSet(nIndex, tempList[ nLineDelta+i, j ]);
				}
			}
		}
	}

	public void OnClickChangeRoom()
	{
		if( MonoSingleton<Global>.instance.ROOM_ID == m_nRoomId )
		{
			return;
		}

		// m_nRoomId indexes m_pRoomList directly, so it is only valid while that list matches the
		// one the slots were built from.
		if( MonoSingleton<DataManager>.instance.ValidRoom( ( MonoSingleton<DataManager>.instance.m_pRoomList[m_nRoomId] ).pInfo.eType ) == false )
		{
			MonoSingleton<MsgBox>.instance.ShowStatusBar( "You need to use the [Table Ticket]", 3 );
			return;
		}


		// A full room is refused without any message, unlike the room-type check above.
		if( MonoSingleton<DataManager>.instance.IsRoomFull(m_nRoomId) )
		{
			return;
		}

		// 게임중일때 경고창 
		if( MonoSingleton<DataManager>.instance.MY_BET_CHIP > 0 )
		{
			// While the player has chips bet, the move happens only after a yes answer.
			MonoSingleton<MsgBox>.instance.Admin_DialogYesNo("Do you really want to move?", 
				(bool bYes) =>
				{
					if( bYes )
					{
						ChangeRoom();
					}
				}
			);

			return;
		}

		ChangeRoom();
	}

	private void ChangeRoom()
	{
		MonoSingleton<CommonManager>.instance.ChangeRoomSlide(m_nRoomId);
	}
}
