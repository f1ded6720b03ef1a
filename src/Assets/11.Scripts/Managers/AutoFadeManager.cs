/*
 * Each SetFade runs one coroutine on the singleton that steps sprFade's alpha up over fadeIn
 * seconds and down over fadeOut seconds, using frame time.
 */
using System;
using System.Collections;
using UnityEngine;

// 화면을 color로 덮었다가(fadeIn) onMiddle을 부르고 다시 걷는다(fadeOut).
public class AutoFadeManager : MonoSingleton<AutoFadeManager>
{
    public UISprite sprFade;

    public void SetFade(float fadeIn, float fadeOut, Color color, Action onMiddle)
    {
        StartCoroutine(coFade(fadeIn, fadeOut, color, onMiddle));
    }

    IEnumerator coFade(float fadeIn, float fadeOut, Color color, Action onMiddle)
    {
        for (float t = 0f; t < fadeIn; t += Time.deltaTime)
        {
            SetColor(color, t / fadeIn);
            yield return null;
        }
        // Sets full cover explicitly, since the loop's last t is under fadeIn; with fadeIn 0 the
        // loop never runs, so there is no division by zero and the cover is instant.
        SetColor(color, 1f);

        onMiddle?.Invoke();

        for (float t = 0f; t < fadeOut; t += Time.deltaTime)
        {
            SetColor(color, 1f - t / fadeOut);
            yield return null;
        }
        SetColor(color, 0f);
    }

    void SetColor(Color color, float alpha)
    {
        if (sprFade == null)
            return;
        color.a = alpha;
        sprFade.color = color;
        sprFade.gameObject.SetActive(alpha > 0f);
    }
}
