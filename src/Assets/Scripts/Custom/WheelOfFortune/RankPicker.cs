/*
 * Builds a horizontal picker of ten values, 0 through 9 × x_fStep. Each entry is named by its
 * value times 100 with four digits, so an alphabetical sort gives numeric order. SetValue and
 * GetValue both work through these names, and the picker recentres whenever scrolling stops.
 */
using UnityEngine;

public class RankPicker : MonoBehaviour
{
	public float x_fStep = 1.0f;

	public GameObject pfPicker;
	public UIWrapContent wrapH;

	private Transform[] m_transPickers = new Transform[10];

	private UIScrollView m_Scrollview_H;
	private UICenterOnChild m_pCenter;

	void Awake()
	{
		for ( int i = 0; i < 10; ++i )
		{
			float fValue = i * x_fStep;
			GameObject obj = GameObject.Instantiate( pfPicker );
			obj.transform.SetParent( wrapH.transform );
			// With a step of 0.5, entry 3 is 1.5 and is named "0150".
			obj.transform.name = ( fValue * 100.0f ).ToString( "0000" );
			obj.transform.localScale = Vector3.one;
			// Labels show whole numbers when the step is above 1, otherwise one decimal place.
			obj.transform.Find( "Label" ).GetComponent<UILabel>().text = ( x_fStep > 1.0f ) ? fValue.ToString() : fValue.ToString( "0.0" );
			m_transPickers[i] = obj.transform;
		}

		wrapH.SortAlphabetically();
		m_pCenter = wrapH.GetComponent<UICenterOnChild>();
		m_Scrollview_H = wrapH.transform.parent.GetComponent<UIScrollView>();
		m_Scrollview_H.onStoppedMoving = OnStoppedMovingH;
	}

	/// <summary>
	/// The value is in hundredths, so SetValue(150) centres on 1.5. A value with no matching entry
	/// leaves the centre where it is.
	/// </summary>
	public void SetValue( int nValue )
	{
		foreach ( var trans in m_transPickers )
		{
			if ( trans.name == nValue.ToString( "0000" ) )
				m_pCenter.CenterOn( trans );
		}
	}


	public string GetValue()
	{
		// Returns the centred entry's name, such as "0150", rather than its label text.
		return m_pCenter.centeredObject.name;
	}

	void OnStoppedMovingH()
	{
		wrapH.transform.GetComponent<UICenterOnChild>().Recenter();
	}
}
