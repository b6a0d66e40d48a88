using System;

namespace SendToHub5.Helper
{
    public class Time
    {
        /// <summary>
        /// Whole seconds since 1970-01-01 UTC of a local time.
        /// </summary>
        public static int ConvertToUnixTime(DateTime localTime)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (int)localTime.ToUniversalTime().Subtract(epoch).TotalSeconds;
        }

        /// <summary>
        /// hours * 60 + minutes; hours may carry a fraction, so "1.5" and 0 give 90.
        /// </summary>
        public static int HrsToMin(string hours, int minutes)
        {
            return (int)(double.Parse(hours) * 60) + minutes;
        }
    }
}
