/*
 * Sets the tween path of a flying chip and shows one chip object picked by the digit count of the
 * amount, clamped to the last; e.g. 350 shows the third.
 */
using UnityEngine;

public class ChipMove : MonoBehaviour
{
    public TweenPosition twPos;
    public GameObject[] objChips;  // 1,10,100,1000,10000

    public void InitSet(Vector3 vFrom, Vector3 vTo, double fAddBetChip)
    {
        this.twPos.from = vFrom;
        this.twPos.to = vTo;

        int nChipLength = Mathf.Min(((int)fAddBetChip).ToString().Length, objChips.Length);

        for (int i = 0; i < objChips.Length; ++i)
            objChips[i].SetActive(i == nChipLength - 1);
    }
}
