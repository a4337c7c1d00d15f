using System.Text.Json;
using System.Text.Json.Serialization;

namespace VoiceSync.StateMachine;

/// <summary>
/// Converts VoiceSyncState values to and from state strings spelled exactly like the enum members.
/// </summary>
public class VoiceSyncConverter : JsonConverter<VoiceSyncState>
{
    /// <summary>
    /// Unrecognized state strings read as VoiceSyncState.Invalid rather than throwing.
    /// </summary>
    public override VoiceSyncState Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.GetString() switch
        {
            nameof(VoiceSyncState.Init) => VoiceSyncState.Init,
            nameof(VoiceSyncState.Idle) => VoiceSyncState.Idle,
            nameof(VoiceSyncState.Ready) => VoiceSyncState.Ready,
            nameof(VoiceSyncState.Processing) => VoiceSyncState.Processing,
            _ => VoiceSyncState.Invalid
        };
    }

    /// <summary>
    /// VoiceSyncState.Invalid throws, so an invalid state is never sent.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, VoiceSyncState value, JsonSerializerOptions options)
    {
        if (value is VoiceSyncState.Invalid || !Enum.IsDefined(value))
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, null);
        }

        writer.WriteStringValue(value.ToString());
    }
}
