/*
 * Converts and compares dates and durations. The timestamp helpers measure milliseconds from the
 * Unix epoch on the local clock, with whole-second precision and no timezone conversion, and the
 * comparison helpers are built on them. Service-hour checks chain three steps: an ISO 8601
 * duration string from LocationServiceHours becomes centiseconds in ISODurationToCentisec, those
 * become hhhh:mm:ss.cc text in CentisecsToSCORM12Duration, and the hour and minute digits are cut
 * back out of that text. ParseCIMDateTime turns WMI datetime strings into DateTime values.
 */
namespace DorreZo.Utils
{
    using Models;
    using System;
    using DorreZo.Models.ResponseData;

    public class DateUtils
    {
        /// <summary>
        /// The numbering matches System.DayOfWeek, with Sunday as 0, so casting between the two
        /// keeps the day.
        /// </summary>
        public enum DAY_IN_NUMBER
        {
            SUNDAY = 0, MONDAY = 1, TUESDAY = 2, WEDNESDAY = 3, THURSDAY = 4, FRIDAY = 5, SATURDAY = 6
        }

        #region =============================== Global time ===========================

        /// <summary>
        /// Method to convert date to timestamp (milliseconds)
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static long Timestamp(DateTime dateTime)
        {
            // The epoch has an unspecified kind and the input is not converted, so a DateTime.Now
            // value gives local wall-clock milliseconds, which differ from a UTC timestamp by the
            // zone offset.
            var ts = dateTime - new DateTime(1970, 1, 1, 0, 0, 0);
            // The cast truncates to whole seconds before multiplying, so the result is a multiple
            // of 1000. For example, 1.9 seconds past the epoch gives 1000, and times before the
            // epoch give negative values.
            return (long)ts.TotalSeconds * 1000;
        }

        /// <summary>
        /// Method to check the given date (dateTime) is older than given days(days)
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="days"></param>
        /// <returns></returns>
        public static bool IsDateOlderThanGivenDays(DateTime dateTime, int days)
        {
            // True when dateTime plus days is strictly earlier than now, compared at whole-second
            // resolution. A negative days value moves the threshold back instead.
            long milliseconds = Timestamp(dateTime.AddDays(days));
            if (milliseconds < Timestamp(DateTime.Now)) return true;
            else return false;
        }

        /// <summary>
        /// Method to convert date to timestamp (milliseconds)
        /// </summary>
        /// <returns></returns>
        public static long Timestamp()
        {
            // Applies the same truncation and local-clock rule as Timestamp(DateTime) to the
            // current moment.
            var ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0);
            return (long)ts.TotalSeconds * 1000;
        }

        /// <summary>
        /// Method to check the current datetime greater than daysAfter from millis
        /// </summary>
        /// <param name="millis"></param>
        /// <param name="daysAfter"></param>
        /// <returns></returns>
        public static bool IsCurrentDayGreaterThanDaysAfter(long millis, long daysAfter)
        {
            // millis is a Timestamp() value: milliseconds since 1970-01-01 on the local clock.
            var dateTime = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(millis);
            // True only when the moment daysAfter days past millis is strictly earlier than now.
            // Both sides pass through Timestamp, so fractions of a second are dropped before
            // comparing.
            dateTime = dateTime.AddDays(daysAfter);
            if (Timestamp(dateTime) < Timestamp(DateTime.Now)) return true;
            else return false;
        }

        /// <summary>
        /// Method to calculate the date difference in miliseconds
        /// </summary>
        /// <param name="dateOne"></param>
        /// <param name="dateTwo"></param>
        /// <returns></returns>
        public static long GetDatetimeDifference(DateTime dateOne, DateTime dateTwo)
        {
            // Both dates are truncated to whole seconds first, so 0.1 s and 0.9 s past the same
            // second differ by 0, while 0.9 s and 1.1 s differ by 1000. The result is never
            // negative.
            return Math.Abs(Timestamp(dateOne) - Timestamp(dateTwo));
        }
        #endregion =============================== Global time ===========================

