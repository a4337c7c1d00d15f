/*
 * Wraps a microphone identifier string under the JSON key microphone.
 */
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO; 

public record MicrophoneDto(
    [property: JsonPropertyName("microphone")] string Microphone
    );
