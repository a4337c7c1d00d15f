/*
 * Maps the Method enum to and from its JSON-RPC method name strings. Reading accepts seven known
 * names and turns any other string into Method.Invalid instead of failing. Writing supports only
 * the three methods sent from this side and throws for the rest, so the two directions are not
 * symmetric.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

public class MethodConverter : JsonConverter<Method>
{
    private const string StateMethod = "prompterAIOperatorReady";
    private const string TextControlMethod = "prompterTextControlCommand";
    private const string FastForwardMethod = "fastForwardPrompterChapter";
    private const string StateChangeMethod = "prompterAIOperatorModelChange";
    private const string ReadingLineChangedMethod = "prompterReadingLineChanged";
    private const string ProcessingChangeMethod = "prompterAIOperatorScrolling";
    private const string SetMicrophoneMethod = "prompterAIOperatorSetMicrophone";
    public override Method Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // An unknown name, for example "prompterFoo", yields Method.Invalid, so the caller must
        // check for Invalid itself.
        return reader.GetString() switch
        {
            StateMethod => Method.StateReport,
            TextControlMethod => Method.TextControl,
            FastForwardMethod => Method.FastForward,
            StateChangeMethod => Method.StateChange,
            ReadingLineChangedMethod => Method.ReadingLineChange,
            ProcessingChangeMethod => Method.ProcessingChange,
            SetMicrophoneMethod => Method.SetMicrophone,
            _ => Method.Invalid
        };
    }

    public override void Write(Utf8JsonWriter writer, Method value, JsonSerializerOptions options)
    {
        // Incoming-only methods such as StateChange or SetMicrophone reach the throw arm, so
        // writing them with this converter fails.
        string output = value switch 
        {
            Method.TextControl => TextControlMethod,
            Method.FastForward => FastForwardMethod,
            Method.StateReport => StateMethod,
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };

        writer.WriteStringValue(output);
    }
}
