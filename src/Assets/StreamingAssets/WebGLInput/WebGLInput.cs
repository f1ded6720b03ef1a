/*
 * Declares a keyboard event callback signature and three line-handling modes for text input.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WebGLSupport
{
    public delegate void KeyboardEventHandler(WebGLInput input, KeyboardEvent keyboardEvent);

    public enum LineType
    {
        SingleLine,
        MultiLineSubmit,
        MultiLineNewline
    }

}
