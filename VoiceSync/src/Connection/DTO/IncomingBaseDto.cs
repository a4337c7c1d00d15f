/*
 * Shape for incoming JSON-RPC messages: version, Method value, and params as raw JsonObject.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO; 

public record IncomingBaseDto(
    [property: JsonPropertyName("jsonrpc")] string JsonRpc,
    [property: JsonPropertyName("method")] Method Method,
    [property: JsonPropertyName("params")] JsonObject Params
);
