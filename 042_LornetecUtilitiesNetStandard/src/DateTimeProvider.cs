namespace Lornetec.Utilities.NetStandard;

/// <summary>The clock the code reads the current time from.</summary>
public static class DateTimeProvider
{
    public static DateTime UtcNow => DateTime.UtcNow;
}
