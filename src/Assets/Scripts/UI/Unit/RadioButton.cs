/*
 * GetActiveIndex gives the first toggle that is on, or -1; Select turns on only the given index,
 * so an out-of-range index turns all off.
 */
using UnityEngine;

// 하나만 켜지는 UIToggle 묶음
public class RadioButton : MonoBehaviour
{
    public UIToggle[] toggles;

    public int GetActiveIndex()
    {
        for (int i = 0; i < toggles.Length; i++)
        {
            if (toggles[i].value)
                return i;
        }
        return -1;
    }

    public void Select(int index)
    {
        for (int i = 0; i < toggles.Length; i++)
            toggles[i].value = i == index;
    }
}
