/*
 * Turns a DateTime into whole Unix seconds; Unspecified kind is taken as local time.
 */
using System;

namespace GALBENO.Signup.Core.Services
{
    public static class DateTimeExtensions
    {
        public static long ToUnixTime(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }
    }
}
