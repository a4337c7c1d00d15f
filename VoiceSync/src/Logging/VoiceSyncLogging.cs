/*
 * Sets up Serilog for the whole process and writes a startup summary. InitLogger builds the global
 * logger with a console sink and a daily rolling file sink in the platform log directory, both
 * rendered by the nested formatter. It must run before LogVoiceSyncSummary, which writes through
 * the static Log. GetLogFileStart reads the same directory to find when today's file was created.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using VoiceSync.Config;
using VoiceSync.Properties;
using WhisperSharp;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Log = Serilog.Log;

namespace VoiceSync.Logging;

/// <summary>
/// Sets up the Serilog pipeline and writes a startup summary; Windows, macOS and Linux are handled.
/// </summary>
public static class VoiceSyncLogging
{
    private enum SupportedPlatform
    {
        Windows,
        MacOS,
        Linux
    }

    /// <summary>
    /// Throws PlatformNotSupportedException on any OS other than Windows, macOS or Linux, so every caller
    /// that resolves the log directory fails there too.
    /// </summary>
    private static SupportedPlatform GetPlatform()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? SupportedPlatform.Windows
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? SupportedPlatform.MacOS
                : RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
                    ? SupportedPlatform.Linux
                    : throw new PlatformNotSupportedException($"Unsupported OS platform, architecture: {RuntimeInformation.OSArchitecture}");
    }

    /// <summary>
    /// On macOS logs go under the user's Library/Logs folder; on Windows and Linux they go in a
    /// logs folder under the VoiceSync directory.
    /// </summary>
    private static string GetLogDirectory()
    {
        return GetPlatform() == SupportedPlatform.MacOS
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Logs", "VoiceSync")
            : Path.Combine(VoiceSyncConfig.VoiceSyncDirectory, "logs");
    }

    /// <summary>
    /// Falls back to the current time when the directory or today's file is missing, which is when
    /// this session starts the file.
    /// </summary>
    private static DateTime GetLogFileStart()
    {
        DirectoryInfo logFileDirectory = new DirectoryInfo(GetLogDirectory());
        if (!logFileDirectory.Exists)
        {
            return DateTime.Now;
        }

        DateTime today = DateTime.Now;
        // Serilog's daily rolling file names end in the date as yyyyMMdd before the extension, so
        // this picks out today's file.
        FileInfo? todaysLogFile = logFileDirectory.EnumerateFiles()
            .SingleOrDefault(fileInfo => fileInfo.Name.EndsWith($"{today:yyyyMMdd}.log"));

        if (todaysLogFile == null)
        {
            return DateTime.Now;
        }

        return todaysLogFile.CreationTime;
    }

    /// <summary>
    /// Each row label is left-aligned in a 20 character column so the values line up.
    /// </summary>
    internal static void LogVoiceSyncSummary()
    {
        var sb = new StringBuilder();

        sb.AppendLine("Application Summary:");
        sb.AppendLine("================================================================================");
        sb.AppendLine($"     {"APPLICATION",-20}{AppDomain.CurrentDomain.FriendlyName}");
        sb.AppendLine($"     {"VERSION",-20}{Assembly.GetExecutingAssembly().GetName().Version}");
        sb.AppendLine($"     {"BUILD TIME",-20}{SystemInfo.BuildTime.ToString("MMM dd yyyy HH:mm:ss")}");
        sb.AppendLine($"     {"PATH",-20}{Process.GetCurrentProcess().MainModule?.FileName}");
        sb.AppendLine(@"-------------------------------------------------------------------------------");
        sb.AppendLine($"     {"OS VERSION",-20}{Environment.OSVersion.ToString()}");
        sb.AppendLine($"     {"WHISPER",-20}{WhisperInfo.GetSystemInfo()}");
        sb.AppendLine(@"-------------------------------------------------------------------------------");
        sb.AppendLine($"     {"LOG SESSION STARTED",-20}{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");
        sb.AppendLine($"     {"LOG FILE STARTED",-20}{GetLogFileStart()}");
        sb.AppendLine("================================================================================");
        Log.Information(sb.ToString());
    }

    /// <summary>
    /// The logger minimum is Verbose, so each sink filters for itself. In verbose mode both sinks
    /// take everything; otherwise the console takes Debug and up and the file takes Information and
    /// up. Files roll daily and are limited to 1 GiB each.
    /// </summary>
    public static void InitLogger(bool verbose)
    {
        var formatter = new VoiceSyncLogFormatter();

        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Verbose()
            .WriteTo.Console(formatter, verbose ? LogEventLevel.Verbose : LogEventLevel.Debug)
            .WriteTo.File(formatter,
                Path.Combine(GetLogDirectory(), "VoiceSync-.log"),
                verbose ? LogEventLevel.Verbose : LogEventLevel.Information,
                fileSizeLimitBytes: 1_073_741_824,
                rollingInterval: RollingInterval.Day)
            .CreateLogger();
    }

    /// <summary>
    /// Writes one line per event: a UTC timestamp, a short level tag in brackets and the rendered
    /// message, followed by the exception on the next lines when there is one.
    /// </summary>
    private class VoiceSyncLogFormatter : ITextFormatter
    {
        public void Format(LogEvent logEvent, TextWriter output)
        {
            // The time is turned into UTC, which the literal Z suffix marks.
            string timestamp = logEvent.Timestamp.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            // Every current Serilog level maps to a short tag; the fallback prints the level name
            // for any other value.
            string level = logEvent.Level switch
            {
                LogEventLevel.Information => "INFO",
                LogEventLevel.Warning   => "WARN",
                LogEventLevel.Error     => "ERROR",
                LogEventLevel.Debug     => "DEBUG",
                LogEventLevel.Fatal     => "FATAL",
                LogEventLevel.Verbose   => "VERB",
                _ => logEvent.Level.ToString()
            };

            // The exception's ToString output, including the stack trace, follows on a new line.
            output.WriteLine(logEvent.Exception != null
                ? $"{timestamp} [{level}] {logEvent.RenderMessage()}{Environment.NewLine}{logEvent.Exception}"
                : $"{timestamp} [{level}] {logEvent.RenderMessage()}");
        }
    }
}
