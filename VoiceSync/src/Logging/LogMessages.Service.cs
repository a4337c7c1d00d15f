/*
 * Writes Trace-level events for buffer overflow and for the outcome of a match. LogMatchingResult
 * is the single entry point: it chooses the token or line template from the result's Type.
 */
using VoiceSync.Types;

namespace VoiceSync.Logging;

using Microsoft.Extensions.Logging;
using System;
using System.Net.WebSockets;


internal static partial class LogMessages
{
    [LoggerMessage(LogLevel.Trace, SkipEnabledCheck = true, Message = "Buffer overflow - dropping elements from the front of buffer")]
    internal static partial void LogBufferOverflow(this ILogger logger);

    /// <summary>
    /// Only MatchingType.Token goes to the token template, and every other Type value falls through
    /// to the line template. The early return keeps a token result from being logged twice. Both
    /// templates are private, so outside code reaches them only through this method.
    /// </summary>
    internal static void LogMatchingResult(this ILogger logger, MatchResult result)
    {
        if (result.Type == MatchingType.Token)
        {
            logger.LogTokenMatchingResult(result.Value, result.Index, result.Score);
            return;
        }

        logger.LogLineMatchingResult(result.Value, result.Index, result.Score);
    }

    [LoggerMessage(LogLevel.Trace, SkipEnabledCheck = true, Message = "Token Match >> Matched token {bestMatch} with the index {bestIndex} and score of {bestScore}")]
    private static partial void LogTokenMatchingResult(this ILogger logger, string bestMatch, int bestIndex, int bestScore);

    [LoggerMessage(LogLevel.Trace, SkipEnabledCheck = true, Message = "Line Match >> Matched line {bestMatch} with the index {bestIndex} and score of {bestScore}")]
    private static partial void LogLineMatchingResult(this ILogger logger, string bestMatch, int bestIndex, int bestScore);
}
