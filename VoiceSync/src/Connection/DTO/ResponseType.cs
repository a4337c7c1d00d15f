using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

/// <summary>
/// Says how the payload of a reading line change is to be read; serialized by member name.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<ResponseType>))]
public enum ResponseType
{
    /// <summary>
    /// The payload holds the visible lines around the focal line.
    /// </summary>
    FocalLine
}