        /// <summary>
        /// Method to get the second of day
        /// </summary>
        /// <returns></returns>
        public static long GetSecondOfDay()
        {
            DateTime today = DateTime.Now;
            // Gives the seconds elapsed since local midnight, from 0 to 86399; for example,
            // 01:02:03 gives 3600 + 120 + 3 = 3723.
            return today.Hour * 60 * 60 + today.Minute * 60 + today.Second;
        }

        /// <summary>
        /// Method to check the given day is tomorrow
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool IsTomorrow(DateTime date)
        {
            var today = DateTime.Now.Date;
            var tomorrow = today.AddDays(1);
            // Only calendar dates are compared, so any time of day on the day after today returns
            // true.
            return date.Date == tomorrow;
        }

        /// <summary>
        /// Method to add days to the current date
        /// </summary>
        /// <param name="date"></param>
        /// <param name="days"></param>
        /// <returns></returns>
        public static DateTime AddDays(DateTime date, int days)
        {
            return date.AddDays(days);
        }

        /// <summary>
        /// Method to check the given date is before
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static bool IsBefore(DateTime dateTime)
        {
            // True when dateTime lies later than the current second, meaning the moment is still
            // ahead. When both fall in the same second, this and IsAfter both return false.
            return DateUtils.Timestamp(dateTime) > DateUtils.Timestamp();
        }

        /// <summary>
        /// Method to check the given date is after
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static bool IsAfter(DateTime dateTime)
        {
            // True when dateTime lies earlier than the current second, meaning the moment has
            // already passed.
            return DateUtils.Timestamp(dateTime) < DateUtils.Timestamp();
        }

        /// <summary>
        /// Convert centiseconds to a SCORM 1.2 duration (hhhh:mm:ss.cc)
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static String CentisecsToSCORM12Duration(decimal n)
        {
            // The input is rounded to whole centiseconds using banker's rounding (2.5 becomes 2).
            // It is then split into hours (360000 cs), minutes (6000 cs) and seconds (100 cs),
            // leaving the centisecond remainder in n. For example, 366150 gives 1 hour with 6150
            // left, then 1 minute with 150 left, then 1 second with 50 left, producing
            // 0001:01:01.50.
            n = Math.Round(n);
            decimal thousands = Math.Floor((n / 360000m));
            n = n - (thousands * 360000m);

            decimal hundreds = Math.Floor((n / 6000m));
            n = n - (hundreds * 6000m);

            decimal tens = Math.Floor((n / 100m));
            n = n - (tens * 100m);

            // Hours above 9999 are clamped so the hour field never needs more than four digits;
            // the minutes, seconds and remainder are not changed by the clamp.
            if (thousands > 9999m)
            {
                thousands = 9999m;
            }

            String str = "0000" + thousands.ToString() + ":";
            // Prefixing four zeros and keeping the last five characters pads the hour to four
            // digits plus the colon, so 7 becomes 0007:.
            str = str.Substring(str.Length - 5, 5);

            if (hundreds < 10m) str += "0";
            str += hundreds.ToString() + ":";

            if (tens < 10m) str += "0";
            str += tens.ToString();

            // The fractional part appears only when centiseconds remain, so whole-second inputs
            // end at the seconds field, as in 0007:30:00.
            if (n > Decimal.Zero)
            {
                str += ".";
                if (n < 10m) str += "0";
                str += n.ToString();
            }

            return str;
        }

