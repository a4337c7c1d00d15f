/*
 * Defines the outgoing text-control commands, each a TextControl call whose params value holds a
 * command name and a payload.
 */
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

public record TextControlRequestDto<T>(Request Request, T Payload)
{
    [JsonPropertyName("textControlCommand")]
    public Request Request { get; init; } = Request;
    
    [JsonPropertyName("payload")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public T Payload { get; init; } = Payload;
}

public record CurrentLineRequestDto(int Id) : BaseOutgoingParameterControlDto<TextControlRequestDto<object?>>(Id, 
    Method.TextControl, new TextControlRequestDto<object?>(Request.CurrentLine, null));

public record AllChaptersRequestDto(int Id) : BaseOutgoingParameterControlDto<TextControlRequestDto<object?>>(Id, 
    Method.TextControl, new TextControlRequestDto<object?>(Request.AllChapters, null));

public record ScrollLinesRequestDto : BaseOutgoingParameterControlDto<TextControlRequestDto<int>>
{
    /// <summary>
    /// The lines argument is sent unchanged as the payload, and no range check happens here.
    /// </summary>
    public ScrollLinesRequestDto(int Id, int lines) : base(Id,
        Method.TextControl, new TextControlRequestDto<int>(Request.ScrollLines, lines))
    {
    }
}
    
public record HighlightWordsRequestDto : BaseOutgoingParameterControlDto<TextControlRequestDto<int>>
{
    public HighlightWordsRequestDto(int Id, int index) : base(Id, 
        Method.TextControl, new TextControlRequestDto<int>(Request.HighlightWords, index))
    {
    }
}
