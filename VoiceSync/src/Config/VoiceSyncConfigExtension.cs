using System;
using System.IO;
using WhisperSharp.Ggml;

namespace VoiceSync.Config;

/// <summary>
/// Extension for config options
/// </summary>
public static class VoiceSyncConfigExtension
{
    /// <summary>
    /// Returns the model name for the given <see cref="GgmlType"/>
    /// </summary>
    public static string ToModelName(this GgmlType type) => type switch
    {
        GgmlType.Tiny     => "ggml-tiny.bin",
        GgmlType.TinyEn   => "ggml-tiny.en.bin",
        GgmlType.Base     => "ggml-base.bin",
        GgmlType.BaseEn   => "ggml-base.en.bin",
        GgmlType.Small    => "ggml-small.bin",
        GgmlType.SmallEn  => "ggml-small.en.bin",
        GgmlType.Medium   => "ggml-medium.bin",
        GgmlType.MediumEn => "ggml-medium.en.bin",
        GgmlType.LargeV1 => "ggml-large-v1.bin",
        GgmlType.LargeV2 => "ggml-large-v2.bin",
        GgmlType.LargeV3 => "ggml-large-v3.bin",
        _                => throw new ArgumentOutOfRangeException(nameof(type), type, null)
    };

    /// <summary>
    /// Returns the encoder model for the given <see cref="GgmlType"/>
    /// </summary>
    public static string ToCoreMLEncoderName(this GgmlType type) => type switch
    {
        GgmlType.Tiny     => "ggml-tiny-encoder.mlmodelc",
        GgmlType.TinyEn   => "ggml-tiny.en-encoder.mlmodelc",
        GgmlType.Base     => "ggml-base-encoder.mlmodelc",
        GgmlType.BaseEn   => "ggml-base.en-encoder.mlmodelc",
        GgmlType.Small    => "ggml-small-encoder.mlmodelc",
        GgmlType.SmallEn  => "ggml-small.en-encoder.mlmodelc",
        GgmlType.Medium   => "ggml-medium-encoder.mlmodelc",
        GgmlType.MediumEn => "ggml-medium.en-encoder.mlmodelc",
        GgmlType.LargeV1  => "ggml-large-v1-encoder.mlmodelc",
        GgmlType.LargeV2  => "ggml-large-v2-encoder.mlmodelc",
        GgmlType.LargeV3  => "ggml-large-v3-encoder.mlmodelc",
        _                 => throw new ArgumentOutOfRangeException(nameof(type), type, null)
    };
    
    /// <summary>
    /// Returns the path were some VoiceSync runtime files reside
    /// </summary>
    public static string GetRuntimePath() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtime");
}
