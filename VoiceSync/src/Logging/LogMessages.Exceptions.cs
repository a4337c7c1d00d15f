/*
 * Declares fixed log events for microphone lookup, camera hub connection trouble, shutdown, audio
 * recording, word matching, filtering, model and CoreML encoder downloads, benchmarks and language
 * switching. Each method is a partial signature whose body the LoggerMessage source generator
 * writes. The generator fills each brace placeholder from the parameter with the same name. Every
 * declaration sets SkipEnabledCheck, so the generated code formats and writes the event without
 * asking the logger whether that level is enabled.
 */
using VoiceSync.StateMachine;

namespace VoiceSync.Logging;

using Microsoft.Extensions.Logging;
using System;
using System.Net.WebSockets;


internal static partial class LogMessages
{
    [LoggerMessage(LogLevel.Warning, SkipEnabledCheck = true, Message = "Could not find audio input for {microphone}")]
    internal static partial void LogMissingMicrophoneName(this ILogger logger, string microphone);

    /// <summary>
    /// The template is nothing but the placeholder, so the caller's string becomes the entire
    /// message text, logged at Warning.
    /// </summary>
    [LoggerMessage(LogLevel.Warning, SkipEnabledCheck = true, Message = "{microphoneNames}")]
    internal static partial void LogFoundMicrophoneNames(this ILogger logger, string microphoneNames);

    [LoggerMessage(LogLevel.Warning, SkipEnabledCheck = true, Message = "Using default audio input: for {microphone}")]
    internal static partial void LogUsingDefaultMicrophone(this ILogger logger, string microphone);

    [LoggerMessage(LogLevel.Warning, SkipEnabledCheck = true, Message = "CameraHub connection issue occured - Taking a break before reconnecting")]
    internal static partial void LogCameraHubConnectionIssue(this ILogger logger);

    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Shutdown requested")]
    internal static partial void LogShutdownRequested(this ILogger logger);

    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Connection to Camera Hub has been closed - trying to reconnect soon")]
    internal static partial void LogConnectionHasBeenClosed(this ILogger logger);

    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Initializing Audio Input Service")]
    internal static partial void LogInitializingAudioService(this ILogger logger);

    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Querying Audio Input Device")]
    internal static partial void LogQueryingAudioInputDevice(this ILogger logger);

    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Clearing Audio Buffer")]
    internal static partial void LogClearBuffer(this ILogger logger);

    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Start Recording Audio")]
    internal static partial void LogStartRecording(this ILogger logger);

    /// <summary>
    /// Four structured values are logged: the type label, the matched word, its index and an
    /// integer score. For example, type "Line", token "hello", index 3 and score 92 render as "Line
    /// has been matched with word hello of index 3 and a score of 92".
    /// </summary>
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "{type} has been matched with word {token} of index {index} and a score of {score}")]
    internal static partial void LogTokenMatched(this ILogger logger, string type, string token, int index, int score);
    
    /// <summary>
    /// Two overloads share the name LogFilter, and overload resolution picks between them. This
    /// parameterless one reports an empty result, and the string one logs the filtered text. Both
    /// are at Trace, the lowest level.
    /// </summary>
    [LoggerMessage(LogLevel.Trace, SkipEnabledCheck = true, Message = "Filtered is empty")]
    internal static partial void LogFilter(this ILogger logger);
    
    [LoggerMessage(LogLevel.Trace, SkipEnabledCheck = true, Message = "Filtered string to: {filtered}")]
    internal static partial void LogFilter(this ILogger logger, string filtered);

    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Downloading {modelName} model...")]
    internal static partial void LogStartModelDownload(this ILogger logger, string modelName);
    
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Finished Downloading {modelName} model.")]
    internal static partial void LogFinishModelDownload(this ILogger logger, string modelName);
    
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Downloading CoreML encoder")]
    internal static partial void LogStartCoreMlEncoderDownload(this ILogger logger);
    
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Download of CoreML encoder completed")]
    internal static partial void LogFinishCoreMlEncoderDownload(this ILogger logger);

    /// <summary>
    /// The TimeSpan uses its default formatting, so an elapsed time of 1.5 seconds appears as
    /// 00:00:01.5000000.
    /// </summary>
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Benchmark on {device} took {elapsed} and transcribed: {text}")]
    internal static partial void LogBenchmarkResult(this ILogger logger, string device, TimeSpan elapsed, string text);
    
    /// <summary>
    /// Both flags render as True or False side by side, for example "Cancellation: False | Change
    /// Microphone: True".
    /// </summary>
    [LoggerMessage(LogLevel.Warning, SkipEnabledCheck = true, Message = "Audio Record Thread woke up - Cancellation: {cancel} | Change Microphone: {change}")]
    internal static partial void LogMicrophoneRecordThreadChange(this ILogger logger, bool cancel, bool change);
    /// <summary>
    /// The F3 specifier in the placeholder formats the probability with three decimals, so 0.98765f
    /// appears as 0.988.
    /// </summary>
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Model changed to {language} because it detected it with a probability of {probability:F3}")]
    internal static partial void LogModelChangedLanguage(this ILogger logger, string language, float probability);
}
