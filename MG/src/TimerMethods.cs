/// <summary>
/// Time formatting for the replay messages and best times.
/// </summary>
public static class TimerMethods
{
    /// <summary>
    /// 75 gives "01:15", 3725 gives "1:02:05".
    /// </summary>
    public static string ConvertSecondsToTimeString(int seconds)
    {
        int hours = seconds / 3600;
        string minutesAndSeconds = (seconds / 60 % 60).ToString("00") + ":" + (seconds % 60).ToString("00");
        return hours > 0 ? hours + ":" + minutesAndSeconds : minutesAndSeconds;
    }
}
