/*
 * Shows a prize amount as digit sprites, ones digit in the first slot, widening the frame and
 * toggling the comma and big objects once the amount reaches a thousand or a million.
 */
using UnityEngine;

public class DigitalPrize : MonoBehaviour
{
    public GameObject objComma;
    public UISprite[] sprPrizes;
    public UISprite sprEdge;
    public GameObject  objBig;

    public void UpdateAmount(int nAmount)
    {
        sprEdge.width   = (nAmount >= 1000000) ? 260 : 220;

        objBig.SetActive(nAmount >= 1000000);
        objComma.SetActive(nAmount >= 1000);

        string szName;
        // Example with four slots: 1234 gives 4,3,2,1 and 7 gives 7,Empty,Empty,Empty; an amount
        // of 0 still shows 0 in slot 0.
        for(int a = 0; a < sprPrizes.Length; a++)
        {
            //-- 뒤에 불필요한 0의 텍스처는 비워두도록 변경한다
            szName  = (nAmount > 0 || a == 0) ? string.Format("digital_Num_{0}", nAmount % 10) : "digital_Num_Empty";
            sprPrizes[a].spriteName = szName;
            nAmount /= 10;
        }
    }
}
