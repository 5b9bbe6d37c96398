/*
 * Static extension helpers that share no state and work only on their arguments: array filling,
 * slicing and comparison, reading an assembly's link time from its PE header, turning enum names
 * into spaced words and back, and small checks and conversions for text, rectangles, host names,
 * ranges and lists. Enumify strips whitespace before parsing, so text produced by Wordify parses
 * back to its member.
 */
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using NameSpaceMeetingPresenter;

namespace HelperClasses
{
    public static class ArrayExtension
    {
        /// <summary>
        /// sets all values to the specified value
        /// </summary>
        public static T[] SetAllValues<T>(this T[] array, T value)
        {
            // Fills the array in place and returns the same instance so the call can be chained.
            for (var i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
            return array;
        }

        /// <summary>
        /// Returns a subset of array from position index to position end;
        /// </summary>
        public static T[] Part<T>(this T[] array, int index, int end)
        {
            int amount;
            // A positive end is an exclusive end position, so Part(2, 5) copies elements 2, 3 and
            // 4; a zero or negative end is a negated count, so Part(2, -3) copies the same three
            // and end 0 gives an empty array.
            if (end > 0) amount = end - index;
            else
            {
                amount = -end;
                end = index + amount;
            }
            T[] r = new T[amount];
            for (int i = 0; i < amount; i++)
                r[i] = array[i + index];
            return r;
        }

        public static bool EqualsArray<T>(this T[] a, T[] b, int index, int length) where T : IEquatable<T>

        {
            // The same reference counts as equal before any bounds check; otherwise both arrays
            // need at least index + length elements and must match position by position over that
            // range.
            if (a == b)
                return true;
            if ((a == null) || (b == null))
                return false;
            if (a.Length < (index + length) || b.Length < (index + length))
                return false;
            for (int i = index; i < index + length; i++)
                if (!a[i].Equals(b[i]))
                    return false;
            return true;
        }

        public static bool EqualsArray<T>(this T[] a, T[] b) where T : IEquatable<T>
        {
            if (a == b)
                return true;
            if ((a == null) || (b == null))
                return false;
            if (a.Length != b.Length)
                return false;
            for (long i = 0; i < a.Length; ++i)
                if (!a[i].Equals(b[i]))
                    return false;
            return true;
        }
    }

    public static class AssemblyExtention
    {
        public static DateTime GetLinkerTime(this Assembly assembly, TimeZoneInfo target = null)
        {
            var filePath = assembly.Location;
            // Offset 60 holds the position of the PE header, whose linker timestamp in seconds
            // since the Unix epoch sits 8 bytes further on; both must lie within the first 2048
            // bytes read below.
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            var buffer = new byte[2048];

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                stream.Read(buffer, 0, 2048);
            }

            var offset = BitConverter.ToInt32(buffer, c_PeHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + c_LinkerTimestampOffset);
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

            var tz = target ?? TimeZoneInfo.Local;
            var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);

            return localTime;
        }

    }

    public static class EnumExtensions
    {
        public static string Wordify(this Enum input)
        {
            // Spaces go before a capital that follows a lowercase letter or before a capital that
            // begins a word after an acronym, never at the start: CameraOne gives "Camera One" and
            // HDMIInput gives "HDMI Input".
            var r = new Regex("(?<=[a-z])(?<x>[A-Z])|(?<=.)(?<x>[A-Z])(?=[a-z])");
            return r.Replace(input.ToString(), " ${x}");
        }
        public static T Enumify<T>(this String input) where T : struct //Type Constraints
        {
            T result;
            // Text that matches no member yields default(T), the enum's zero value.
            if (Enum.TryParse(input.RemoveAllSpaces(), out result))
            {
                return result;
            }
            else
            {
                return default(T);
            }
        }
        public static string RemoveAllSpaces(this String input)
        {
            return Regex.Replace(input, @"\s+", "");
        }

        public static bool IsValidEmail(this string input)
        {
            // Null also returns false, since MailAddress throws on it and the catch handles that;
            // comparing Address with the input rejects text that parses only with a display name
            // around it.
            if (input == "")
                return false;
            try
            {
                MailAddress m = new MailAddress(input);

                return (m.Address == input);
            }
            catch
            {
                return false;
            }
        }

        public static Rectangle IntersectNew(this Rectangle first, Rectangle second)
        {
            // Rectangle is a value type, so first stays unchanged; without overlap the result is
            // empty.
            Rectangle ret = first;
            ret.Intersect(second);
            return ret;
        }
    }

    public static class NetworkExtension
    {
        public static System.Net.IPAddress ToIPAddress(this string hostNameOrAddress, bool favorIpV6 = false)
        {
            var favoredFamily = (favorIpV6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);

            var inetAddresses = System.Net.Dns.GetHostAddresses(hostNameOrAddress);

            // Falls back to the first address of any family, and gives null if resolution returns
            // none.
            return inetAddresses.FirstOrDefault(new AddressMatching.FamilyMatcher { ExpectedFamily = favoredFamily }.MatchesFamily) ?? inetAddresses.FirstOrDefault();
        }
    }

    public static class Extension
    {
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // 15.Clamp(0, 10) returns 10 and -3.Clamp(0, 10) returns 0.
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }
    }

    public static class StringExtention
    {
        /// <summary>
        /// Returns the numbers in the text in order: {12, 3} for both "a12b3" and "12b3".
        /// </summary>
        public static int[] GetNumbers(this string input)
        {
            string[] numbers = Array.FindAll(Regex.Split(input, @"\D+"), s => s.Length > 0);
            // Null, not an empty array, means no digits; a minus sign is a separator, so "-5"
            // gives {5}, and a run past the int range makes int.Parse throw.
            if (numbers.Length == 0) return null;
            int[] r = new int[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
                r[i] = int.Parse(numbers[i]);
            return r;
        }
    }
}
