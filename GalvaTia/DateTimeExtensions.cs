/*
 * Converts dates and times between compact digit strings or ints (yyyyMMdd, HHmmss,
 * yyyyMMddHHmmss) and DateTime values or display text. Each parser cuts fixed positions with
 * Substring and builds a DateTime or TimeSpan. Parse or range failures become a fallback value
 * (null, zero, empty text or a marker string) instead of an exception. The int? overloads turn the
 * number into its decimal text and hand it to the string versions. ToDateTimeString and Today
 * depend on ToInt from StringExtensions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public static class DateTimeExtensions
{
    /// <summary>
    /// converte la data da estendere in stringa yyyyMMdd in stringa formattata dalla culture corrente
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static string ToDateString(this string date)         //yyyyMMdd
    {
        if (date.Length != 8)
        {
            return null;
        }

        // Positions are fixed, so "20240315" gives yyyy 2024, MM 03 and dd 15.
        string dd = date.Substring(6, 2);
        string MM = date.Substring(4, 2);
        string yyyy = date.Substring(0, 4);
        try
        {
            // int.Parse rejects non-digit text and the constructor rejects impossible days such as
            // 20230230; both end in the catch below.
            var dt = new DateTime(int.Parse(yyyy), int.Parse(MM), int.Parse(dd));
            // The pattern fixes the order as day, month, two-digit year, and the culture supplies
            // the separator that "/" stands for: 20240315 shows as 15/03/24 where the separator is
            // a slash.
            return dt.ToString("dd/MM/yy", CultureInfo.CurrentCulture);
        }
        catch (Exception e)
        {
            // Bad content gives this fixed text, while a wrong length gives null.
            return "data sconosciuta :-(";
        }
    }

    /// <summary>
    /// converte la data da estendere in stringa yyyyMMdd o yyyyMMddHHmmss in DateTime
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public static DateTime? ToDate(this string date)         //yyyyMMdd
    {
        if (date == null || (date.Length != 8 && date.Length != 14))
        {
            return null;
        }

        string dd = date.Substring(6, 2);
        string MM = date.Substring(4, 2);
        string yyyy = date.Substring(0, 4);

        int hh = 0;
        int mm = 0;
        int ss = 0;

        try
        {
            // With 14 characters the time comes from positions 8, 10 and 12, so "20240315143005"
            // becomes 14:30:05; with 8 characters the time stays at midnight.
            if (date.Length == 14)
            {
                hh = int.Parse(date.Substring(8, 2));
                mm = int.Parse(date.Substring(10, 2));
                ss = int.Parse(date.Substring(12, 2));
            }

            return new DateTime(int.Parse(yyyy), int.Parse(MM), int.Parse(dd), hh, mm, ss);
        }
        catch (Exception e)
        {
            // Non-digit or out-of-range parts give null, the same result as a wrong length.
            return null;
        }
    }
    public static string ToDateString(this int? dateInt)
    {
        if (dateInt == null)
        {
            return null;
        }
        else
        {
            // 20240315 becomes "20240315"; any value without exactly eight digits fails the length
            // check and gives null.
            return ToDateString(dateInt.GetValueOrDefault().ToString());
        }
    }
    public static DateTime? ToDate(this int? dateInt)
    {
        if (dateInt == null)
        {
            return null;
        }
        else
        {
            // A 14-digit number is beyond int range, so through this overload only the eight-digit
            // form can succeed.
            return ToDate(dateInt.GetValueOrDefault().ToString());
        }
    }

    public static int DateDiffFromToday(this int? dateInt)
    {
        try
        {
            if (dateInt == null)
            {
                return 0;
            }

            var other = ToDate(dateInt.ToString());

            // Both dates fall at midnight, so Days counts whole days: 20240310 read on 15 March
            // 2024 gives 5, and a future date gives a negative number.
            return other.HasValue ? (DateTime.Today - other.Value).Days : 0;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public static string ToTimeString(this string time, bool showSec = false)         //HHmmss
    {
        // The time sits at the end of both the six-character and the 14-character form.
        if (time.Length != 6 && time.Length != 14)
        {
            return "00:00";
        }

        string ss, mm, hh;
        if (time.Length == 14)
        {
            ss = time.Substring(12, 2);
            mm = time.Substring(10, 2);
            hh = time.Substring(8, 2);
        }
        else
        {
            ss = time.Substring(4, 2);
            mm = time.Substring(2, 2);
            hh = time.Substring(0, 2);
        }


        try
        {
            // A non-digit part makes int.Parse throw, which sends control to the catch.
            var ts = new TimeSpan(int.Parse(hh), int.Parse(mm), int.Parse(ss));
            // The "c" format gives hh:mm:ss, such as 14:30:05, and is returned only when seconds
            // are requested.
            var res = ts.ToString("c", CultureInfo.CurrentCulture);

            if (showSec)
            {
                return res;
            }

            // Without seconds, hours and minutes use two digits each: "093005" gives "09:30".
            return string.Format("{0:00}:{1:00}", ts.Hours, ts.Minutes);
        }
        catch (Exception e)
        {
            return "ora sconosciuta :-(";
        }
    }
    
    /// <summary>
    /// yyyyMMddHHmmss --> dd/MM/yy HH:mm
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    public static string ToDateTimeString(this string time, bool showSec = false)
    {
        // Only the full 14-character form is accepted; null or any other length gives an empty
        // string.
        if (time == null || time.Length != 14)
        {
            return "";
        }

        try
        {
            string yyyy = time.Substring(0, 4);
            string MM = time.Substring(4, 2);
            string dd = time.Substring(6, 2);
           
            // ToInt turns non-numeric text into 0, so bad time digits become zero parts instead of
            // an error; only the date parts can reach the catch.
            int ss = time.Substring(12, 2).ToInt(true);
            int mm = time.Substring(10, 2).ToInt(true);
            int hh = time.Substring(8, 2).ToInt(true);

            
            var dt = new DateTime(int.Parse(yyyy), int.Parse(MM), int.Parse(dd), hh, mm, ss);
            // "20240315143005" gives "15/03/24 14:30".
            return dt.ToString("dd/MM/yy HH:mm");
        }
        catch (Exception e)
        {
            return "* err *";
        }
    }



    public static string ToTimeString(this int time)  // HHmmss
    {
        // An int drops the leading zero of hours before 10, so it is padded back to six digits:
        // 93005 reads as 09:30.
        return ToTimeString(time.ToString("000000"));

    }



    public static int ToDateInt(this DateTime date)         //yyyyMMdd
    {
        return int.Parse(date.ToString("yyyyMMdd"));
    }
    public static int ToTimeInt(this DateTime date)         //HHmmss
    {
        return int.Parse(date.ToString("HHmmss"));
    }

    public static int? ToDBIntN(this DateTime? date)       //yyyyMMdd
    {
        // Both DateTime.MinValue and 1 January 1900 count as no date and give null.
        if (date != null && date != DateTime.MinValue && date != new DateTime(1900, 1, 1))
        {
            return date.Value.ToDateInt();
        }

        return null;
    }

    public static bool IsValidDate_yyyymmdd(this int? dateInt)
    {
        try
        {
            if (dateInt == null)
            {
                return false;
            }

            string input = dateInt.ToString();
            if (input.Length != 8)
            {
                return false;
            }

            int year = int.Parse(input.Substring(0, 4));
            int month = int.Parse(input.Substring(4, 2));
            int day = int.Parse(input.Substring(6, 2));
            // The parse result is discarded and serves only to throw on an impossible date such as
            // 2023/2/30, which the catch turns into false.
            DateTime.Parse(year.ToString() + "/" + month.ToString() + "/" + day.ToString());

            // Even a real date counts as invalid when its year is outside 2017 to 2100.
            if (year < 2017 || year > 2100)
            {
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            return false;
        }
    }
    public static string Now()
    {
        // The 14-digit local timestamp is in the form that ToDate and ToDateTimeString read back.
        return DateTime.Now.ToString("yyyyMMddHHmmss");
    }

    public static int Today
    {
        get
        {
            // Today's date as an eight-digit int, such as 20240315.
            return DateTime.Today.ToString("yyyyMMdd").ToInt(true);
        }
    }
}
