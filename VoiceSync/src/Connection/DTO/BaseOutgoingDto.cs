/*
 * Base JSON-RPC 2.0 envelope for outgoing messages, serializing an id, the fixed "2.0" version
 * string and a method name.
 */
using System.Text.Json.Serialization;

namespace  VoiceSync.Connection.DTO;

public record BaseOutgoingDto(int Id,Method Method)
{
    [JsonPropertyName("id")]
    public int Id { get; } = Id;
    
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; } = "2.0";

    
    [JsonPropertyName("method")]
    public Method Method { get; } = Method;
}
