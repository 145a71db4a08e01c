using System;
using System.Globalization;

namespace Solvenex
{
    /// <summary>
    /// A date in the Chinese lunar calendar, for the festival events. Month is 1 to 12; a leap month
    /// counts as the month it repeats. AnimalIndex is the zodiac animal of the lunar year, 0 for the
    /// Rat to 11 for the Pig.
    /// </summary>
    public class LunarDate
    {
        private static readonly ChineseLunisolarCalendar calendar = new ChineseLunisolarCalendar();

        public int Year { get; private set; }
        public int Month { get; private set; }
        public int Day { get; private set; }
        public int AnimalIndex { get; private set; }

        public LunarDate(DateTime date)
        {
            Year = calendar.GetYear(date);
            int month = calendar.GetMonth(date);
            int leapMonth = calendar.GetLeapMonth(Year);
            if (leapMonth > 0 && month >= leapMonth)
            {
                month--;
            }
            Month = month;
            Day = calendar.GetDayOfMonth(date);
            AnimalIndex = calendar.GetTerrestrialBranch(calendar.GetSexagenaryYear(date)) - 1;
        }
    }
}
