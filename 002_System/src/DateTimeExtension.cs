/*
 * Converts a DateTime to a Unix-epoch timestamp string, in whole seconds or milliseconds, by
 * subtracting 1970-01-01 00:00:00 and rounding the total to the nearest integer.
 */
using System;

namespace System
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// 转换timestamp 精确到秒
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ToTimeStampSecond(this DateTime dt)
        {
            return Convert.ToInt64((dt - new DateTime(1970, 1, 1, 0,0,0,0 )).TotalSeconds).ToString();
        }
        /// <summary>
        /// 毫秒
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="beijing">是否为北京时间（减去8小时）</param>
        /// <returns></returns>
        public static string ToTimeStampMillisecond(this DateTime dt, bool beijing =false)
        {
            // With beijing set, eight hours are taken off first, so 1970-01-01 08:00:01 gives
            // "1000"; the DateTime Kind is never consulted.
            return Convert.ToInt64(((beijing ?dt.AddHours(-8):dt) - new DateTime(1970, 1, 1, 0,0,0,0)).TotalMilliseconds).ToString();
        }
    }
}
