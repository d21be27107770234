using System;

namespace ExportAccountEDZ
{
    class Timestamp
    {
        //手机时间戳的起始时间
        static DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// 根据当前系统时间得到相应的手机时间戳
        /// </summary>
        /// <param name="beijing">当前代码运行的环境是否是 北京时间 上海时间 区域，如国内服务器部署， 为true,其它区域 为 false</param>
        /// <returns></returns>
        public static Int64 GetTimestamp(bool beijing = true)
        {
            TimeSpan ts;
            if (beijing)
            {
                // The epoch moved to 08:00 matches a UTC+8 local clock, so the difference is true
                // Unix time.
                ts = DateTime.Now - dtStart.AddHours(8);//北京时间 上海时间 区域
            }
            else
            {
                ts = DateTime.UtcNow - dtStart;//其它区域
            }
            return (Int64)ts.TotalMilliseconds;
        }
        /// <summary>
        /// 将指定的手机时间戳转换为系统的本地日期时间类型
        /// </summary>
        /// <param name="time">手机时间戳（“秒”或者“毫秒”均可）</param>
        /// <param name="beijing">true：需要加上相应的区域时差 false:不需要加额外的时差</param>
        /// <returns></returns>
        public static DateTime GetDateTimeByTimestamp(Int64 time, bool beijing = true)
        {
            DateTime re;
            // Length 13 is taken as milliseconds (digit count, e.g. 1700000000000); any other
            // length, including 10-digit values, is read as seconds.
            if (time.ToString().Length == 13)//“毫秒”级的手机时间戳
                re = dtStart.AddMilliseconds(time);
            else
                re = dtStart.AddSeconds(time);//“秒”级的时间戳

            // Adding 8 hours turns the UTC-based result into UTC+8 wall time, undoing the shift
            // used when stamping.
            if (beijing)
                re = re.AddHours(8);
            return re;
        }
    }
}
