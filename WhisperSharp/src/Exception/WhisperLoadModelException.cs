/*
 * Adds no members to WhisperException, but a catch clause can still tell it apart by its type.
 */
namespace WhisperSharp.Exception;

public class WhisperLoadModelException : WhisperException
{
    public WhisperLoadModelException() { }
    public WhisperLoadModelException(string message) : base(message) { }
    public WhisperLoadModelException(string message, System.Exception innerException) : base(message, innerException) { }
}
