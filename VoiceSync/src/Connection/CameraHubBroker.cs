/*
 * Links the app to the camera hub. It opens the connection, runs the receive loop, sends numbered
 * JSON requests and turns incoming messages into state. StartEventLoop must run first: it sets
 * ConnectedEvent and starts the loop, with ProcessMessage as the message handler and
 * OnConnectionClosed as the close hook. Each incoming message is parsed as an envelope and
 * dispatched by method; the result is stored in a public property and the matching wait handle is
 * set, so a waiting thread can read the new value. Every send and the loop share one cancellation
 * token, which a closed connection cancels.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using VoiceSync.Connection.DTO;
using VoiceSync.Connection.Exceptions;
using VoiceSync.Interface;
using VoiceSync.Logging;
using VoiceSync.StateMachine;

namespace VoiceSync.Connection;

public class CameraHubBroker : ICameraHubBroker
{
    private readonly ICameraHubConnection connection;
    private readonly ILogger<CameraHubBroker> logger;

    /// <summary>
    /// Backing value for MessageCounter; it starts at zero, so the first message id is 1 and the
    /// next is 2.
    /// </summary>
    private int _messageCounter;

    public CameraHubBroker(ICameraHubConnection connection, ILogger<CameraHubBroker> logger)
    {
        this.connection = connection;
        this.logger = logger;
        AudioInterfaces = [];
        VoiceSyncInterfaces = [];
        // Typed serializer metadata passed to every Serialize and Deserialize call in this class.
        Context = new VoiceSyncJsonContext();
        // Manual reset: it stays set for all waiters until OnConnectionClosed resets it.
        ConnectedEvent = new ManualResetEvent(false);
        // These three handles are auto reset: one Set releases a single waiter. Several Sets
        // before a wait collapse into one signal, so the waiter reads only the latest stored
        // value.
        ModelChangeRequested = new AutoResetEvent(false);
        ProcessingStateChangeRequested = new AutoResetEvent(false);
        FocalLineChangedRequested = new AutoResetEvent(false);
        CancellationTokenSource = new CancellationTokenSource();
    }

    private HashSet<IAudioInterface> AudioInterfaces { get; }

    private HashSet<IVoiceSync> VoiceSyncInterfaces { get; }

    private VoiceSyncJsonContext Context { get; }

    /// <summary>
    /// Each read advances the counter, so every outgoing message gets a new id; the value is
    /// returned while the lock is held.
    /// </summary>
    private int MessageCounter
    {
        get
        {
            lock (this)
            {
                _messageCounter++;
                return _messageCounter;
            }
        }
    }

    public EventWaitHandle ConnectedEvent { get; private set; }

    public LoadModelDto ModelState { get; private set; }

    public EventWaitHandle ModelChangeRequested { get; }

    public ProcessingDto ProcessingState { get; private set; }

    public EventWaitHandle ProcessingStateChangeRequested { get; }

    public FocalLineChangedDto FocalLine { get; private set; }

    public EventWaitHandle FocalLineChangedRequested { get; }

    private CancellationTokenSource CancellationTokenSource { get; set; }

    public CancellationToken CancellationToken => CancellationTokenSource.Token;

    /// <summary>
    /// A new token source is made on each start, so a restart after a close does not begin already
    /// cancelled. The outer task completes once connected; the inner task it returns is the running
    /// loop, which ends when the connection closes.
    /// </summary>
    public async Task<Task> StartEventLoop()
    {
        CancellationTokenSource = new CancellationTokenSource();

        await connection.ConnectToCameraHub(CancellationTokenSource.Token);
        // Set only after ConnectToCameraHub returns; if that call throws, the event stays unset.
        ConnectedEvent.Set();
        return connection.RunMessageLoop(ProcessMessage, OnConnectionClosed, CancellationTokenSource.Token);
    }

    /// <summary>
    /// Called by the loop when it exits. Cancelling the shared token also cancels any send still in
    /// flight that uses it.
    /// </summary>
    private void OnConnectionClosed()
    {
        logger.LogConnectionClosed();

        ConnectedEvent.Reset();
        CancellationTokenSource.Cancel();
    }

    public async Task SendState(VoiceSyncState state, Device device)
    {
        logger.LogSendingStateToCameraHub(state);
        StateReportDto stateReportDto = new(MessageCounter, state, device);
        await connection.SendMessage(JsonSerializer.Serialize(stateReportDto, Context.StateReportDto), CancellationTokenSource.Token);
    }

    public async Task SendScrollLines(int lines)
    {
        logger.LogSendingLinesToCameraHub(lines);
        ScrollLinesRequestDto dto = new(MessageCounter, lines);
        await connection.SendMessage(JsonSerializer.Serialize(dto, Context.ScrollLinesRequestDto), CancellationTokenSource.Token);
    }

    /// <summary>
    /// Failures never escape to the loop. A null or Invalid envelope becomes a ParseException
    /// logged at Information level, and any other error is logged as an error, so the next message
    /// is still read.
    /// </summary>
    private async Task ProcessMessage(string message)
    {
        try
        {
            var incomingBaseDto = JsonSerializer.Deserialize<IncomingBaseDto>(message, Context.IncomingBaseDto)
                                  ?? throw new ParseException(message);

            if (incomingBaseDto.Method is Method.Invalid)
            {
                throw new ParseException(message);
            }

            await TryProcessDto(incomingBaseDto, message);
        }
        catch (ParseException e)
        {
            logger.LogInformation(e.Message);
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
        }
    }

    /// <summary>
    /// Logs the raw message text beside the exception, so a failure in one handler can be traced
    /// back to its input.
    /// </summary>
    private async Task TryProcessDto(IncomingBaseDto incomingBaseDto, string message)
    {
        try
        {
            await ProcessDto(incomingBaseDto);
        }
        catch (Exception e)
        {
            logger.LogError(message);
            logger.LogError(e, e.Message);
        }
    }

    /// <summary>
    /// Each state case stores the parsed value before setting its wait handle, so a woken waiter
    /// reads the new value. A Params payload that parses to null throws ArgumentNullException,
    /// which TryProcessDto logs.
    /// </summary>
    private Task ProcessDto(IncomingBaseDto incomingBaseDto)
    {
        switch (incomingBaseDto.Method)
        {
            case Method.StateChange:
                LoadModelDto loadModelDto = JsonSerializer.Deserialize(incomingBaseDto.Params, Context.LoadModelDto)
                                            ?? throw new ArgumentNullException();
                ModelState = loadModelDto;
                ModelChangeRequested.Set();

                break;
            case Method.ReadingLineChange:
                ReadingLineChangedDto readingLineChangedDto = JsonSerializer.Deserialize(incomingBaseDto.Params, Context.ReadingLineChangedDto)
                                                              ?? throw new ArgumentNullException();
                // Only focal line replies are stored and signalled; other response types are
                // parsed and then dropped.
                if (readingLineChangedDto.ResponseType == ResponseType.FocalLine)
                {
                    FocalLineChangedDto? focalLine = JsonSerializer.Deserialize(readingLineChangedDto.Payload, Context.FocalLineChangedDto);
                    FocalLine = focalLine;
                    FocalLineChangedRequested.Set();
                }

                break;
            case Method.ProcessingChange:
                ProcessingDto processingDto = JsonSerializer.Deserialize(incomingBaseDto.Params, Context.ProcessingDto)
                                              ?? throw new ArgumentNullException();
                ProcessingState = processingDto;
                ProcessingStateChangeRequested.Set();

                break;
            case Method.SetMicrophone:
                SetMicrophoneDto setMicrophoneDto = JsonSerializer.Deserialize(incomingBaseDto.Params, Context.SetMicrophoneDto)
                    ?? throw new ArgumentNullException();
                // The microphone change goes to every registered audio interface; with none
                // registered, it has no effect.
                foreach (IAudioInterface audioInterface in AudioInterfaces)
                {
                    audioInterface.ChangeMicrophone(setMicrophoneDto.Value.Microphone);
                }

                break;
            // These methods are accepted but not handled here; any method not listed throws
            // ArgumentOutOfRangeException.
            case Method.TextControl:
            case Method.FastForward:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return Task.CompletedTask;
    }

    public async Task SendCurrentLineRequest()
    {
        logger.LogSendingCurrentLineRequestToCameraHub();
        CurrentLineRequestDto requestDto = new(MessageCounter);
        await connection.SendMessage(JsonSerializer.Serialize(requestDto, Context.CurrentLineRequestDto), CancellationTokenSource.Token);
    }

    public async Task SendHighlightWords(int index)
    {
        logger.LogSendingHighlightWordsToCameraHub(index);
        HighlightWordsRequestDto requestDto = new(MessageCounter, index);
        await connection.SendMessage(JsonSerializer.Serialize(requestDto, Context.HighlightWordsRequestDto), CancellationTokenSource.Token);
    }

    /// <summary>
    /// The sets are HashSets, so registering the same instance twice keeps one entry.
    /// </summary>
    public void RegisterAudioInterface(IAudioInterface audioInterface)
    {
        AudioInterfaces.Add(audioInterface);
    }

    public void RegisterVoiceSyncInterface(IVoiceSync voiceSyncInterface)
    {
        VoiceSyncInterfaces.Add(voiceSyncInterface);
    }
}
