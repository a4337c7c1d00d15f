using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using WhisperSharp.Extension;
using WhisperSharp.Native;

namespace WhisperSharp.Logging;

/// <summary>
/// Forwards whisper's native log lines to one settable logger; until a logger is set they are
/// dropped.
/// </summary>
public class WhisperLogging
{
    public static WhisperLogging Instance { get; } = new();

    public ILogger Logger { get; set; } = NullLogger<WhisperLogging>.Instance;

    /// <summary>
    /// A continuation line has no level of its own and is logged at the level of the line before.
    /// </summary>
    private static LogLevel LastLevel { get; set; } = LogLevel.Information;

    private WhisperLogging()
    {
    }

    /// <summary>
    /// Hands the callback to whisper; it must run only once whisper itself is loaded.
    /// </summary>
    internal static unsafe void InitializeLogging()
    {
        Whisper.whisper_log_set((IntPtr)(delegate* unmanaged[Cdecl]<GgmlLogLevel, IntPtr, IntPtr, void>)&LogCallback, IntPtr.Zero);
    }

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    private static void LogCallback(GgmlLogLevel level, IntPtr text, IntPtr userData)
    {
        LastLevel = level switch
        {
            GgmlLogLevel.Debug => LogLevel.Debug,
            GgmlLogLevel.Info => LogLevel.Information,
            GgmlLogLevel.Warn => LogLevel.Warning,
            GgmlLogLevel.Error => LogLevel.Error,
            GgmlLogLevel.Cont => LastLevel,
            _ => LogLevel.Trace,
        };
        var line = text.ToUtf8String().TrimEnd();
        if (line.Length > 0)
        {
            WhisperLogMessages.LogWhisperLine(Instance.Logger, LastLevel, line);
        }
    }
}
