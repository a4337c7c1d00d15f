namespace WhisperSharp.Ggml;

/// <summary>
/// Whisper GGML model types.
/// </summary>
public enum GgmlType
{
    /// <summary>
    /// This order differs from WhisperAlignmentHeadsPreset, so the two must not be cast between by
    /// value.
    /// </summary>
    Tiny,
    TinyEn,
    Base,
    BaseEn,
    Small,
    SmallEn,
    Medium,
    MediumEn,
    LargeV1,
    LargeV2,
    LargeV3,
}
