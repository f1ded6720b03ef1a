/*
 * Sets a slot's name label and icon sprite; icon 3 selects imoticon_03.
 */
using UnityEngine;

public class EmoticonSlot : MonoBehaviour
{
    public UILabel labelName;
    public UISprite sprIcon;

    public void Set(int nIconNo, string szName)
    {
        labelName.text      = szName;
        sprIcon.spriteName  = string.Format("imoticon_{0:D2}", nIconNo);
    }
}
