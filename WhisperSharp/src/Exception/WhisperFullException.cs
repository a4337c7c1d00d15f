/*
 * Adds no members to WhisperException, so catching WhisperException also catches it; the
 * constructors only forward their arguments.
 */
namespace WhisperSharp.Exception;

public class WhisperFullException : WhisperException
{
    public WhisperFullException() { }
    public WhisperFullException(string message) : base(message) { }
    public WhisperFullException(string message, System.Exception innerException) : base(message, innerException) { }
}
