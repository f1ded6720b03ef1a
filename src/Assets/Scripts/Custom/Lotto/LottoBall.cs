/*
 * Colours a numbered lotto ball. InitSet must run first, because it reads the ball number from the
 * object's name, and SetColor uses that number with a ball-set offset to pick one of five matching
 * background and stripe colours. CopyBall gives this ball another ball's colours and number text.
 */
using UnityEngine;

public class LottoBall : MonoBehaviour
{
	public int BALL_NUMBER { get; set; }

	public UISprite sprBg;
	public UISprite sprStrips;
	public UILabel labelNumber;

	string[] COLOR_BG = new string[5]
	{
		"#FFFF00",
		"#FF0000",
		"#00FF00",
		"#FFFFFF",
		"#001FFF",
	};

	string[] COLOR_STRIPE = new string[5]
	{
		"#FFF781",
		"#FF8A8A",
		"#198E00",
		"#656565",
		"#0083FF",
	};


	public void InitSet()
	{
		
		// The name must contain an underscore followed by a number, as in "Ball_7"; the part after
		// the first underscore is both the value and the label text.
		BALL_NUMBER = System.Convert.ToInt32(name.Split('_')[1]);
		labelNumber.text = name.Split('_')[1];

	}

	public void SetColor( int nBallSet )
	{
		// The index rotates with the set. Ball 7 in set 1 gives (7 + 1) % 5 = 3, and the same ball
		// in set 2 gives 4.
		int idx = ( BALL_NUMBER + nBallSet ) % 5;

		sprBg.color = GetColor( COLOR_BG[idx] );
		sprStrips.color = GetColor( COLOR_STRIPE[idx] );

		// Only palette entries 1 and 4 get a white number; the other three get black.
		labelNumber.color = (( idx == 1 || idx == 4 ) ? Color.white : Color.black );
	}

	Color GetColor( string szColor )
	{
		Color rtColor;
		ColorUtility.TryParseHtmlString( szColor, out rtColor );
		return rtColor;
	}

	public void CopyBall( LottoBall pBall )
	{
		sprBg.color = pBall.sprBg.color;
		sprStrips.color = pBall.sprStrips.color;
		labelNumber.text = pBall.labelNumber.text;
		labelNumber.color = pBall.labelNumber.color;
	}

}
