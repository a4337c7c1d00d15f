/*
 * Lifecycle states, serialized to and from JSON as their names.
 */
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

[JsonConverter(typeof(JsonStringEnumConverter<State>))]
public enum State
{
    Load,
    Unload,
    Start,
    Stop
}
