using System;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    public class DateUtilsTests
    {
        private static LocationServiceHours EveryDay(bool isOpen, string openTime, string closeTime)
        {
            return new LocationServiceHours
            {
                IsMonOpen = isOpen, IsTueOpen = isOpen, IsWedOpen = isOpen, IsThuOpen = isOpen, IsFriOpen = isOpen, IsSatOpen = isOpen, IsSunOpen = isOpen,
                MonOpenTime = openTime, TueOpenTime = openTime, WedOpenTime = openTime, ThuOpenTime = openTime, FriOpenTime = openTime, SatOpenTime = openTime, SunOpenTime = openTime,
                MonCloseTime = closeTime, TueCloseTime = closeTime, WedCloseTime = closeTime, ThuCloseTime = closeTime, FriCloseTime = closeTime, SatCloseTime = closeTime, SunCloseTime = closeTime,
            };
        }

        [Fact]
        public void ServiceHoursFollowTodaysWindow()
        {
            // A window that lies an hour away from now, on either side of noon.
            string open = DateTime.Now.Hour < 12 ? "PT13H" : "PT1H";
            // Before noon the window 13:00 to 14:30 is still at least an hour ahead; from noon on,
            // 01:00 to 02:30 is already past.
            string close = DateTime.Now.Hour < 12 ? "PT14H30M" : "PT2H30M";

            Assert.False(DateUtils.IsWithinServiceHours(EveryDay(true, open, close)));
            // Closed every day gives false whatever the times.
            Assert.False(DateUtils.IsWithinServiceHours(EveryDay(false, "PT0S", "PT0S")));
            // A close time of zero means open all day.
            Assert.True(DateUtils.IsWithinServiceHours(EveryDay(true, "PT7H", "PT0S")));
            Assert.True(DateUtils.IsWithinServiceHours(new LocationServiceHours { Is24_7 = true }));
        }

        [Fact]
        public void DateHelpersReadTimestampsAndDaysAsNamed()
        {
            DateTime now = DateTime.Now;
            // The difference is in milliseconds: 2 s gives 2000.
            Assert.Equal(2000, DateUtils.GetDatetimeDifference(now, now.AddSeconds(2)));
            Assert.True(DateUtils.IsTomorrow(now.AddDays(1)));
            Assert.False(DateUtils.IsTomorrow(now.AddDays(-1)));
            // A day ago is not more than 2 days back, while 3 days ago is.
            Assert.False(DateUtils.IsCurrentDayGreaterThanDaysAfter(DateUtils.Timestamp(now.AddDays(-1)), 2));
            Assert.True(DateUtils.IsCurrentDayGreaterThanDaysAfter(DateUtils.Timestamp(now.AddDays(-3)), 2));
        }

        [Fact]
        public void IsoDurationParsesToCentiseconds()
        {
            // 23 h 30 min is 84,600 s, and at 100 centiseconds a second that is 8,460,000.
            Assert.Equal(8460000m, DateUtils.ISODurationToCentisec("PT23H30M"));
        }
    }
}
