using System;

/// <summary>
/// Unix time stamps.
/// </summary>
public static class DateUtil
{
    /// <summary>
    /// Now since 1970-01-01, in seconds (inSeconds) or milliseconds; utc false counts the local
    /// wall-clock time as if it were UTC.
    /// </summary>
    public static long getTimeStamp(bool utc, bool inSeconds)
    {
        DateTime now = utc ? DateTime.UtcNow : DateTime.Now;
        long ms = (long)(now - new DateTime(1970, 1, 1, 0, 0, 0, now.Kind)).TotalMilliseconds;
        return inSeconds ? ms / 1000 : ms;
    }
}
