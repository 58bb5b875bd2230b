/*
 * Extension helpers that check and convert free text. They cover enum lookup by member name, tests
 * for numbers, email, phone, URL, IP and dates, tolerant conversions to int, long and nullable
 * values, and small string cleanups. Most helpers catch exceptions and report false, null or a
 * default, so callers get a value instead of an error. ToInt and ToIntNull both go through
 * IsNumeric, so their accepted range is that of int. IsUrl first adds a scheme with ToUrl and then
 * runs the URI check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Net;
using System.ComponentModel;


public static class StringExtensions
{
    public static T ToEnum<T>(this string str, T defaultValue)
    {
        // If T is not an enum, the default comes back without any search.
        if (!typeof(T).GetTypeInfo().IsEnum)
        {
            return defaultValue;
        }
        foreach (FieldInfo enumItem in typeof(T).GetRuntimeFields())
        {
            // The comparison is exact and case-sensitive, so "red" does not match a member named
            // Red.
            if (enumItem.Name == str)
            {
                // Enum members are static fields, so GetValue ignores its object argument and
                // returns the member's value.
                return (T)Convert.ChangeType(enumItem.GetValue(enumItem), typeof(T));
            }
        }
        if (defaultValue != null)
        {
            return defaultValue;
        }
        throw new Exception();
    }

    public static T[] ToEnum<T>(this string[] arr, T defaultValue)
    {
        if (arr == null)
        {
            return null;
        }

        T[] ret = new T[arr.Length];
        for (int i = 0; i < arr.Length; i++)
        {
            // Each entry is trimmed before the lookup, and unknown names become defaultValue.
            ret[i] = arr[i].Trim().ToEnum(defaultValue);
        }

        return ret;
    }

    /// <summary>
    /// verifica se la stringa contiene 2 o piu punti (viene da scansione rak)
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static bool IsRafBarcodeFormat(this string str)
    {
        try
        {
            // "12.34.56" has two dots and gives true; one dot or null gives false.
            return str != null && str.Count(c => c == '.') > 1 ? true : false;
        }
        catch
        {
            return false;
        }
    }

    public static bool IsFloat(this string str)
    {
        try
        {
            // float.Parse follows the current culture, so whether a comma or a dot is the decimal
            // separator depends on it; null or bad text throws and ends as false.
            float.Parse(str);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static bool IsFloat(this object str)
    {
        if (str == null)
        {
            return false;
        }

        // The object is judged by its ToString text, so the boxed float 1.5 passes.
        return IsFloat(str.ToString());
    }

    public static bool IsNumeric(this string str)
    {
        try
        {
            // Only values within int range pass, so an 11-digit string is not numeric.
            int.Parse(str);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static bool IsNumeric(this object str)
    {
        if (str == null)
        {
            return false;
        }

        return IsNumeric(str.ToString());
    }

    public static bool Contains(this string source, string toCheck, StringComparison comp)
    {
        // A null source gives false, because a null compared with >= 0 is false.
        return source?.IndexOf(toCheck, comp) >= 0;
    }

    public static bool IsAnEmail(string input)
    {
        var pattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-" +
            @"]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9" +
            @"-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
        // Matching is case-insensitive and anchored to the whole string; a match running past 250
        // ms throws RegexMatchTimeoutException instead of returning a result.
        return Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
    }

    public static bool IsPhoneNumber(this string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return false;

        // After spaces and dashes are removed, "+39 333-123-4567" becomes "+393331234567".
        input = input.Replace(" ", "").Replace("-", "");

        // The pattern is not anchored, so any run of ten digits anywhere in the text gives a
        // match, and longer numbers pass too.
        string pattern = "\\+?[0-9]{10}";

        return Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
    }

    public static bool IsEmail(this string input)
    {
        return IsAnEmail(input);
    }

    public static bool IsValidDate_yyyymmdd(this string date)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(date))
            {
                return false;
            }
            if (date.Length != 8)
            {
                return false;
            }

            int year = int.Parse(date.Substring(0, 4));
            int month = int.Parse(date.Substring(4, 2));
            int day = int.Parse(date.Substring(6, 2));

            DateTime _ = DateTime.Parse(year.ToString() + "/" + month.ToString() + "/" + day.ToString());
            // As in the int overload, a real date still fails when its year is outside 2017 to
            // 2100.
            if (year < 2017 || year > 2100)
            {
                return false;
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }


    public static bool IsUrl(this string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return false;
        }

        try
        {
            input = input.ToUrl();
            return Uri.IsWellFormedUriString(input, UriKind.RelativeOrAbsolute);
        }
        catch
        {
            return false;
        }
    }

    public static bool IsValidIP(this string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return false;

        IPAddress address = null;
        IPAddress.TryParse(input, out address);
        // When parsing fails, TryParse leaves the address null, which gives false.
        return address != null;
    }

    public static string ToUrl(this string url)
    {
        if (url.Contains("http"))
        {
            return url;
        }

        return url.Insert(0, "http://");
    }
    public static IPAddress ToIP(this string ipStr)
    {
        if (string.IsNullOrWhiteSpace(ipStr))
        {
            return null;
        }

        IPAddress ret = null;
        IPAddress.TryParse(ipStr, out ret);

        return ret;
    }
    public static int? GetPosition(this Dictionary<string, int> colmap, string colname)
    {
        // A null map or a missing column name gives null instead of throwing.
        if (colmap == null || !colmap.ContainsKey(colname))
        {
            return null;
        }

        return colmap[colname];
    }

    public static int? ToIntNull(this string value, bool checkNumeric = true)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        else if (IsNumeric(value))
        {
            // "123" gives 123, while "3000000000" is outside int range, fails IsNumeric and gives
            // null.
            return int.Parse(value);
        }
        else
        {
            return null;
        }
    }
    public static int ToInt(this string value, bool checkNumeric = true)
    {
        if (string.IsNullOrWhiteSpace(value))
            return 0;

        else if (IsNumeric(value))
        {
            return int.Parse(value);
        }
        else
        {
            // Failure gives 0, so a real zero can't be told apart from unreadable text.
            return 0;
        }
    }
    public static long ToLong(this string value, bool checkNumeric = true)
    {
        if (string.IsNullOrWhiteSpace(value))
            return 0;

        else if (long.TryParse(value, out _))
        {
            return long.Parse(value);
        }
        else
        {
            return 0;
        }
    }

    public static T? ToNullable<T>(this string s) where T : struct
    {
        T? result = new T?();
        try
        {
            if (!string.IsNullOrEmpty(s) && s.Trim().Length > 0)
            {
                TypeConverter conv = TypeDescriptor.GetConverter(typeof(T));
                // The converter for T does the work, so ToNullable<int>("42") gives 42, while
                // "abc" throws inside and leaves the result null.
                result = (T?)conv.ConvertFrom(s);
            }
        }
        catch { }
        return result;
    }

    public static string CleanSerialized(this string s)
    {
        // An empty string comes back as "{}".
        // Only printable ASCII (space to DEL) is kept, then braces are added so the text starts
        // with "{" and ends with "}".
        s = Regex.Replace(s, @"[^\u0020-\u007F]+", "").Trim();
        // A tab, CR or LF is outside the kept range, so "\t\"a\":1\r\n" becomes "a":1 and then
        // {"a":1}.
        if (!s.StartsWith("{"))
        {
            s = "{" + s;
        }
        if (!s.EndsWith("}"))
        {
            s = s + "}";
        }
        return s;
    }

    public static string TrimMaxLength(this string value, int maxLength)
    {
        // Null stays null and shorter text is left whole: "abcdef" with 3 gives "abc".
        return value?.Substring(0, Math.Min(value.Length, maxLength));
    }
}
