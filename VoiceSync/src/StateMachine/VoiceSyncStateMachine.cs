/*
 * Drives the speech-following session through idle, loaded and processing states and reports each
 * state to the broker. Idle waits for a load request and hands over to Loading, which loads the
 * transcriber and waits for start or unload requests. Processing records the microphone into a
 * shared rolling buffer, then repeatedly transcribes it, matches it against the visible lines and
 * tells the broker what to scroll or highlight. The methods block their thread on the broker's
 * wait handles, then read ModelState, ProcessingState or FocalLine. Stop requests travel as
 * OperationCanceledException out of ProcessInput and end the processing loop.
 */
using Microsoft.Extensions.Logging;
using VoiceSync.Config;
using VoiceSync.Connection.DTO;
using VoiceSync.DataStructures;
using VoiceSync.Interface;
using VoiceSync.Logging;
using VoiceSync.StateMachine.Extensions;
using VoiceSync.Types;

namespace VoiceSync.StateMachine;

public class VoiceSyncStateMachine : IVoiceSyncStateMachine
{
    private readonly VoiceSyncConfig config;

    public VoiceSyncStateMachine(ICameraHubBroker broker, IAudioInterface audioInterface, VoiceSyncConfig config, ILogger<VoiceSyncStateMachine> logger)
    {
        Broker = broker;
        AudioInterface = audioInterface;
        Logger = logger;
        this.config = config;
        // The buffer holds the last three seconds of audio at the recording rate.
        Buffer = new ConcurrentQueueBuffer<float>(VoiceSyncConfig.DefaultSampleRate * VoiceSyncConfig.DefaultBufferLengthInSeconds, logger);
        Broker.RegisterAudioInterface(audioInterface);
    }
    
    private ConcurrentQueueBuffer<float> Buffer { get; }

    private ICameraHubBroker Broker { get; }
    private IAudioInterface AudioInterface { get; }

    private ILogger<VoiceSyncStateMachine> Logger { get; }

    public async Task Idle(CancellationToken cancellationToken)
    {
        // Either the caller's token or the broker's token ends the wait.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, Broker.CancellationToken);
        try 
        {
            await Broker.SendState(VoiceSyncState.Idle, Device.Cpu);
                
            // Blocks the thread, not just the task, until a model change is requested or
            // cancellation happens. Any change other than Load returns from Idle without loading.
            WaitHandle.WaitAny([Broker.ModelChangeRequested, linkedCts.Token.WaitHandle]);
            linkedCts.Token.ThrowIfCancellationRequested();
            if (Broker.ModelState.Action == State.Load)
            {
                await Loading(linkedCts.Token);                    
            }
        }
        catch (OperationCanceledException e)
        {
            // Cancellation is logged and rethrown so the caller stops; any other exception is only
            // logged, and Idle returns normally.
            LogMessages.LogErrorException(Logger, e);
            throw;
        }
        catch (Exception e)
        {
            LogMessages.LogErrorException(Logger, e);
        }            
    }

    private async Task Loading(CancellationToken cancellationToken)
    {
        await VoiceSyncConfigurator.GetService<IModelDownload>().EnsureIfModelAndEncoderExists();
        // The transcriber is disposed when Loading returns, after Idle has been reported.
        using var transcriber = VoiceSyncConfigurator.GetService<ITranscriber>();
        
        await transcriber.LoadModel();
        
        await Broker.SendState(VoiceSyncState.Ready, Device.Cpu);

        var exit = false;
        while (!exit)
        {
            var handles = new[] { Broker.ModelChangeRequested, Broker.ProcessingStateChangeRequested, cancellationToken.WaitHandle };
            // WaitAny returns the index of the signalled handle, the lowest if several are set,
            // and that index is then compared with each handle's position.
            var idx = WaitHandle.WaitAny(handles);
            cancellationToken.ThrowIfCancellationRequested();
            if (idx == Array.IndexOf(handles, Broker.ModelChangeRequested))
            {
                // got model Unloaded event here and exit state machine loop
                exit = Broker.ModelState.Action == State.Unload;
            } 
            else if (idx == Array.IndexOf(handles, Broker.ProcessingStateChangeRequested))
            {
                // Processing runs to completion here, so model requests are not looked at until it
                // returns.
                if (Broker.ProcessingState.Action == State.Start)
                {
                    await Processing(transcriber, cancellationToken);
                }
            }
        }
            
        await Broker.SendState(VoiceSyncState.Idle, Device.Cpu);
    }

