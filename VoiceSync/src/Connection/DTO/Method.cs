using System.Text.Json.Serialization;

namespace VoiceSync.Connection.DTO;

/// <summary>
/// Method enum for sending communication from VoiceSync to server.
/// </summary> 
[JsonConverter(typeof(MethodConverter))]
public enum Method
{
    /// <summary>
    /// Bidirectional method to update the text of the Editor.
    /// </summary>
    TextControl,
    /// <summary>
    /// Method to send selected line from server to VoiceSync.
    /// </summary>
    FastForward,
    /// <summary>
    /// Bidirectional method to confirm the current state of VoiceSync.
    /// </summary>
    StateReport,
    /// <summary>
    /// Method to switch state in VoiceSync from server side.
    /// </summary>
    StateChange,
    /// <summary>
    /// Method to switch the line from server side.
    /// </summary>
    ReadingLineChange,
    /// <summary>
    /// Method to change the microphone device.
    /// </summary>
    SetMicrophone,
    /// <summary>
    /// Method to change the processing state.
    /// </summary>
    ProcessingChange,
    /// <summary>
    /// Invalid request
    /// </summary>
    Invalid
}
