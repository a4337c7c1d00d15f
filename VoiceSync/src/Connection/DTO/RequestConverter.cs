/*
 * Converts the Request enum to and from the text-control command names used in the request
 * payload. Reading maps unknown strings to Request.Invalid, and writing throws
 * ArgumentOutOfRangeException for any value without a name, including Invalid.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

public class RequestConverter : JsonConverter<Request>
{
    private const string ScrollLines = "ScrollLines";
    private const string CurrentLine = "CurrentLine";
    private const string AllChapters = "AllChapters";
    private const string HighlightWords = "HighlightWords";
    public override Request Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.GetString() switch
        {
            ScrollLines => Request.ScrollLines,
            CurrentLine => Request.CurrentLine,
            AllChapters => Request.AllChapters,
            HighlightWords => Request.HighlightWords,
            _ => Request.Invalid
        };
    }

    public override void Write(Utf8JsonWriter writer, Request value, JsonSerializerOptions options)
    {
        // All four named requests can be written, so reading and writing round-trip for every
        // value except Invalid.
        string output = value switch 
        {
            Request.ScrollLines => ScrollLines,
            Request.CurrentLine => CurrentLine,
            Request.AllChapters => AllChapters,
            Request.HighlightWords => HighlightWords,
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };

        writer.WriteStringValue(output);
    }
}
