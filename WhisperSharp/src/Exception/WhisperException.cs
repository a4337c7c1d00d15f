/*
 * Base class for WhisperFullException, WhisperLoadLibraryException and the other Whisper
 * exceptions; its constructors forward to System.Exception.
 */
namespace WhisperSharp.Exception;

public class WhisperException : System.Exception
{
    public WhisperException() { }
    public WhisperException(string message) : base(message) { }
    public WhisperException(string message, System.Exception innerException) : base(message, innerException) { }
}
