/*
 * Computes a calendar difference by counting whole years from the earlier date, then whole months,
 * then whole days. The remainder below one day becomes hours, minutes, seconds and milliseconds. A
 * small Phase state machine runs these steps in that fixed order. ToNameOfMonth is a separate
 * lookup from month number to a month name.
 */
using System;

namespace DORDANOR.Selridex.Service.Utilities
{
    /// <summary>
    /// Represents a difference between two dates, expressed in years, months and days. 
    /// </summary>
    public struct DateTimeSpan
    {
        /// <summary>
        /// Compares two dates and computes the difference between them, providing the result as a DateTimeSpan.
        /// </summary>
        /// <param name="date1">One date</param>
        /// <param name="date2">The other date</param>
        /// <returns>Their difference</returns>        
        public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
        {
            // Swapping the dates keeps every component of the result non-negative, whichever order
            // the dates are passed in.
            if (date2 < date1)
            {
                var sub = date1;
                date1 = date2;
                date2 = sub;
            }

            var current = date1;
            var years = 0;
            var months = 0;
            var days = 0;

            var phase = Phase.Years;
            var span = new DateTimeSpan();
            // The start day is kept because AddYears and AddMonths clamp to the month's end, and
            // this value is needed to restore the day later.
            var originalDate = date1.Day;

            while (phase != Phase.Done)
            {
                switch (phase)
                {
                    case Phase.Years:
                        // Each test adds years + 1 to the unchanged start, so the count stops just
                        // before passing date2. For 2020-03-15 to 2023-05-20 this gives 3 years
                        // and moves current to 2023-03-15. The months phase then gives 2 and moves
                        // current to 2023-05-15, and the days phase gives 5.
                        if (current.AddYears(years + 1) > date2)
                        {
                            phase = Phase.Months;
                            current = current.AddYears(years);
                        }
                        else
                        {
                            years++;
                        }
                        break;
                    case Phase.Months:
                        if (current.AddMonths(months + 1) > date2)
                        {
                            phase = Phase.Days;
                            current = current.AddMonths(months);
                            // This restores a clamped day. For 2020-02-29 to 2021-03-31, adding
                            // one year gives 2021-02-28 and adding one month gives 03-28. Day 29
                            // fits in March, so current moves to 03-29, and the result is 1 year,
                            // 1 month and 2 days.
                            if (current.Day < originalDate && originalDate <= DateTime.DaysInMonth(current.Year, current.Month))
                                current = current.AddDays(originalDate - current.Day);
                        }
                        else
                        {
                            months++;
                        }
                        break;
                    case Phase.Days:
                        if (current.AddDays(days + 1) > date2)
                        {
                            current = current.AddDays(days);
                            // The days loop stops before passing date2, so this timespan is under
                            // one day and only its time parts are used.
                            var timespan = date2 - current;
                            span = new DateTimeSpan(years, months, days, timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
                            phase = Phase.Done;
                        }
                        else
                        {
                            days++;
                        }
                        break;
                }
            }

            return span;
        }

        /// <summary>
        /// Numbers 1 to 12 return the names listed below. Any other number returns an empty string.
        /// </summary>
        public static string ToNameOfMonth(int monthNumber)
        {

            var monthName = "";
            switch (monthNumber.ToString())
            {
                case "1":
                    monthName = "January";break;
                case "2":
                    monthName = "February"; break;
                case "3":
                    monthName = "Maret"; break;
                case "4":
                    monthName = "April"; break;
                case "5":
                    monthName = "Mei"; break;
                case "6":
                    monthName = "Juni"; break;
                case "7":
                    monthName = "Juli"; break;
                case "8":
                    monthName = "Agustus"; break;
                case "9":
                    monthName = "September"; break;
                case "10":
                    monthName = "Oktober"; break;
                case "11":
                    monthName = "November"; break;
                case "12":
                    monthName = "Desember"; break;
                default:
                    break;
            }

            return monthName;
        }

        private enum Phase { Years, Months, Days, Done }        
       
        public int Years { get { return this.years; } }
        public int Months { get { return this.months; } }
        public int Days { get { return this.days; } }
        public int Hours { get { return this.hours; } }
        public int Minutes { get { return this.minutes; } }
        public int Seconds { get { return this.seconds; } }
        public int Milliseconds { get { return this.milliseconds; } }
       
        /// <summary>
        /// These fields are set only by the constructor. A default DateTimeSpan has every component
        /// at zero, which is also the result for two equal dates.
        /// </summary>
        private readonly int years;
        private readonly int months;
        private readonly int days;

        private readonly int hours;
        private readonly int minutes;
        private readonly int seconds;
        private readonly int milliseconds;
        public DateTimeSpan(int years, int months, int days, int hours, int minutes, int seconds, int milliseconds)
        {
            this.years = years;
            this.months = months;
            this.days = days;
            this.hours = hours;
            this.minutes = minutes;
            this.seconds = seconds;
            this.milliseconds = milliseconds;
        }
    }
}
