/*
 * State-change request adding a microphone name, serialized as microphone beside action.
 */
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

public record ProcessingDto(State Action, string Microphone) : StateChangeRequestDto(Action) {
    [JsonPropertyName("microphone")] public string Microphone { get; init; } = Microphone;
}
