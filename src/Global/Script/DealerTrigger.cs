/*
 * Serializable weighted set of animation choices for one named dealer trigger.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DealerTrigger
{
	// Inner Class
	//==============================================
	[Serializable]
	public class Element
	{
		// Properties
		//==============================================

		// Public
		//----------------------------------------------
		public string	m_szTriggerName;

		public string	m_szAniName;
		public float	m_fAniNum;

		public int		m_nRate;

		public bool		m_bExistSub;
		public string	m_szAniNameSub;
		public int		m_nAniNumSub;
		public int		m_nRateSub;

		/// <summary>
		/// Cumulative rate filled in by DealerControl.Awake; PlayAni picks the first element whose
		/// value exceeds its 0–99 roll.
		/// </summary>
		public int		m_nRateOrder;
	}
	public string			m_szName;
	public	List<Element>	pElements = new List<Element>();
}
