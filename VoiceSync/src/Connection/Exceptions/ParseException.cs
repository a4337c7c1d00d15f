/*
 * Internal ConnectionException subtype, so handlers catching ConnectionException also catch it.
 */
namespace VoiceSync.Connection.Exceptions;

internal class ParseException : ConnectionException {
    internal ParseException(string message)
        : base(message) {
    }

    internal ParseException(string message, Exception innerException)
        : base(message, innerException) {
    }
}
