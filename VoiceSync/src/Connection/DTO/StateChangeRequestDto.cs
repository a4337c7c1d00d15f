/*
 * Base request carrying a State value serialized under the key action.
 */
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

public record StateChangeRequestDto(State Action) {
    [JsonPropertyName("action")] public State Action { get; init; } = Action;
}
