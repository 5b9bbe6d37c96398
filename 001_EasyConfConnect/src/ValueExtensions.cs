/*
 * Generic helpers: Clamp returns min or max when val falls outside them by CompareTo, and
 * CloneList builds a new List from each item's Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class ValueExtensions {

    public static T Clamp<T>(this T val, T min, T max)
        where T : IComparable<T> {
        if (val.CompareTo(min) < 0) return min;
        else if (val.CompareTo(max) > 0) return max;
        else return val;
    }

    public static IList<T> CloneList<T>(this IList<T> ilist)
    where T : ICloneable {
        return ilist.Select(item => (T)item.Clone()).ToList();
    }
}
