/*
 * Extends the outgoing envelope with a "params" object that wraps one payload under a "value" key.
 */
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

public record BaseOutgoingParameterControlDto<T> : BaseOutgoingDto
{
    protected BaseOutgoingParameterControlDto(int Id, Method method, T param) : base(Id, method)
    {
        // Subclasses pass only the raw payload, and the wrapper is built here.
        Parameter = new (param);
    }

    [JsonPropertyName("params")]
    public Parameter<T> Parameter { get; }
}

public record Parameter<T>(T Value)
{
    [JsonPropertyName("value")]
    public T Value { get; init; } = Value;
}