        /// <summary>
        /// Method to check the given LocationServiceHours is today.
        /// </summary>
        /// <param name="locationServiceHours"></param>
        /// <returns></returns>
        public static bool IsWithinServiceHours(LocationServiceHours locationServiceHours)
        {
            bool isAvailable;
            // These are the fallback bounds in seconds of the day, used only if the switch reaches
            // its default branch; every named weekday case overwrites both.
            var fromTime = 25200; // 07:00
            var toTime = 82800; // 23:00

            var dayOfWeek = DateTime.Now.DayOfWeek;
            // A 24/7 location is available at any time, and its per-day fields are not read.
            if (locationServiceHours.Is24_7)
            {
                isAvailable = true;
            }
            else
            {
                var isOpen = false;
                switch (dayOfWeek)
                {
                    case DayOfWeek.Monday:
                        isOpen = locationServiceHours.IsMonOpen;
                        // Each day's open and close strings go from ISO duration to centiseconds
                        // to hhhh:mm:ss text. Substring(2, 7) keeps hh:mm:s, so only the last two
                        // hour digits are read. For example, PT7H30M gives 2700000 cs, then
                        // 0007:30:00, then 07:30:0, then 7 * 3600 + 30 * 60 = 27000 seconds. An
                        // invalid duration becomes 0, while a null string or a malformed number
                        // throws out of this method.
                        fromTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.MonOpenTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.MonOpenTime)).Substring(2, 7).Split(':')[1]) * 60);
                        toTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.MonCloseTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.MonCloseTime)).Substring(2, 7).Split(':')[1]) * 60);
                        break;
                    case DayOfWeek.Tuesday:
                        isOpen = locationServiceHours.IsTueOpen;
                        fromTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.TueOpenTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.TueOpenTime)).Substring(2, 7).Split(':')[1]) * 60);
                        toTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.TueCloseTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.TueCloseTime)).Substring(2, 7).Split(':')[1]) * 60);
                        break;
                    case DayOfWeek.Wednesday:
                        isOpen = locationServiceHours.IsWedOpen;
                        fromTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.WedOpenTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.WedOpenTime)).Substring(2, 7).Split(':')[1]) * 60);
                        toTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.WedCloseTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.WedCloseTime)).Substring(2, 7).Split(':')[1]) * 60);
                        break;
                    case DayOfWeek.Thursday:
                        isOpen = locationServiceHours.IsThuOpen;
                        fromTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.ThuOpenTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.ThuOpenTime)).Substring(2, 7).Split(':')[1]) * 60);
                        toTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.ThuCloseTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.ThuCloseTime)).Substring(2, 7).Split(':')[1]) * 60);
                        break;
                    case DayOfWeek.Friday:
                        isOpen = locationServiceHours.IsFriOpen;
                        fromTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.FriOpenTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.FriOpenTime)).Substring(2, 7).Split(':')[1]) * 60);
                        toTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.FriCloseTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.FriCloseTime)).Substring(2, 7).Split(':')[1]) * 60);
                        break;
                    case DayOfWeek.Saturday:
                        isOpen = locationServiceHours.IsSatOpen;
                        fromTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SatOpenTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SatOpenTime)).Substring(2, 7).Split(':')[1]) * 60);
                        toTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SatCloseTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SatCloseTime)).Substring(2, 7).Split(':')[1]) * 60);
                        break;
                    case DayOfWeek.Sunday:
                        isOpen = locationServiceHours.IsSunOpen;
                        fromTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SunOpenTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SunOpenTime)).Substring(2, 7).Split(':')[1]) * 60);
                        toTime = (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SunCloseTime)).Substring(2, 7).Split(':')[0]) * 60 * 60) + (Convert.ToInt32(CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SunCloseTime)).Substring(2, 7).Split(':')[1]) * 60);
                        break;
                    default:
                        isOpen = true;
                        break;
                }

                // A closed day is unavailable whatever the times. An open day defers to
                // TimeCheckForDay, where a close time of 0 means open all day.
                isAvailable = isOpen && TimeCheckForDay(fromTime, toTime);
            }

            return isAvailable;
        }

        /// <summary>
        /// Method to get today's service hours as text
        /// </summary>
        /// <param name="locationServiceHours"></param>
        /// <returns></returns>
        public static string GetTodaySHR(LocationServiceHours locationServiceHours)
        {
            // This text is returned unchanged when the day's conversion throws, because the catch
            // below hands back this initial value.
            var serviceHoursText = "07:00 - 23:59";
            var dayOfWeek = DateTime.Now.DayOfWeek;
            if (locationServiceHours.Is24_7)
            {
                return "00:00 - 23:59";
            }
            else
            {
                try
                {
                    switch (dayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            // Uses the same conversion chain as IsWithinServiceHours. The {0:00}
                            // format has no effect on a string argument; the two-digit form comes
                            // from the fixed hour and minute positions of the duration text, so
                            // PT7H30M and PT22H give 07:30 - 22:00.
                            serviceHoursText = String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.MonOpenTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.MonOpenTime)).Substring(2, 7).Split(':')[1]) + " - " + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.MonCloseTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.MonCloseTime)).Substring(2, 7).Split(':')[1]);
                            break;
                        case DayOfWeek.Tuesday:
                            serviceHoursText = String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.TueOpenTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.TueOpenTime)).Substring(2, 7).Split(':')[1]) + " - " + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.TueCloseTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.TueCloseTime)).Substring(2, 7).Split(':')[1]);
                            break;
                        case DayOfWeek.Wednesday:
                            serviceHoursText = String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.WedOpenTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.WedOpenTime)).Substring(2, 7).Split(':')[1]) + " - " + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.WedCloseTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.WedCloseTime)).Substring(2, 7).Split(':')[1]);
                            break;
                        case DayOfWeek.Thursday:
                            serviceHoursText = String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.ThuOpenTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.ThuOpenTime)).Substring(2, 7).Split(':')[1]) + " - " + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.ThuCloseTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.ThuCloseTime)).Substring(2, 7).Split(':')[1]);
                            break;
                        case DayOfWeek.Friday:
                            serviceHoursText = String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.FriOpenTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.FriOpenTime)).Substring(2, 7).Split(':')[1]) + " - " + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.FriCloseTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.FriCloseTime)).Substring(2, 7).Split(':')[1]);
                            break;
                        case DayOfWeek.Saturday:
                            serviceHoursText = String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SatOpenTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SatOpenTime)).Substring(2, 7).Split(':')[1]) + " - " + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SatCloseTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SatCloseTime)).Substring(2, 7).Split(':')[1]);
                            break;
                        case DayOfWeek.Sunday:
                            serviceHoursText = String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SunOpenTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SunOpenTime)).Substring(2, 7).Split(':')[1]) + " - " + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SunCloseTime)).Substring(2, 7).Split(':')[0]) + ":" + String.Format("{0:00}", CentisecsToSCORM12Duration(ISODurationToCentisec(locationServiceHours.SunCloseTime)).Substring(2, 7).Split(':')[1]);
                            break;
                        default:
                            serviceHoursText = "07:00 - 23:59";
                            break;
                    }
                }
                catch (Exception)
                {
                    // Any exception from parsing, such as one from a null or malformed duration,
                    // yields the default text instead of propagating, unlike in
                    // IsWithinServiceHours.
                    return serviceHoursText;
                }
                return serviceHoursText;
            }
        }
        private static bool TimeCheckForDay(int fromTime, int toTime)
        {
            // Uses the fractional seconds of the current local time, compared against whole-second
            // bounds.
            double now = DateTime.Now.TimeOfDay.TotalSeconds; // get current time

            // Both ends are inclusive. A toTime of 0 or less accepts every moment. A window whose
            // close is earlier than its open, such as 22:00 to 02:00, is never satisfied.
            return toTime <= 0 || (now >= fromTime && now <= toTime);
        }

        /// <summary>
        /// Method to convert an ISO 8601 duration to centiseconds
        /// </summary>
        /// <param name="periodString"></param>
        /// <returns></returns>
        public static decimal ISODurationToCentisec(String periodString)
        {
            int i, j;
            int[] comps = new int[6];
            bool error = false;
            bool timeFound = false;

            // A string that does not start with P is treated as an error and yields 0; a null
            // string throws here instead.
            if (periodString.IndexOf('P') != 0) error = true;

            if (!error)
            {
                // The designators are listed in the order they may appear. M occurs twice, meaning
                // months at index 1 and minutes at index 4, and comps uses the same indexes.
                char[] parse = { 'Y', 'M', 'D', 'H', 'M', 'S' };
                i = 0;
                j = 0;


                periodString = periodString.Substring(1);
                for (j = 0; j < parse.Length; j++)
                {
                    // A leading T marks the time part: it is stripped, j jumps to at least 3 so
                    // the search continues with H, and timeFound allows H, M and S to be accepted.
                    if (periodString.IndexOf("T") == 0)
                    {
                        periodString = periodString.Substring(1);
                        j = Math.Max(j, 3);
                        timeFound = true;
                    }
                    i = periodString.IndexOf(parse[j]);
                    if (i > -1)
                    {
                        // Skips the month slot when the M found lies after a T, because that M
                        // belongs to minutes and is parsed later at index 4.
                        if (j == 1 && periodString.IndexOf("T") > -1 && periodString.IndexOf("T") < i) continue;

                        if (parse[j] == 'S')
                        {
                            // The int cast drops any fraction of the parsed seconds, so sub-second
                            // parts never reach the result.
                            comps[j] = (int)float.Parse(periodString.Substring(0, i));
                        }
                        else
                        {
                            comps[j] = int.Parse(periodString.Substring(0, i));
                        }

                        if (Double.IsNaN(Convert.ToDouble(comps[j])))
                        {
                            error = true;
                            break;
                        }

                        // An H, M or S value found before any T is invalid, as in P1H, and turns
                        // the whole result into 0.
                        if (j > 2 && !timeFound)
                        {
                            error = true;
                            break;
                        }
                        else
                        {
                            // The consumed number and its designator are removed, so each later
                            // search looks only at what remains.
                            periodString = periodString.Substring(i + 1);
                        }
                    }
                }

                // Leftover text that no designator consumed is an error, so P1DX returns 0. By
                // contrast, P1DT2H is consumed fully and yields 8640000 + 2 * 360000 = 9360000.
                if (!error && periodString.Length != 0) error = true;
            }

            if (error)
            {
                return Decimal.Zero;
            }
            else
            {
                // The fixed factors are in centiseconds: a year is 365.25 days (3155760000), a
                // month is a twelfth of that (262980000, or 30.4375 days), a day is 8640000, an
                // hour 360000 and a minute 6000.
                return comps[0] * 3155760000L +
                        comps[1] * 262980000 +
                        comps[2] * 8640000 +
                        comps[3] * 360000 +
                        comps[4] * 6000 +
                        Math.Round(Convert.ToDecimal(comps[5]) * 100m);
            }
        }

        /// <summary>
        /// Method to convert CIM DateTime to DateTime format
        /// </summary>
        /// <param name="wmiDate"></param>
        /// <returns></returns>
        public static DateTime ParseCIMDateTime(string wmiDate)
        {
            DateTime dtRet = DateTime.MinValue;
            if (wmiDate != null)
            {
                // CIM datetime text has 14 digits for date and time, a dot and fraction digits.
                // Keeping three characters after the dot gives an 18-character string exactly when
                // that layout holds, and any other length leaves DateTime.MinValue. Fewer than
                // three characters after the dot makes Substring throw.
                if (wmiDate.IndexOf('.') != -1)
                {
                    string strTemp = wmiDate.Substring(0, wmiDate.IndexOf('.') + 4);

                    if (strTemp.Length == 18)
                    {
                        int year = Convert.ToInt32(strTemp.Substring(0, 4));
                        int month = Convert.ToInt32(strTemp.Substring(4, 2));
                        int day = Convert.ToInt32(strTemp.Substring(6, 2));
                        int hour = Convert.ToInt32(strTemp.Substring(8, 2));
                        int min = Convert.ToInt32(strTemp.Substring(10, 2));
                        int sec = Convert.ToInt32(strTemp.Substring(12, 2));
                        // Characters 15 to 17 are the first three fraction digits, read as
                        // milliseconds. The offset suffix is ignored, so the value keeps the clock
                        // reading as written.
                        int ms = Convert.ToInt32(strTemp.Substring(15, 3));
                        dtRet = new DateTime(year, month, day, hour, min, sec, ms);
                    }
                }
            }
            return dtRet;
        }

        public static DateTime StartOfDay(DateTime theDate)
        {
            return theDate.Date;
        }

        public static DateTime EndOfDay(DateTime theDate)
        {
            // Returns the start of the next day minus one tick, which is 23:59:59.9999999 on the
            // same date, so an inclusive range from StartOfDay to EndOfDay covers the whole day.
            DateTime newTime = theDate.Date;
            newTime = newTime.AddDays(1);
            return newTime.AddTicks(-1);
        }
    }
}
