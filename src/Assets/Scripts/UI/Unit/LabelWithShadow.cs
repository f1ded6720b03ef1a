/*
 * Sets one text on a label and, when assigned, on its shadow label.
 */
using UnityEngine;

public class LabelWithShadow : MonoBehaviour
{
    public UILabel label;
    public UILabel labelShadow;

    public void SetText(string text)
    {
        label.text = text;
        if (labelShadow != null)
            labelShadow.text = text;
    }
}
