/*
 * Logs an exception at one of four levels: Critical, Warning, Error or Information. Each level has
 * a pair of methods. The overload that takes only the exception copies its Message into the
 * template text. It then forwards both the text and the exception to a partial method whose body
 * the LoggerMessage source generator writes.
 */
namespace VoiceSync.Logging;

using Microsoft.Extensions.Logging;
using System;

internal static partial class LogMessages
{
    /// <summary>
    /// The exception must not be null, because reading its Message throws a NullReferenceException
    /// before anything is logged. The same rule holds for the other three single-argument
    /// overloads.
    /// </summary>
    internal static void LogCriticalException(this ILogger logger, Exception exception)
    {
        LogCriticalException(logger, exception.Message, exception);
    }

    /// <summary>
    /// The generator treats the Exception parameter as the attached exception rather than as a
    /// placeholder. The text fills {message}, and the whole exception object goes to the logging
    /// provider. SkipEnabledCheck makes the generated body log without first testing IsEnabled.
    /// </summary>
    [LoggerMessage(LogLevel.Critical, SkipEnabledCheck = true, Message = "An critical level exception occured: {message}")]
    internal static partial void LogCriticalException(this ILogger logger, string message, Exception exception);

    internal static void LogWarningException(this ILogger logger, Exception exception)
    {
        LogWarningException(logger, exception.Message, exception);
    }

    [LoggerMessage(LogLevel.Warning, SkipEnabledCheck = true, Message = "An warning level exception occured: {message}")]
    internal static partial void LogWarningException(this ILogger logger, string message, Exception exception);

    internal static void LogErrorException(this ILogger logger, Exception exception)
    {
        LogErrorException(logger, exception.Message, exception);
    }

    [LoggerMessage(LogLevel.Error, SkipEnabledCheck = true, Message = "An error level exception occured: {message}")]
    internal static partial void LogErrorException(this ILogger logger, string message, Exception exception);

    internal static void LogInformationException(this ILogger logger, Exception exception)
    {
        LogInformationException(logger, exception.Message, exception);
    }

    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "An information level exception occured: {message}")]
    internal static partial void LogInformationException(this ILogger logger, string message, Exception exception);
}
