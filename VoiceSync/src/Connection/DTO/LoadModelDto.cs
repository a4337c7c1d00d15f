/*
 * State-change request that also carries a device and model name, serialized under device and
 * model.
 */
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO; 

public record LoadModelDto(State Action, Device Device, string Model) : StateChangeRequestDto(Action) {
    [JsonPropertyName("device")] public Device Device { get; init; } = Device;
    [JsonPropertyName("model")] public string Model { get; init; } = Model;
}
