using System.Text.Json.Serialization;

namespace VoiceSync.StateMachine;

/// <summary>
/// State enum for the state machine
/// </summary>
[JsonConverter(typeof(VoiceSyncConverter))]
public enum VoiceSyncState
{
    /// <summary>
    /// Initial state for the VoiceSync after the startup of the application
    /// </summary>
    Init,
    /// <summary>
    /// State when the application is idle, most of the time connected to the WebServer
    /// </summary>
    Idle,
    /// <summary>
    /// Ready state is not yet used, and will be the state after the model has been started up after the Load Event is sent
    /// </summary>
    Ready,
    /// <summary>
    /// Processing state for the main functionality based on speech recognition
    /// </summary>
    Processing,
    /// <summary>
    /// Invalid, the default enum value for not set fields
    /// </summary>
    Invalid = -1
}
