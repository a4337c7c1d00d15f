using System.Threading;
using System.Threading.Tasks;
using VoiceSync.Connection.DTO;
using VoiceSync.StateMachine;

namespace VoiceSync.Interface;

/// <summary>
/// Interface for camerahub broker to handle events.
/// </summary>
public interface ICameraHubBroker
{
    /// <summary>
    /// Gets the event that signals when the application is connected.
    /// </summary>
    EventWaitHandle ConnectedEvent { get; }

    /// <summary>
    /// Gets the state of the model.
    /// </summary>
    LoadModelDto ModelState { get; }

    /// <summary>
    /// Gets the event that signals when a model change is requested.
    /// </summary>
    EventWaitHandle ModelChangeRequested { get; }

    /// <summary>
    /// Gets the state of the processing.
    /// </summary>
    ProcessingDto ProcessingState { get; }

    /// <summary>
    /// Gets the event that signals when a processing state change is requested.
    /// </summary>
    EventWaitHandle ProcessingStateChangeRequested { get; }

    /// <summary>
    /// Gets the focal line change information.
    /// </summary>
    FocalLineChangedDto FocalLine { get; }

    /// <summary>
    /// Gets the event that signals when a focal line change is requested.
    /// </summary>
    EventWaitHandle FocalLineChangedRequested { get; }

    /// <summary>
    /// Gets the cancellation token for the event loop.
    /// </summary>
    CancellationToken CancellationToken { get; }

    /// <summary>
    /// Starts the event loop to handle incoming events.
    /// </summary>
    /// <returns>The task that represents the event loop.</returns>
    Task<Task> StartEventLoop();

    /// <summary>
    /// Sends the state and device information.
    /// </summary>
    /// <param name="state">The current state of VoiceSync.</param>
    /// <param name="device">The device being used.</param>
    /// <returns>The task that represents the send operation.</returns>
    Task SendState(VoiceSyncState state, Device device);

    /// <summary>
    /// Sends the lines to scroll.
    /// </summary>
    /// <param name="lines">The lines to scroll.</param>
    /// <returns>The task that represents the send operation.</returns>
    Task SendScrollLines(int lines);

    /// <summary>
    /// Sends a request for the current line.
    /// </summary>
    /// <returns>The task that represents the send operation.</returns>
    Task SendCurrentLineRequest();

    /// <summary>
    /// Sends the index of the words to highlight.
    /// </summary>
    /// <param name="index">The index of the words to highlight.</param>
    /// <returns>The task that represents the send operation.</returns>
    Task SendHighlightWords(int index);

    /// <summary>
    /// Registers the audio interface.
    /// </summary>
    /// <param name="audioInterface">The audio interface to register.</param>
    void RegisterAudioInterface(IAudioInterface audioInterface);

    /// <summary>
    /// Registers the VoiceSync interface.
    /// </summary>
    /// <param name="voiceSyncInterface">The VoiceSync interface to register.</param>
    void RegisterVoiceSyncInterface(IVoiceSync voiceSyncInterface);
}
