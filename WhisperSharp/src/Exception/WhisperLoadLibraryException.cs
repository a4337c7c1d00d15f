/*
 * Subtype of WhisperException with no added state; its three constructors pass the message and
 * inner exception straight to the base.
 */
namespace WhisperSharp.Exception;

public class WhisperLoadLibraryException : WhisperException
{
    public WhisperLoadLibraryException() { }
    public WhisperLoadLibraryException(string message) : base(message) { }
    public WhisperLoadLibraryException(string message, System.Exception innerException) : base(message, innerException) { }
}
