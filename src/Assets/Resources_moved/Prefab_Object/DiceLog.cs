/*
 * Shows a round's dice sorted by value, each keeping its colour from its position: index 0, 1 and
 * 2 pick R, B and G in the sprite name Dice_{value}_{letter}.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DiceLog : MonoBehaviour
{
	private class cDice {
		public int nValue;
		public int nColor;
	}
	private List<cDice> m_pDiceList = new List<cDice>();

	public UISprite[] sprDices;
	private string[] TEXTs = new string[] { "R", "B", "G" };

	public void SetDice(int[] nDices, bool bDoubleChance)
	{
		for (int i = 0; i < nDices.Length; ++i)
		{
			m_pDiceList.Add(new cDice { nValue = nDices[i], nColor = i });
		}

		m_pDiceList.Sort((DiceA, DiceB) => DiceA.nValue.CompareTo(DiceB.nValue));

		for (int i = 0; i < nDices.Length; ++i)
		{
			this.sprDices[i].spriteName = string.Format("Dice_{0}_{1}", m_pDiceList[i].nValue, TEXTs[m_pDiceList[i].nColor]);
		}
	}
}
