using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

/// <summary>
/// VoiceSync Device identifier
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<Device>))]
public enum Device
{
    /// <summary>
    /// CUDA accelerated device
    /// </summary>
    Cuda,
    /// <summary>
    /// CPU device
    /// </summary>
    Cpu,
    /// <summary>
    /// Automatically detected device
    /// </summary>
    Auto
}
