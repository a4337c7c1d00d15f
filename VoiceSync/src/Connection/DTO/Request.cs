using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

/// <summary>
/// Request enum for sending communication from VoiceSync to server.
/// </summary>
[JsonConverter(typeof(RequestConverter))]
public enum Request
{
    /// <summary>
    /// Request for current line selection.
    /// </summary>
    CurrentLine,
    /// <summary>
    /// Request to scroll lines in the text editor.
    /// </summary>
    ScrollLines,
    /// <summary>
    /// Request to receive all chapters.
    /// </summary>
    AllChapters,
    /// <summary>
    /// Request to highlight words.
    /// </summary>
    HighlightWords,
    /// <summary>
    /// Invalid request
    /// </summary>
    Invalid
}
