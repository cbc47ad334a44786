/*
 * Converts between DateTime and milliseconds since the Unix epoch in UTC, dropping fractional
 * milliseconds when producing a long.
 */
using System;

namespace ApplicationControl.Core.Extensions
{
    public static class DateTimeExtension
    {
        public static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ToMillisecondsFromEPOCH(this DateTime time)
        {
            // DateTime subtraction ignores Kind, so a local time is treated as if it were UTC;
            // pass UTC values.
            return (long)((time.Subtract(EPOCH)).TotalMilliseconds);
        }

        public static DateTime FromEPOCHInMilliseconds(this long timeSinceEPOCHInMs)
        {
            return EPOCH.AddMilliseconds(timeSinceEPOCHInMs);
        }
    }
}
