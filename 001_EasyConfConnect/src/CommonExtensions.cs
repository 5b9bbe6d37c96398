/*
 * Extension helpers for enum display names, lenient enum parsing and rectangle intersection.
 */
using System.Text.RegularExpressions;

public static class CommonExtensions
{
    public static string ToDisplayName(this System.Enum eArg)
    {
        // Every character outside letters, digits and underscore becomes an underscore; for
        // example, the flags text "A, B" becomes "A__B".
        var rgx = new Regex("[^a-zA-Z0-9_]");  // this excludes dots and spaces
        return rgx.Replace(eArg.ToString(), "_");
    }
    /// <summary>
    /// Spaces, colons and hyphens are removed before parsing, so "On Air" parses as OnAir. A failed
    /// parse returns default(T).
    /// </summary>
    public static T ParseEnum<T>(this string value) where T : struct
    {
        T e;
        if (System.Enum.TryParse(StripSeparators(value), out e))
        {
            return e;
        }

        return default(T);
    }

    public static string StripSeparators(this string value)
    {
        return System.Text.RegularExpressions.Regex.Replace(value, "[ :-]", string.Empty);
    }
    /// <summary>
    /// Rectangle is a struct, so only the copy is intersected and a stays unchanged; if the
    /// rectangles do not overlap, the result is empty.
    /// </summary>
    public static System.Drawing.Rectangle IntersectWith(this System.Drawing.Rectangle a, System.Drawing.Rectangle b)
    {
        var intersection = a;
        intersection.Intersect(b);
        return intersection;
    }
}
