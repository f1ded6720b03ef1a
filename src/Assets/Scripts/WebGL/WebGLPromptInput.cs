using System;
using UnityEngine;
using UnityEngine.UI;

// 모바일 WebGL에서 InputField 대신 브라우저 prompt로 입력 받는다.
public class WebGLPromptInput : MonoBehaviour
{
    public Action<string> OnConfirmed;

    // prompt 결과 (브라우저가 SendMessage로 호출)
    public void OnPromptConfirmed(string text)
    {
        InputField input = GetComponent<InputField>();
        if (input != null)
            input.text = text;

        if (OnConfirmed != null)
            OnConfirmed(text);
    }
}
