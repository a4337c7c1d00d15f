/*
 * Serializable payload holding visible lines under the JSON key visibleLines.
 */
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO; 

public record FocalLineChangedDto(
    [property: JsonPropertyName("visibleLines")]
    IList<string> VisibleLines
);
