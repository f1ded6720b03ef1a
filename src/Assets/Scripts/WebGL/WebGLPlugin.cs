/*
 * Each call maps onto Screen.fullScreen or Application.OpenURL; pCopyToClipboard only keeps the
 * text in CLIPBOARD and logs it, without touching the system clipboard.
 */
using UnityEngine;

// WebGL 브라우저 기능. 브라우저 밖에서는 Screen과 Application으로 처리한다.
public static class WebGLPlugin
{
    public static string CLIPBOARD = string.Empty;

    public static bool IsFullScreen()
    {
        return Screen.fullScreen;
    }

    public static void ExitFullScreen()
    {
        Screen.fullScreen = false;
    }

    public static void ScreenLock()
    {
        Screen.fullScreen = true;
    }

    public static void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    public static void pCopyToClipboard(string text)
    {
        CLIPBOARD = text;
        Debug.Log("> Clipboard : " + text);
    }
}
