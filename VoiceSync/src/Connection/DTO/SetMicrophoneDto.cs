/*
 * Nests a MicrophoneDto under the JSON key value.
 */
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO; 

public record SetMicrophoneDto(
    [property: JsonPropertyName("value")] MicrophoneDto Value
);
