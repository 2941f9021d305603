using System;

/// <summary>
/// Texts for rental countdowns and day counts.
/// </summary>
public static class DaysTimeFormatUtil
{
    /// <summary>
    /// Time left on a rented skin or tile, e.g. "2 Days 03:04:05" or "03:04:05"; null once the
    /// rental has ended (or there is none).
    /// </summary>
    public static string getItemCoolTimeText(string itemId)
    {
        TimeSpan left = UserDao.Instance.GetRentEndTime(itemId) - DateTime.UtcNow;
        if (left <= TimeSpan.Zero)
        {
            return null;
        }
        string clock = string.Format("{0:00}:{1:00}:{2:00}", left.Hours, left.Minutes, left.Seconds);
        return left.Days > 0 ? getDayStr(left.Days) + " " + clock : clock;
    }

    public static string getDayStr(int days)
    {
        return days + (days == 1 ? " Day" : " Days");
    }
}
