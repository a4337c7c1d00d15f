/*
 * Public WhisperException subtype with no extra members; callers can filter on its type, and its
 * constructors forward unchanged to the base.
 */
namespace WhisperSharp.Exception;

public class WhisperVinoNotEnabledException : WhisperException
{
    public WhisperVinoNotEnabledException() { }
    public WhisperVinoNotEnabledException(string message) : base(message) { }
    public WhisperVinoNotEnabledException(string message, System.Exception innerException) : base(message, innerException) { }
}
