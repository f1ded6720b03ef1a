/*
 * Holds fixed build and screen constants and sets the startup resolution. PACKAGE_NAME and
 * PRODUCT_NAME return test or live values depending on Global.IS_SERVICE. SetResolution compares
 * the real screen with a 1080x1920 portrait target: on Android it can narrow the width to 9:16,
 * and on a Windows player it switches to windowed mode.
 */
using UnityEngine;

public class Define
{
    public static readonly int BUNDLE_VERSION = 10405;
    public static readonly string GAME_NAME = "Dice";
    public static readonly float SCREEN_HEIGHT = 1920f; //기준이 되는 목표 세로 해상도
    public static readonly float SCREEN_WIDTH = 1080f;  //기준이 되는 목표 가로 해상도
    public static readonly float SCREEN_RATIO_A = 9f;   //기준이 되는 목표 해상도 비율 A
    public static readonly float SCREEN_RATIO_B = 16f;  //기준이 되는 목표 해상도 비율 B
    public static readonly bool IS_FULL_SCREEN = false;

    public static string PACKAGE_NAME
    {
        get
        {
            if (!Global.IS_SERVICE)
            {
                return "com.daltaZa.Dice.Test";
            }
            return "com.daltaZa.Dice";
        }
    }
    public static string PRODUCT_NAME
    {
        get
        {
            if (!Global.IS_SERVICE)
            {
                return "Dice Test";
            }
            return "Social Dice";
        }
    }

    public static bool IS_LONG_PORTRAIT
    {
        get
        {
            // 9/16 is 0.5625, so this is true only for screens slightly narrower than 9:16 or
            // more; for example 1080x2340 gives 0.4615 (true) and 1080x1920 gives 0.5625 (false).
            return (Screen.width / (float)Screen.height < 0.562f);
        }
    }

    public static void SetResolution()
    {
        // Change resolution
        float fYScale = Screen.height / SCREEN_HEIGHT;
        float fXScale = Screen.width / SCREEN_WIDTH;

        // Mobile
        if (Application.platform == RuntimePlatform.Android) 
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // True when the screen's width is larger relative to the 1080 target than its height
            // is to the 1920 target, meaning the screen is wider than 9:16.
            bool swap = fXScale > fYScale;
            float fWidth = Screen.width;
            float fHeight = Screen.height;
            // When the screen is wider than the target, the width is rebuilt from the height at
            // 9:16; for example 1440x1920 gives fX 1.333 and fY 1.0, so the width becomes
            // 1920*9/16 = 1080 and the resolution is set to 1080x1920.
            if (fXScale > 1.0f || swap)
            {
                fWidth = fHeight * SCREEN_RATIO_A / SCREEN_RATIO_B;
                Screen.SetResolution((int)fWidth, (int)fHeight, IS_FULL_SCREEN);
            }
            else
            {
                Screen.SetResolution((int)fWidth, (int)fHeight, IS_FULL_SCREEN);
            }
            Debug.LogFormat("> Change Resolution ({0}) : {1} x {2} -> {3} x {4}", swap, Screen.currentResolution.height, Screen.currentResolution.width, fHeight, fWidth);
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            // Desktop builds always run windowed and keep whatever size the window has.
            Screen.fullScreen = false;
        }
    }
}
