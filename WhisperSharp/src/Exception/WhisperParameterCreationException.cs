/*
 * Derives from WhisperException with no extra data, so any details travel only in its message or
 * inner exception.
 */
namespace WhisperSharp.Exception;

public class WhisperParameterCreationException : WhisperException
{
    public WhisperParameterCreationException() { }
    public WhisperParameterCreationException(string message) : base(message) { }
    public WhisperParameterCreationException(string message, System.Exception innerException) : base(message, innerException) { }
}
