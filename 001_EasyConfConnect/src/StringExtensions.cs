using System;

public static class StringExtensions
{
    public static string TruncateWithSuffix(this string text, int maxLength, bool addEllipsis)
    {
        string result;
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
        string[] array = System.Text.RegularExpressions.Regex.Split(text, "\\D+");
        int[] result;
        if (array.Length <= 1)
        {
            result = null;
        }
        else
        {
            int[] array2 = new int[array.Length - 1];
            for (int i = 1; i < array.Length; i++)
            {
                array2[i - 1] = int.Parse(array[i]);
            }
            result = array2;
        }
        return result;
    }
}
