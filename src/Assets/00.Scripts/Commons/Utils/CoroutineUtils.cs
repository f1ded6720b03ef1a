/*
 * Runs an action later through coroutines on the shared CoroutineUtils component, found or created
 * on first call: after some seconds, on the next frame, or once a condition returns true.
 */
using System;
using System.Collections;
using UnityEngine;

public class CoroutineUtils : MonoSingleton<CoroutineUtils>
{
    public static void DelaySecondsRoutine(Action action, float seconds)
    {
        instance.StartCoroutine(coDelaySeconds(action, seconds));
    }

    public static void OnNextFrameRoutine(Action action)
    {
        instance.StartCoroutine(coNextFrame(action));
    }

    public static void WhenTrueRoutine(Func<bool> condition, Action action)
    {
        instance.StartCoroutine(coWhenTrue(condition, action));
    }

    static IEnumerator coDelaySeconds(Action action, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    static IEnumerator coNextFrame(Action action)
    {
        yield return null;
        action();
    }

    static IEnumerator coWhenTrue(Func<bool> condition, Action action)
    {
        // If condition is already true, action runs inside the start call with no wait.
        while (!condition())
            yield return null;
        action();
    }
}
