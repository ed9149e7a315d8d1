/*
 * Parses day/month/year strings with an optional time part into DateTime values, and labels a date
 * with its week number within a month. The two parse methods share the same date checks and differ
 * only in how many time fields they accept. getWeek calls itself at most once, on the previous
 * month's last day.
 */
using System;
using System.Linq;

namespace medicine.Resources
{
    public class Date
    {
        public static string getWeek(DateTime dt)
        {
            // Counts whole weeks by integer division: day 10 gives 1, and days 1–6 give 0.
            int tuan = dt.Day / 7;
            // dt.AddDays(-dt.Day + 1) is the first day of the month. When that day is a Monday the
            // count goes up by one, so day 10 of such a month gives week 2.
            if (dt.AddDays(-dt.Day + 1).DayOfWeek == DayOfWeek.Monday)
            {
                return string.Format("Tuần {0} Tháng {1}", tuan + 1, dt.Month);
            }
            else if (tuan == 0)
            {
                // Days 1–6 of a month that does not start on Monday count as the last week of the
                // previous month. AddDays(-dt.Day) gives that month's last day, whose Day of 28 or
                // more makes tuan at least 4, so the inner call returns without recursing again.
                return getWeek(dt.AddDays(-dt.Day));
            }
            // For example, day 15 of a month starting on a Wednesday gives 15 / 7 = 2, so the
            // label reads week 2.
            return string.Format("Tuần {0} Tháng {1}", tuan, dt.Month);
        }
        public static bool tryConvertDatetime(string input, out DateTime date, string gio = "00:00")
        {
            // date is set before any check, so every false return hands back DateTime.MinValue.
            date = new DateTime();
            // Exactly three '/'-separated parts are needed, read in the order day, month, year.
            string[] ngaythangnam = input.Split('/');
            if (ngaythangnam.Count() == 3)
            {
                int year, month, day;
                // int.TryParse allows surrounding whitespace and a leading sign, so " 7" reads as
                // 7 and "-1" as -1, which the range checks then reject.
                if (!int.TryParse(ngaythangnam[2], out year) || !int.TryParse(ngaythangnam[1], out month)
                    || !int.TryParse(ngaythangnam[0], out day))
                {
                    return false;
                }
                int maxday = 0;
                // Only years 2009 to 3000 and months 1 to 12 get past this check. Because of it,
                // the switch below always sets maxday.
                if (year >= 2009 && month <= 12 && month >= 1 && year <= 3000)
                {
                    switch (month)
                    {
                        case 1:
                        case 3:
                        case 5:
                        case 7:
                        case 8:
                        case 10:
                        case 12:
                            maxday = 31;
                            break;
                        case 2:
                            // February allows day 29 only in leap years.
                            if (DateTime.IsLeapYear(year))
                                maxday = 29;
                            else
                                maxday = 28;
                            break;
                        case 4:
                        case 6:
                        case 9:
                        case 11:
                            maxday = 30;
                            break;
                    }
                    // A day past the month's length, such as 31 in April, returns false here.
                    if (day < 1 || day > maxday)
                        return false;
                    // gio must split into exactly two parts, or the method returns false. A part
                    // that is not a number becomes 0; numbers outside 0-23 or 0-59 return false.
                    string[] gios = gio.Split(':');
                    if (gios.Count() != 2)
                        return false;
                    int hour, min;
                    if (!int.TryParse(gios[0], out hour))
                    {
                        hour = 0;
                    }
                    if (!int.TryParse(gios[1], out min))
                    {
                        min = 0;
                    }
                    if (hour < 0 || hour > 23 || min < 0 || min > 59)
                        return false;
                    // Every part is range-checked above, so this constructor cannot throw.
                    date = new DateTime(year, month, day, hour, min, 0);
                    return true;
                }
                else
                    return false;

            }
            else
                return false;
        }
        /// <summary>
        /// Same rules as tryConvertDatetime, but gio must have exactly three parts: hour, minute
        /// and second. A part that is not a number becomes 0, and numbers out of range return
        /// false.
        /// </summary>
        public static bool tryConvertDatetimeSecon(string input, out DateTime date, string gio = "00:00:00")
        {
            date = new DateTime();
            string[] ngaythangnam = input.Split('/');
            if (ngaythangnam.Count() == 3)
            {
                int year, month, day;
                if (!int.TryParse(ngaythangnam[2], out year) || !int.TryParse(ngaythangnam[1], out month)
                    || !int.TryParse(ngaythangnam[0], out day))
                {
                    return false;
                }
                int maxday = 0;
                // These are the same year and month bounds as in tryConvertDatetime.
                if (year >= 2009 && month <= 12 && month >= 1 && year <= 3000)
                {
                    switch (month)
                    {
                        case 1:
                        case 3:
                        case 5:
                        case 7:
                        case 8:
                        case 10:
                        case 12:
                            maxday = 31;
                            break;
                        case 2:
                            if (DateTime.IsLeapYear(year))
                                maxday = 29;
                            else
                                maxday = 28;
                            break;
                        case 4:
                        case 6:
                        case 9:
                        case 11:
                            maxday = 30;
                            break;
                    }
                    // The day must fall within 1 to maxday, as in tryConvertDatetime.
                    if (day < 1 || day > maxday)
                        return false;
                    string[] gios = gio.Split(':');
                    if (gios.Count() != 3)
                        return false;
                    int hour, min, secon;
                    if (!int.TryParse(gios[0], out hour))
                    {
                        hour = 0;
                    }
                    if (!int.TryParse(gios[1], out min))
                    {
                        min = 0;
                    }
                    if (!int.TryParse(gios[2], out secon))
                    {
                        secon = 0;
                    }
                    if (hour < 0 || hour > 23 || min < 0 || min > 59 || secon < 0 || secon > 59)
                        return false;
                    // Seconds are checked to 0–59 along with hour and minute, so this constructor
                    // cannot throw either.
                    date = new DateTime(year, month, day, hour, min, secon);
                    return true;
                }
                else
                    return false;

            }
            else
                return false;
        }
    }
}
