/*
 * Extension method that gives the month before a date as a string of the year followed by a
 * two-digit month.
 */
using System;

namespace DORDANOR.Selridex.API
{
    public static class LoggerDateTime
    {
        public static string ToSegmenPeriod(this DateTime date)
        {
            var month = 0;
            var year = 0;
            // January rolls back to December of the previous year. For January of year Y the
            // result is Y−1 followed by "12", and for month 7 of year Y it is Y followed by "06".
            if (date.Month == 1)
            {
                year = date.Year - 1;
                month = 12;
            }
            else
            {
                month = date.Month - 1;
                year = date.Year;
            }
            // The int year is concatenated with the padded month string, so month 6 becomes "06"
            // and the result always ends in two digits.
            return year + month.ToString().PadLeft(2, '0');
        }
    }
}
