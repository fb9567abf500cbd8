/*
 * Converts between time_t second counts and local DateTime values, both measured from one static
 * origin: midnight 1 Jan 1970 shifted into the local zone. ToDateTime adds the seconds, then adds
 * the daylight delta when the result falls in daylight saving time; To_time_t removes that delta
 * before counting seconds.
 */
using System;

namespace PELMEDEX.ThinFax.Config
{

internal sealed class ConvertTime
{
    private ConvertTime()
    {
    }

    public static DateTime Origin
    {
        get { return _Origin; }
    }

    public static DateTime ToDateTime(uint time_t)
    {

        DateTime answer = _Origin + new TimeSpan(time_t * TimeSpan.TicksPerSecond);
        if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(answer))
        {
            System.Globalization.DaylightTime daylightChanges = TimeZone.CurrentTimeZone.GetDaylightChanges(answer.Year);
            answer += daylightChanges.Delta;
        }

        return answer;
    }

    public static uint To_time_t(DateTime time)
    {
        // An earlier time would give a negative count, which uint cannot hold.
        if (time < _Origin)
            throw new ArgumentException("Time must be on or after Midnight 1 Jan 1970 in the current system time zone", "time");

        DateTime converted_time = time;
        if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(converted_time))
        {
            System.Globalization.DaylightTime daylightChanges = TimeZone.CurrentTimeZone.GetDaylightChanges(converted_time.Year);
            converted_time -= daylightChanges.Delta;
        }

        Int64 delta = converted_time.Ticks - _Origin.Ticks;

        // Integer division drops partial seconds, so 1.9 seconds gives 1.
        return (uint)(delta / TimeSpan.TicksPerSecond);
    }

    private static DateTime _Origin = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0));
}

}
