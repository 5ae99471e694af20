/*
 * Shuffles a list in place with Fisher–Yates. Random.Range's exclusive upper bound lets j run over
 * 0..i inclusive.
 */
using System.Collections.Generic;

public static class GalmeLorExtensions
{
    /// <summary>
    /// Shuffles the list in place.
    /// </summary>
    public static void Randomize<T>(this IList<T> list)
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
