/*
 * Drives CameraHubBroker through a connection that hands the broker's message and close callbacks
 * back to the test, so JSON-RPC messages can be pushed in and the messages it sends read back.
 * Each test builds a new broker and runs StartEventLoop to completion in the constructor, which is
 * what stores those callbacks. Receive wraps a method and its params into a JSON-RPC 2.0 message;
 * the tests then check that each recognised method sets its state and signals its wait handle,
 * that unknown or malformed input leaves the state alone, that sent messages carry ids counting up
 * from one, and that a closed connection cancels the broker's token.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging.Abstractions;
using VoiceSync.Audio;
using VoiceSync.Connection;
using VoiceSync.Connection.DTO;
using VoiceSync.Interface;
using VoiceSync.StateMachine;
using Xunit;

namespace VoiceSync.Tests;

public class BrokerTests
{
    /// <summary>
    /// The websocket side, handing the broker's callbacks to the test.
    /// </summary>
    private sealed class HubConnection : ICameraHubConnection
    {
        /// <summary>
        /// No-op defaults until RunMessageLoop stores the broker's callbacks; a message received
        /// before that reaches nothing.
        /// </summary>
        public Func<string, Task> Receive { get; private set; } = _ => Task.CompletedTask;
        public Action Close { get; private set; } = () => { };
        public List<string> Sent { get; } = [];

        public Task ConnectToCameraHub(CancellationToken ct) => Task.CompletedTask;

        /// <summary>
        /// Returning at once lets StartEventLoop complete; messages then arrive only when a test
        /// calls Receive.
        /// </summary>
        public Task RunMessageLoop(Func<string, Task> callback, Action connectionClosedCallback, CancellationToken ct)
        {
            Receive = callback;
            Close = connectionClosedCallback;
            return Task.CompletedTask;
        }

        public Task SendMessage(string message, CancellationToken ct)
        {
            Sent.Add(message);
            return Task.CompletedTask;
        }
    }

    private readonly HubConnection hub = new();
    private readonly CameraHubBroker broker;

    public BrokerTests()
    {
        broker = new CameraHubBroker(hub, NullLogger<CameraHubBroker>.Instance);
        // Blocking here makes sure the callbacks are stored before any test sends a message.
        broker.StartEventLoop().Wait();
    }

    /// <summary>
    /// For example, Receive("m", "{}") passes {"jsonrpc":"2.0","method":"m","params":{}} to the
    /// broker.
    /// </summary>
    private Task Receive(string method, string parameters) =>
        hub.Receive($$"""{"jsonrpc":"2.0","method":"{{method}}","params":{{parameters}}}""");

    [Fact]
    public async Task A_model_change_sets_the_model_state_and_signals_it()
    {
        await Receive("prompterAIOperatorModelChange", """{"action":"Load","device":"Cpu","model":"base"}""");

        Assert.Equal(new LoadModelDto(State.Load, Device.Cpu, "base"), broker.ModelState);
        Assert.True(broker.ModelChangeRequested.WaitOne(0));
        // WaitOne(0) only tests the signal without waiting; the processing handle stays unset, so
        // only the event for this method fired.
        Assert.False(broker.ProcessingStateChangeRequested.WaitOne(0));
    }

    [Fact]
    public async Task A_scrolling_change_sets_the_processing_state_and_signals_it()
    {
        await Receive("prompterAIOperatorScrolling", """{"action":"Start","microphone":"pulse"}""");

        Assert.Equal(new ProcessingDto(State.Start, "pulse"), broker.ProcessingState);
        Assert.True(broker.ProcessingStateChangeRequested.WaitOne(0));
    }

    [Fact]
    public async Task A_focal_line_change_sets_the_visible_lines_and_signals_them()
    {
        await Receive("prompterReadingLineChanged", """{"responseType":"FocalLine","payload":{"visibleLines":["one","two"]}}""");

        Assert.Equal(["one", "two"], broker.FocalLine.VisibleLines);
        Assert.True(broker.FocalLineChangedRequested.WaitOne(0));
    }

    [Fact]
    public async Task A_microphone_change_reaches_the_audio_interfaces()
    {
        var audioInterface = new AudioInterface(null!, NullLogger<AudioInterface>.Instance);
        // The broker passes microphone changes on to each registered interface; only its
        // Microphone value is checked.
        broker.RegisterAudioInterface(audioInterface);

        await Receive("prompterAIOperatorSetMicrophone", """{"value":{"microphone":"pulse"}}""");

        Assert.Equal("pulse", audioInterface.Microphone);
    }

    [Fact]
    public async Task Unknown_and_malformed_messages_are_ignored()
    {
        await Receive("prompterSomethingElse", """{"action":"Load","device":"Cpu","model":"base"}""");
        // "Jump" is not a state, so these params do not parse.
        await Receive("prompterAIOperatorModelChange", """{"action":"Jump"}""");
        await hub.Receive("not json");

        Assert.Null(broker.ModelState);
        Assert.False(broker.ModelChangeRequested.WaitOne(0));
    }

    [Fact]
    public async Task Each_message_sent_has_its_method_value_and_a_new_id()
    {
        // The broker is new for each test, so these four calls get ids 1 to 4 in call order.
        await broker.SendState(VoiceSyncState.Ready, Device.Cpu);
        await broker.SendCurrentLineRequest();
        await broker.SendScrollLines(3);
        await broker.SendHighlightWords(7);

        string[] expected =
        [
            """{"id":1,"jsonrpc":"2.0","method":"prompterAIOperatorReady","params":{"value":{"state":"Ready","deviceType":"Cpu"}}}""",
            """{"id":2,"jsonrpc":"2.0","method":"prompterTextControlCommand","params":{"value":{"textControlCommand":"CurrentLine","payload":null}}}""",
            """{"id":3,"jsonrpc":"2.0","method":"prompterTextControlCommand","params":{"value":{"textControlCommand":"ScrollLines","payload":3}}}""",
            """{"id":4,"jsonrpc":"2.0","method":"prompterTextControlCommand","params":{"value":{"textControlCommand":"HighlightWords","payload":7}}}""",
        ];
        // Zip stops at the shorter list, so the count is checked first.
        Assert.Equal(expected.Length, hub.Sent.Count);
        foreach (var (want, sent) in expected.Zip(hub.Sent))
        {
            // Both sides are parsed before comparing, so formatting differences do not count; the
            // sent text is the failure message.
            Assert.True(JsonNode.DeepEquals(JsonNode.Parse(want), JsonNode.Parse(sent)), sent);
        }
    }

    [Fact]
    public void A_closed_connection_cancels_the_broker_token()
    {
        Assert.True(broker.ConnectedEvent.WaitOne(0));
        Assert.False(broker.CancellationToken.IsCancellationRequested);

        // Calling the stored close callback is how the connection's end reaches the broker.
        hub.Close();

        Assert.True(broker.CancellationToken.IsCancellationRequested);
        Assert.False(broker.ConnectedEvent.WaitOne(0));
    }
}
