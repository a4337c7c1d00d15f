namespace WhisperSharp.Wave;

/// <summary>
/// Represents the exception that is thrown when a wave file has an unsupported format.
/// </summary>
public class NotSupportedWaveException : System.Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NotSupportedWaveException"/> class with a specified error message.
    /// </summary>
    /// <param name="message"> The message that describes the error. </param>
    public NotSupportedWaveException(string message)
        : base(message)
    {
    }
}
