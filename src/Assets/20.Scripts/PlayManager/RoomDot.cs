/*
 * Draws one dot of a result board from a packed integer whose decimal digits carry separate
 * fields. The ones digit is the number shown, and nNumber / 10000 picks a blue background or the
 * double marker. The tens, hundreds and thousands digits choose which of four edge lines are
 * drawn. nIndex 1 gets its own label colour, and a non-zero ADMIN_TRIPLE_NO hides labels whose
 * digit differs from it.
 */
using UnityEngine;

public class RoomDot : MonoBehaviour
{
    public UILabel labelNumber;
    public UISprite sprBg;
    public GameObject objDouble;
    public GameObject objLeft;
    public GameObject objRight;
    public GameObject objTop;
    public GameObject objBottom;

    static Color SUM_4_COLOR = new Color(0f, 217f / 255f, 109f / 255f);
    static Color SUM_17_COLOR = new Color(1f, 200f / 255f, 0f);

    public void InitSet(int nIndex, int nNumber)
    {
        // Shown when nIndex is 1, when no filter is set, or when the ones digit matches the
        // filter.
        bool bShow = (nIndex == 1 || MonoSingleton<DataManager>.instance.ADMIN_TRIPLE_NO == 0 || MonoSingleton<DataManager>.instance.ADMIN_TRIPLE_NO == (nNumber % 10));
        bool bNum = (nNumber % 10 > 0);
        labelNumber.text = (bShow&&bNum) ? (nNumber % 10).ToString() : "";
        
        // For example, 10113 gives 1 (blue background) and 20003 gives 2 (black background with
        // the double marker); any other value gives black.
        int nColor = nNumber / 10000;
        if (nIndex == 1)
            labelNumber.color = nNumber % 10 == 4 ? SUM_4_COLOR : SUM_17_COLOR;

        // A ones digit of 0 hides the background and leaves the label empty.
        sprBg.gameObject.SetActive(bNum);
        // When the filter hides the label, the background colour and double marker keep whatever
        // state they had before.
        if (bShow)
        {
            sprBg.color = nColor == 1 ? Color.blue : Color.black;
            objDouble.SetActive(nColor == 2);
        }

        // All four edges are cleared first so that a reused dot drops the lines from its previous
        // value.
        objLeft.SetActive(false);
        objRight.SetActive(false);
        objTop.SetActive(false);
        objBottom.SetActive(false);
        // The tens digit picks the edge pattern. For example, 1013 has tens 1 and thousands 1, so
        // left, right and top are drawn.
        int nDivison = (nNumber / 10) % 10;   // 분할

        if (nDivison == 1)
        {
            objLeft.SetActive(true);
            objRight.SetActive(true);
            // 3010
            if ((nNumber / 1000 % 10) == 1)
            {
                objTop.SetActive(true);
            }
        } 
        else if (nDivison == 2)
        {
            // 0120
            objLeft.SetActive(true);
            objTop.SetActive(true);
        }   
        else if (nDivison == 3)
        {
            // 0130
            objTop.SetActive(true);
            objBottom.SetActive(true);
            if ((nNumber / 1000 % 10) == 1)
            {
                objRight.SetActive(true);
            }
        }

        // 0100
        if (nNumber / 100 % 10 == 1)
        {
            // The hundreds digit adds the bottom edge on top of whichever pattern the tens digit
            // chose.
            objBottom.SetActive(true);
        }
    }
}
