using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO; 

/// <summary>
/// Incoming message; responseType says how to read the free-form payload.
/// </summary>
public record ReadingLineChangedDto(
    [property: JsonPropertyName("responseType")]
    ResponseType ResponseType,
    [property: JsonPropertyName("payload")]
    JsonObject Payload
);
