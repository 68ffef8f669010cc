namespace portal.Mappings;

/// <summary>
/// Shows stored UTC times in the users' time zone, the one the recurring jobs run in.
/// </summary>
public static class AppDateTimeFormatter
{
    private static readonly TimeZoneInfo UserTimeZone = TimeZoneInfo.FindSystemTimeZoneById("SE Asia Standard Time");

    public static DateTime ToUserTime(DateTime utc) =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), UserTimeZone);
}
