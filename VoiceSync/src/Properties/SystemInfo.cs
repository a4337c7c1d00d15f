/*
 * Holds a build timestamp as text and exposes it converted to local time.
 */
namespace VoiceSync.Properties;

public static class SystemInfo
{
    public const string BuildDate = "2024-12-11T11:05:51.357Z";
    public static DateTime BuildTime => DateTime.Parse(BuildDate).ToLocalTime();
}
