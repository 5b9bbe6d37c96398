/*
 * String helpers: one cuts text to a maximum length with an optional ellipsis, the other turns
 * every run of digits into an integer.
 */
using System;

public static class StringExtensions
{
    public static string TruncateWithSuffix(this string text, int maxLength, bool addEllipsis)
    {
        string result;
        // The ellipsis is added after the cut, so the result can be maxLength + 1 characters:
        // "abcdef" with 3 gives "abc…".
        if (text.Length > maxLength)
        {
            result = text.Substring(0, maxLength) + (addEllipsis ? "…" : string.Empty);
        }
        else
        {
            result = text;
        }
        return result;
    }

    public static int[] SplitToInts(this string text)
    {
        // Splitting on non-digit runs leaves empty pieces at the ends, which are removed: "a12b-3"
        // gives [12, 3], so minus signs are lost, and a string with no digits gives null.
        string[] array = Array.FindAll(System.Text.RegularExpressions.Regex.Split(text, "\\D+"), s => s.Length > 0);
        int[] result;
        if (array.Length == 0)
        {
            result = null;
        }
        else
        {
            int[] array2 = new int[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                array2[i] = int.Parse(array[i]);
            }
            result = array2;
        }
        return result;
    }
}
