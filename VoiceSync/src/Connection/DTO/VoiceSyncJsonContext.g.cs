#nullable enable

namespace VoiceSync.Connection.DTO
{
    using global::System.Text.Json.Serialization;

    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.CurrentLineRequestDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.ScrollLinesRequestDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.HighlightWordsRequestDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.StateReportDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.FocalLineChangedDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.ReadingLineChangedDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.ProcessingDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.LoadModelDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.StateChangeRequestDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.IncomingBaseDto))]
    [JsonSerializable(typeof(global::VoiceSync.Connection.DTO.SetMicrophoneDto))]
    public partial class VoiceSyncJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
