namespace WhisperSharp.Ggml;

/// <summary>
/// Represents different quantization types for the model weights.
/// Quantization reduces the precision of the weights,
/// resulting in smaller model files and faster processing times.
/// </summary>
public enum QuantizationType
{
    /// <summary>
    /// No quantization.
    /// </summary>
    NoQuantization,

    /// <summary>
    /// Quantization type 4-bit for version 0.
    /// </summary>
    Q4_0,

    /// <summary>
    /// Quantization type 4-bit for version 1.
    /// </summary>
    Q4_1,

    /// <summary>
    /// Quantization type 5-bit for version 0.
    /// </summary>
    Q5_0,

    /// <summary>
    /// Quantization type 5-bit for version 1.
    /// </summary>
    Q5_1,

    /// <summary>
    /// Quantization type 8-bit for version 0.
    /// </summary>
    Q8_0,
}
