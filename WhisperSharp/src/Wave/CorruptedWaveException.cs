namespace WhisperSharp.Wave;

/// <summary>
/// Represents the exception that is thrown when a wave file is corrupted.
/// </summary>
public class CorruptedWaveException : System.Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CorruptedWaveException"/> class with a specified error message.
    /// </summary>
    /// <param name="message"> The message that describes the error. </param>
    public CorruptedWaveException(string message)
        : base(message)
    {
    }
}
