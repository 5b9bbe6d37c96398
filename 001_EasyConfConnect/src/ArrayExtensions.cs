/*
 * Generic array helpers. FillWith overwrites every element in place and returns the same array, so
 * calls can be chained. Slice copies a run into a new array. The two equality checks compare
 * elements with IEquatable<T>.Equals, either over whole arrays or over one index range that
 * applies to both.
 */
using System;

public static class ArrayExtensions
{
    public static T[] FillWith<T>(this T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = value;
        }
        return array;
    }
    /// <summary>
    /// A positive end is an exclusive end index; otherwise its magnitude is the count. So Slice(2,
    /// 5) and Slice(2, -3) both copy indices 2 to 4, and end 0 gives an empty array. Bounds aren't
    /// checked, so a run past the array throws IndexOutOfRangeException.
    /// </summary>
    public static T[] Slice<T>(this T[] array, int start, int end)
    {
        int length;
        T[] result;
        if (end > 0)
        {
            length = end - start;
        }
        else
        {
            length = -1 * end;
        }
        result = new T[length];
        for (int i = 0; i < length; i++)
        {
            result[i] = array[i + start];
        }
        return result;
    }
    /// <summary>
    /// The same reference, including two nulls, counts as equal, and a single null does not. A
    /// range past either array's end returns false instead of throwing: lengths 10 and 8 with
    /// offset 5 and length 4 need 9 elements, so the result is false.
    /// </summary>
    public static bool ArraysEqualInRange<T>(this T[] first, T[] second, int offset, int length) where T : IEquatable<T>
    {
        bool ret;
        if (first == second)
        {
            ret = true;
        }
        else
        {
            if (first == null || second == null)
            {
                ret = false;
            }
            else
            {
                if (first.Length < offset + length || second.Length < offset + length)
                {
                    ret = false;
                }
                else
                {
                    for (int w = offset; w < offset + length; w++)
                    {
                        if (!first[w].Equals(second[w]))
                        {
                            ret = false;
                            return ret;
                        }
                    }
                    ret = true;
                }
            }
        }
        return ret;
    }
    public static bool ArraysEqual<T>(this T[] first, T[] second) where T : IEquatable<T>
    {
        bool ret;
        if (first == second)
        {
            ret = true;
        }
        else
        {
            if (first == null || second == null)
            {
                ret = false;
            }
            else
            {
                if (first.Length != second.Length)
                {
                    ret = false;
                }
                else
                {
                    for (long i = 0; i < first.Length; i++)
                    {
                        if (!first[i].Equals(second[i]))
                        {
                            ret = false;
                            return ret;
                        }
                    }
                    ret = true;
                }
            }
        }
        return ret;
    }
}
