/*
 * Shuffles in place: each i from Count-1 down to 1 swaps with a random j in 0..i (Range excludes
 * i+1); StaticUtil.Shuffle forwards here.
 */
using System.Collections.Generic;

public static class ListShuffleExtensions
{
    // Fisher-Yates
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}

public static class StaticUtil
{
    public static void Shuffle<T>(List<T> list)
    {
        list.Shuffle();
    }
}
