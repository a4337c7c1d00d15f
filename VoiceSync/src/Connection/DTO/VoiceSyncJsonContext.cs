using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

[JsonSerializable(typeof(CurrentLineRequestDto))]
[JsonSerializable(typeof(ScrollLinesRequestDto))]
[JsonSerializable(typeof(HighlightWordsRequestDto))]
[JsonSerializable(typeof(StateReportDto))]
[JsonSerializable(typeof(FocalLineChangedDto))]
[JsonSerializable(typeof(ReadingLineChangedDto))]
[JsonSerializable(typeof(ProcessingDto))]
[JsonSerializable(typeof(LoadModelDto))]
[JsonSerializable(typeof(StateChangeRequestDto))]
[JsonSerializable(typeof(IncomingBaseDto))]
[JsonSerializable(typeof(SetMicrophoneDto))]
public partial class VoiceSyncJsonContext : JsonSerializerContext
{
}
