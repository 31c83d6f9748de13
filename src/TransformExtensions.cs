using System;
using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// The first descendant of t (depth first, t itself not included) that fits the predicate, or
    /// null.
    /// </summary>
    public static Transform FindInChildren(this Transform t, Func<Transform, bool> predicate)
    {
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (predicate(child)) return child;

            Transform found = child.FindInChildren(predicate);
            if (found != null) return found;
        }
        return null;
    }
}
