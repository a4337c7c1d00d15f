using VoiceSync.Interface;
using VoiceSync.Logging;
using Microsoft.Extensions.Logging;

namespace VoiceSync.Audio;

/// <summary>
/// Interface class to talk to the audio input service.
/// </summary>
public class AudioInterface : IAudioInterface
{
    private readonly IAudioInputService audioInputService;
    private readonly ILogger<AudioInterface> logger;
    
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="audioInputService">Service to aquire audio inputs and record</param>
    /// <param name="logger">Logger to use</param>
    public AudioInterface(IAudioInputService audioInputService, ILogger<AudioInterface> logger)
    {
        this.audioInputService = audioInputService;
        this.logger = logger;

        Microphone = string.Empty;
        // Gives ChangeMicrophone a source to cancel even before the first recording pass.
        ChangeMicrophoneTokenSource = new CancellationTokenSource();
    }
    
    /// <summary>
    /// Currently used microphone from WebSocket interface
    /// </summary>
    public string Microphone { get; private set; }
    private CancellationTokenSource ChangeMicrophoneTokenSource { get; set; }

    /// <summary>
    /// Command to change the microphone from within the WebSocket interface
    /// </summary>
    /// <param name="microphone">desired microphone to use</param>
    public void ChangeMicrophone(string microphone)
    {
        // The name is set before cancelling, so the restarted pass opens the new microphone.
        Microphone = microphone;
        ChangeMicrophoneTokenSource.Cancel();
    }

    /// <summary>
    /// Get the audio input to record from
    /// </summary>
    /// <returns>Audio input to record from</returns>
    private IAudioInput GetAudioInput()
    {
        // An empty name means the system default device.
        if (string.IsNullOrEmpty(Microphone))
        {
            return audioInputService.GetDefaultAudioInput();
        }

        return audioInputService.GetAudioInputForName(Microphone);
    }

    /// <summary>
    /// Record asynchronously, reimplementation interface of <see cref="IAudioInterface#RecordAsync"/> to ensure processed in TaskPool
    /// </summary>
    /// <param name="sampleCallback">Callback for sampled bytes</param>
    /// <param name="cancellationToken">Token to indicate abortion of task</param>
    /// <returns></returns>
    public Task RecordAsync(Action<float[]> sampleCallback, CancellationToken cancellationToken)
    {
        // Runs on the thread pool because ListenAndWait blocks on a wait handle.
        return Task.Run(async () => await Record(sampleCallback, cancellationToken), cancellationToken);
    }

    /// <summary>
    /// Wait until the audio recording has been stopped and report parsed samples augmented by the samples callback
    /// </summary>
    /// <param name="sampleCallback">Callback for valid samples</param>
    /// <param name="cancellationToken">Token to indicate stopping from outside</param>
    /// <exception cref="OperationCanceledException">We have been cancelled from outside</exception>
    private void ListenAndWait(Action<float[]> sampleCallback, CancellationToken cancellationToken)
    {
        // A new source each pass, because a cancelled source stays cancelled and would end every
        // later wait at once; it is made before the microphone is read, so a change in between
        // cancels this pass.
        ChangeMicrophoneTokenSource = new CancellationTokenSource();
        var audioInput = GetAudioInput();
        // The wait ends on either a microphone change or an outside stop.
        using var cancellationTokenSource 
            = CancellationTokenSource.CreateLinkedTokenSource(ChangeMicrophoneTokenSource.Token, cancellationToken);
        
        // Disposing at method exit stops this recording before the next pass opens a device.
        using var _ = audioInputService.Record(audioInput, sampleCallback, cancellationTokenSource.Token);

        // How to await on cancellation token
        cancellationTokenSource.Token.WaitHandle.WaitOne();
        
        // Logs which of the two tokens ended the wait.
        LogMessages.LogMicrophoneRecordThreadChange(logger, cancellationToken.IsCancellationRequested, 
            ChangeMicrophoneTokenSource.Token.IsCancellationRequested);
    }

    /// <summary>
    /// Calls listen and wait with generic exception handling, to resilient regard microphone changes
    /// </summary>
    /// <param name="sampleCallback">Callback for valid samples</param>
    /// <param name="cancellationToken">Token to indicate stopping from outside</param>
    private async Task TryToListenAndWait(Action<float[]> sampleCallback, CancellationToken cancellationToken)
    {
        try
        {
            // Failures such as an unknown microphone name are logged, and Record retries.
            ListenAndWait(sampleCallback, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            logger.LogInformation("Operation has been cancelled");
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex.Message);
            // Pauses before the retry, and throws if the outer token is already cancelled.
            await Task.Delay(TimeSpan.FromMilliseconds(1), cancellationToken);
        }
    }

    /// <summary>
    /// Main function to record audio stream from the used microphone 
    /// </summary>
    /// <param name="sampleCallback">Callback for valid samples</param>
    /// <param name="cancellationToken">Token to indicate stopping from outside</param>
    public async Task Record(Action<float[]> sampleCallback, CancellationToken cancellationToken)
    {
        // A microphone change ends only one pass; only the outer token ends the loop.
        do
        {
            await TryToListenAndWait(sampleCallback, cancellationToken);
        } while (!cancellationToken.IsCancellationRequested);
    }
}
