/*
 * Declares the camera hub connection and outgoing message events. These cover connecting and
 * connected with the URI, closing, receiving binary data, the WebSocket state, and each kind of
 * message sent: state, scroll lines, current-line request, word highlight and raw text. The
 * LoggerMessage generator supplies every body, and SkipEnabledCheck skips the IsEnabled test.
 */
using VoiceSync.StateMachine;

namespace VoiceSync.Logging;

using System.Net.WebSockets;
using Microsoft.Extensions.Logging;


internal static partial class LogMessages
{
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Connection closed")]
    internal static partial void LogConnectionClosed(this ILogger logger);

    /// <summary>
    /// The placeholder {State} binds to the parameter state because the generator matches names
    /// without regard to case. The VoiceSyncState enum value is written by its member name.
    /// </summary>
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Sending {State} state to camera hub")]
    internal static partial void LogSendingStateToCameraHub(this ILogger logger, VoiceSyncState state);
    /// <summary>
    /// The count fills {lines} directly, so a value of 2 reads "Sending scroll 2 line(s) to camera
    /// hub".
    /// </summary>
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Sending scroll {lines} line(s) to camera hub")]
    internal static partial void LogSendingLinesToCameraHub(this ILogger logger, int lines);
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Sending current line request to camera hub")]
    internal static partial void LogSendingCurrentLineRequestToCameraHub(this ILogger logger);
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Sending highlight words until index {index} to camera hub")]
    internal static partial void LogSendingHighlightWordsToCameraHub(this ILogger logger, int index);

    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Connecting to camera hub with URI: {uri}...")]
    internal static partial void LogConnectingToCameraHub(this ILogger logger, string uri);
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Connected to camera hub with URI: {uri}...")]
    internal static partial void LogConnectedToCameraHub(this ILogger logger, string uri);
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Received binary message from camera hub")]
    internal static partial void LogReceivedBinaryDataFromCameraHub(this ILogger logger);

    /// <summary>
    /// This is declared at Error rather than Information, so any WebSocketState passed in, such as
    /// Open, Closed or Aborted, is logged at error level.
    /// </summary>
    [LoggerMessage(LogLevel.Error, SkipEnabledCheck = true, Message = "ClientWebSocket State: {state}.")]
    internal static partial void LogWebsocketState(this ILogger logger, WebSocketState state);

    /// <summary>
    /// The message string goes into the text unchanged, so its full content appears in the log at
    /// Information.
    /// </summary>
    [LoggerMessage(LogLevel.Information, SkipEnabledCheck = true, Message = "Sending message: {message}")]
    internal static partial void LogSendingMessage(this ILogger logger, string message);
}
