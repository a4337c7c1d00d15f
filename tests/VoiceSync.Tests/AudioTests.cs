/*
 * Tests the PortAudio input service against the running sound server: recording the default input
 * while speech is played into the "mic" sink, falling back to the default input for an unknown
 * name, and switching devices through AudioInterface. xUnit builds a new instance for each test,
 * so each test gets its own service, built on a default config and a capturing logger, and
 * disposes it afterwards through Dispose. NotedDevices sits between AudioInterface and the service
 * and records which device each recording is opened on, so the device-change test can count the
 * openings.
 */
using VoiceSync.Audio;
using VoiceSync.Config;
using VoiceSync.Interface;
using VoiceSync.PortAudioImpl;
using Xunit;

namespace VoiceSync.Tests;

/// <summary>
/// Records from PulseAudio's null sink "mic", whose monitor is the default source (see .ci/run).
/// </summary>
public class AudioTests : IDisposable
{
    /// <summary>
    /// Its entries are what the fallback test reads to check the messages the service logs.
    /// </summary>
    private readonly ListLogger<PortAudioService> logger = new();
    private readonly PortAudioService service;

    public AudioTests()
    {
        service = new PortAudioService(new VoiceSyncConfig(), logger);
    }

    public void Dispose() => service.Dispose();

    /// <summary>
    /// Passes everything on and notes the device each recording is opened on.
    /// </summary>
    private sealed class NotedDevices(IAudioInputService inner) : IAudioInputService
    {
        public Lines Opened { get; } = new();
        public IEnumerable<IAudioInput> GetAudioInputs() => inner.GetAudioInputs();
        public IAudioInput GetDefaultAudioInput() => inner.GetDefaultAudioInput();
        public IAudioInput GetAudioInputForName(string name) => inner.GetAudioInputForName(name);
        public void Dispose() => inner.Dispose();

        /// <summary>
        /// The device name is noted before the inner call, so an opening that then throws is still
        /// counted.
        /// </summary>
        public IDisposable Record(IAudioInput audioInput, Action<float[]> sampleCallback, CancellationToken cancellationToken)
        {
            Opened.Add(audioInput.DeviceName);
            return inner.Record(audioInput, sampleCallback, cancellationToken);
        }
    }

    [Fact]
    public void The_default_input_records_what_is_played_into_the_microphone()
    {
        var speech = TestEnvironment.SpeechFile("Testing the microphone, one two three.");
        var loudest = 0f;
        var frames = 0;
        using var cancellation = new CancellationTokenSource();

        // Leaving this block disposes the recording right after paplay returns, so only samples
        // delivered during playback are counted.
        using (service.Record(service.GetDefaultAudioInput(), samples =>
               {
                   // The callback may run off the test thread, so the frame count is added with
                   // Interlocked.
                   Interlocked.Add(ref frames, samples.Length);
                   loudest = Math.Max(loudest, samples.Max(Math.Abs));
               }, cancellation.Token))
        {
            TestEnvironment.Run("paplay", "--device=mic", speech);
        }

        // paplay plays in real time, about two seconds of 16 kHz samples.
        Assert.InRange(frames, 16000, 16000 * 10);
        // A peak above 0.05 shows the speech arrived and not just near-silence.
        Assert.True(loudest > 0.05f, $"the loudest sample was {loudest}");
    }

    [Fact]
    public void An_unknown_microphone_falls_back_to_the_default_and_lists_the_inputs()
    {
        var input = service.GetAudioInputForName("No such microphone");

        Assert.Equal(service.GetDefaultAudioInput().DeviceName, input.DeviceName);
        Assert.True(logger.Entries.Contains("Could not find audio input for No such microphone"));
        // The list of inputs is logged one per entry, each indented by a tab, and "pulse" is one
        // of them.
        Assert.True(logger.Entries.Contains("\tpulse"));
        Assert.True(logger.Entries.Contains($"Using default audio input: for {input.DeviceName}"));
    }

    [Fact]
    public async Task A_microphone_change_restarts_the_recording_on_the_named_device()
    {
        // Wrapping the service lets the test see each device AudioInterface opens a recording on.
        var devices = new NotedDevices(service);
        var audio = new AudioInterface(devices, new ListLogger<AudioInterface>());
        var recorded = new Lines();
        using var stop = new CancellationTokenSource();

        // Each callback records its buffer length as one line, so the line count tracks how many
        // buffers have arrived.
        var recording = audio.RecordAsync(samples => recorded.Add(samples.Length.ToString()), stop.Token);
        recorded.WaitFor("", seconds: 10);
        audio.ChangeMicrophone("pulse");
        devices.Opened.WaitFor("pulse", seconds: 10);
        // Counting on from this point requires further buffers after the change, so recording must
        // really have resumed on the new device.
        var before = recorded.Count;
        recorded.WaitFor("", from: before + 5, seconds: 10);
        // The recording task is awaited after cancelling so all openings are done before they are
        // counted.
        await stop.CancelAsync();
        await recording;

        // First the default input, then the named one.
        Assert.Equal(2, devices.Opened.Count);
        // One opening of each device shows the change restarted the recording exactly once.
        Assert.Equal(1, devices.Opened.CountOf(service.GetDefaultAudioInput().DeviceName));
        Assert.Equal(1, devices.Opened.CountOf("pulse"));
    }
}
