/*
 * Turns a DateTime into a Chinese label saying how long ago it was, measured against the current
 * clock, and converts Unix seconds into a UTC DateTime.
 */
using System;
using UnityEngine;

namespace GameCore
{
    public static class DateTimeExtension
    {
        public static string ToPrettyTimeSpan(this DateTime date)
        {
            // UTC dates are compared with UtcNow and every other kind with local Now, so
            // Unspecified values are read as local time.
            var ts = date.Kind == DateTimeKind.Utc ? DateTime.UtcNow.Subtract(date) : DateTime.Now.Subtract(date);

            // Checks run in rising order and the first match wins; a future date gives a negative
            // span and falls into this first label.
            if (ts.TotalMinutes < 1)
                return "刚刚";
            if (ts.TotalMinutes < 2)
                return "1 分钟前";
            if (ts.TotalMinutes < 60)
                return $"{ts.Minutes} 分钟前";
            if (ts.TotalMinutes < 120)
                return "1 小时前";
            if (ts.TotalHours < 24)
                return $"{ts.Hours} 小时前";
            if (ts.TotalDays < 2)
                return "昨天";
            if (ts.TotalDays < 7)
                return $"{ts.Days} 天前";
            if (ts.TotalDays < 14)
                return $"上周";
            if (ts.TotalDays < 21)
                return "2 周前";
            if (ts.TotalDays < 28)
                return "3 周前";
            if (ts.TotalDays < 60)
                return "上个月前";
            if (ts.TotalDays < 365)
                return $"{Math.Round(ts.TotalDays / 30)} 个月前";
            if (ts.TotalDays < 365 * 2)
                return $"去年";
            return $"{Math.Round(ts.TotalDays / 365)} 年前";

        }



        //自定义一个时间起点作为初始参考值
        private static readonly DateTime epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 从Unix时间戳计算真实时间
        /// </summary>
        public static DateTime GetDateTimeFromUnixTime(long unixTime)
        {
            // Negative input yields dates before 1970.
            return epoch.AddSeconds(unixTime);
        }



    }
}
