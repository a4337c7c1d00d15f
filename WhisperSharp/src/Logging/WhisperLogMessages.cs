/*
 * Source-generated log methods for native library loading and for whisper's own lines. With
 * SkipEnabledCheck the generated code does not test IsEnabled itself before logging.
 */
using Microsoft.Extensions.Logging;

namespace WhisperSharp.Logging;

internal static partial class WhisperLogMessages
{
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Loading native library {path}")]
    internal static partial void LogLoadLibrary(this ILogger logger, string path);

    [LoggerMessage(LogLevel.Warning, SkipEnabledCheck = true, Message = "Could not load native library {path}")]
    internal static partial void LogLoadLibraryFailed(this ILogger logger, string path);

    /// <summary>
    /// The level is whisper's own, as the native callback reported it.
    /// </summary>
    [LoggerMessage(SkipEnabledCheck = true, Message = "whisper: {line}")]
    internal static partial void LogWhisperLine(this ILogger logger, LogLevel level, string line);
}
