namespace AppFramework.Utils
{
    using System;
    using System.Globalization;

    public class DateUtil
    {
        /// <summary>
        /// Null or empty input returns the current local time instead of failing. Otherwise the
        /// input must be exactly yyyyMMddHHmmss, 14 digits.
        /// </summary>
        public static DateTime StringToDateTime(string time)
        {
            if (string.IsNullOrEmpty(time) || time.Equals(""))
            {
                return DateTime.Now;
            }

            return DateTime.ParseExact(time, "yyyyMMddHHmmss",
                CultureInfo.InstalledUICulture);
        }

        public static DateTime StringToDateTime(string time, string format)
        {
            if (string.IsNullOrEmpty(time) || time.Equals(""))
            {
                return DateTime.Now;
            }

            return DateTime.ParseExact(time, format,
                CultureInfo.InstalledUICulture);
        }

        /// <summary>
        /// Unix Timestamp 4byte(int형 32bit) 처럼 사용하는 경우(42억)는 정상처리 되지만, 8byte(long형 64bit)를 사용하는 경우(9223372036854775807) 변환 오류 발생
        /// </summary>
        public static DateTime LongToDatetime(string unixDate)
        {
            return LongToDatetime(Convert.ToInt64(unixDate));
        }
        /// <summary>
        /// Unix Timestamp 4byte(int형 32bit) 처럼 사용하는 경우(42억)는 정상처리 되지만, 8byte(long형 64bit)를 사용하는 경우(9223372036854775807) 변환 오류 발생
        /// </summary>
        public static DateTime LongToDatetime(long unixDate)
        {
            var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The input is taken as milliseconds since the epoch and returned in local time.
            // Example: 1000 gives the epoch plus one second.
            return time.AddMilliseconds(unixDate).ToLocalTime();
        }

        /// <summary>
        /// Returns whole seconds since the epoch, floored. Example: 1.9 s after the epoch gives 1.
        /// A DateTime with Unspecified kind is treated as local.
        /// </summary>
        public static double DateTimeToLong(DateTime time)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Math.Floor((time.ToUniversalTime() - epoch).TotalSeconds);
        }

        /// <summary>
        /// Local time of day with milliseconds, for example 13:05:07.042.
        /// </summary>
        public static string CurrentTimeForLog()
        {
            return DateTime.Now.ToString("HH:mm:ss.fff");
        }
    }
}
