/*
 * Base connection exception; the type is public but its constructors are internal, so only this
 * assembly creates it.
 */
namespace VoiceSync.Connection.Exceptions; 

public class ConnectionException : Exception {
    internal ConnectionException() {
    }

    internal ConnectionException(string message)
        : base(message) {
    }

    internal ConnectionException(string message, Exception innerException)
        : base(message, innerException) {
    }
}