    private async Task Processing(ITranscriber transcriber, CancellationToken cancellationToken)
    {
        LogMessages.LogInitializingAudioService(Logger);
        
        LogMessages.LogQueryingAudioInputDevice(Logger);
        AudioInterface.ChangeMicrophone(Broker.ProcessingState.Microphone);
        
        await Broker.SendState(VoiceSyncState.Processing, Device.Cpu);
        LogMessages.LogClearBuffer(Logger);
        // Clearing drops audio left over from an earlier session before recording starts.
        Buffer.Clear(); 
        
        LogMessages.LogStartRecording(Logger);
        // The recorder has its own token, so recording stops only when the finally block cancels
        // it, not directly on the caller's token.
        using var micTokenSource = new CancellationTokenSource();
        var recordTask = AudioInterface.RecordAsync(floats => Buffer.Add(floats), micTokenSource.Token);

        try
        {
            // Asks for the current lines and waits for the answer, so FocalLine holds data before
            // the first match.
            await Broker.SendCurrentLineRequest();        
            var handles = new[] { Broker.FocalLineChangedRequested, cancellationToken.WaitHandle };
            WaitHandle.WaitAny(handles);
            cancellationToken.ThrowIfCancellationRequested();
        
            var matcher = VoiceSyncConfigurator.GetService<IMatcher>();
        
            var exit = false;
            while (!exit)
            {
                try
                {
                    // Any OperationCanceledException, whether from a Stop request or from
                    // cancellationToken, ends the loop and Ready is still sent. After a cancelled
                    // token, Loading's next wait then throws.
                    await ProcessInput(transcriber, matcher, cancellationToken);                    
                }
                catch (OperationCanceledException)
                {
                    exit = true;
                }
            }
        }
        finally
        {
            // Stops the mic on every way out, also when waiting for the lines is cancelled or a
            // send fails.
            await micTokenSource.CancelAsync();
            await recordTask;
        }
        await Broker.SendState(VoiceSyncState.Ready, Device.Cpu);
    }
    
    private async Task ProcessInput(ITranscriber transcriber, IMatcher matcher, CancellationToken cancellationToken)
    {
        // wait briefly unless Broker requests a cancellation
        const int TimeoutInMs = 50;
        // A 50 ms poll keeps the loop responsive; after a timeout or any action other than Stop,
        // processing goes on.
        var idxCancellation = WaitHandle.WaitAny([Broker.ProcessingStateChangeRequested, cancellationToken.WaitHandle],TimeSpan.FromMilliseconds(TimeoutInMs));                
        cancellationToken.ThrowIfCancellationRequested();
        if (idxCancellation != WaitHandle.WaitTimeout)
        {
            // only Broker processing Stop event is allowed
            if (Broker.ProcessingState.Action == State.Stop)
            {
                throw new OperationCanceledException("Processing Stop requested");       
            }
        }

        
        transcriber.SetLanguageOfText(Broker.FocalLine.VisibleLines);
        var buffer = Buffer.ToBackPaddedArray(17000, 0.0f);
        var transcribed = Transcribe(transcriber, buffer, cancellationToken);

        var result = matcher.MatchInput(transcribed, Broker.FocalLine.VisibleLines);
        if (result.IsMatch)
        {
            LogMessages.LogTokenMatched(Logger, config.UseLineBasedMatching ? "Line" : "Token", result.Value, result.Index,
                result.Score);                    
            // Clearing the buffer keeps speech that has already matched from matching again on the
            // next pass.
            Buffer.Clear();
            // Snapshot of the page taken before the broker answers and compared after the wait to
            // detect a page change.
            var lines = Broker.FocalLine.VisibleLines;
            // Reset before sending, so that the wait below reacts to the broker's reply to this
            // send and not to an earlier signal.
            Broker.FocalLineChangedRequested.Reset();
            if (result.Type == MatchingType.Line)
            {
                // Line matches carry a 1-based line position and are scrolled to; token matches
                // carry a word index and are highlighted.
                await Broker.SendScrollLines(result.Index);
            }
            else
            {
                await Broker.SendHighlightWords(result.Index);
            }
            
            BlockAndThrowIfNoNewData(cancellationToken);
            
            // New visible lines mean the word offset no longer applies, so the matcher starts
            // again from the first word.
            if (!lines.SequenceEqual(Broker.FocalLine.VisibleLines))
            {
                // reset matcher when there is a page up or page down
                matcher.ResetContext();
            }
        }
    }

    /// <summary>
    /// Returns once the focal line is updated. A Stop request or cancellation throws
    /// OperationCanceledException, and other processing actions are ignored.
    /// </summary>
    private void BlockAndThrowIfNoNewData(CancellationToken cancellationToken)
    {
        var hasNewData = false;
        while (!hasNewData)
        {
            var handles = new[] { Broker.FocalLineChangedRequested, Broker.ProcessingStateChangeRequested, cancellationToken.WaitHandle };
            var idx = WaitHandle.WaitAny(handles);
            cancellationToken.ThrowIfCancellationRequested();
            if (idx == Array.IndexOf(handles, Broker.FocalLineChangedRequested)) {
                hasNewData = true;
            }
            else if (idx == Array.IndexOf(handles, Broker.ProcessingStateChangeRequested))
            {
                if (Broker.ProcessingState.Action == State.Stop)
                {
                    throw new OperationCanceledException("Processing Stop requested");       
                }
            }
        }
    }

    private string Transcribe(ITranscriber transcriber, float[] buffer, CancellationToken cancellationToken)
    {
        // Any failure other than cancellation is logged and yields an empty string, so one failed
        // transcription does not end processing.
        var transcribed = string.Empty;
        try
        {
            transcribed = transcriber.Transcribe(buffer, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            LogMessages.LogErrorException(Logger, e);
        }

        return transcribed;
    }
}
