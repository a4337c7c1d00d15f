/*
 * Lists PortAudio input devices and records mono float samples from one of them. PortAudioService
 * initializes the native library when constructed and terminates it when disposed or finalized;
 * streams it opens depend on that library staying initialized. PortAudioDevice carries the device
 * index and latency that Record needs to open a stream. Record returns a PortAudioStream that is
 * already running, and samples reach the caller's callback on PortAudio's callback thread until
 * the token is cancelled or the stream is disposed.
 */
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Logging;
using PortAudioSharp;
using VoiceSync.Config;
using VoiceSync.Interface;
using VoiceSync.Logging;
using Stream = PortAudioSharp.Stream;

namespace VoiceSync.PortAudioImpl;

/// <summary>
/// Holds the PortAudio device index, display name and suggested input latency; Record accepts only
/// this implementation.
/// </summary>
public class PortAudioDevice(int deviceIndex, string deviceName, double latency) : IAudioInput
{
    public int DeviceIndex { get; } = deviceIndex;
    public string DeviceName { get; } = deviceName;
    public double Latency { get; } = latency;
}

public class PortAudioService : IAudioInputService, IDisposable
{
    private VoiceSyncConfig VoiceSyncConfig { get; }
    private ILogger Logger { get; }
    
    public PortAudioService(VoiceSyncConfig config, ILogger<PortAudioService> logger)
    {
        VoiceSyncConfig = config;
        Logger = logger;
        
        PortAudio.Initialize();       
    }

    ~PortAudioService()
    {
        Dispose(false);
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// The disposing flag is not used, so Dispose and the finalizer both terminate PortAudio;
    /// SuppressFinalize in Dispose keeps the finalizer from doing it a second time.
    /// </summary>
    private void Dispose(bool disposing)
    {
        PortAudio.Terminate();
    }
    
    /// <summary>
    /// Lazily yields only devices with at least one input channel; the loop index is the PortAudio
    /// device index used later to open streams.
    /// </summary>
    public IEnumerable<IAudioInput> GetAudioInputs() 
    {
        var count = PortAudio.DeviceCount;
        for (var i = 0; i < count; i++)
        {
            var audioDevice = PortAudio.GetDeviceInfo(i);
            if (audioDevice.maxInputChannels > 0)
                yield return CreatePortAudioDevice(i, audioDevice);
        }
    }
    
    public IAudioInput GetDefaultAudioInput()
    {
        var defaultInputIndex = PortAudio.DefaultInputDevice;
        
        var audioDevice = PortAudio.GetDeviceInfo(defaultInputIndex);
        return CreatePortAudioDevice(defaultInputIndex, audioDevice);
    }
    
    private PortAudioDevice CreatePortAudioDevice(int index, DeviceInfo deviceInfo)
    {
        // The device's default low input latency becomes the suggested latency when a stream is
        // opened.
        return new PortAudioDevice(index, deviceInfo.name, deviceInfo.defaultLowInputLatency);
    }
    
    public IAudioInput GetAudioInputForName(string microphoneName)
    {
        var audioInputs = GetAudioInputs().ToList();
        // Names are compared exactly and case-sensitively. When nothing matches, the default input
        // is used and the available names are logged.
        var audioInput = audioInputs.FirstOrDefault(dev => dev.DeviceName == microphoneName);
        if (audioInput != null) return audioInput;
        
        audioInput = GetDefaultAudioInput();
        var sb = new StringBuilder();
        sb.AppendLine("Following Audio inputs are available:");
        sb.AppendLine("=====================================");        
        foreach (var device in audioInputs)
        {
            sb.AppendLine($"\t{device.DeviceName}");
        }
        sb.AppendLine("=====================================");        
        
        LogMessages.LogMissingMicrophoneName(Logger, microphoneName);
        LogMessages.LogFoundMicrophoneNames(Logger, sb.ToString());
        LogMessages.LogUsingDefaultMicrophone(Logger, audioInput.DeviceName);
        return audioInput;
    }

    public IDisposable Record(IAudioInput audioInput, Action<float[]> sampleCallback, CancellationToken ct)
    {
        if (audioInput is not PortAudioDevice portAudioDevice)
        {
            throw new ArgumentException("AudioInput must be PortAudioDevice");
        }
        
        // One channel of 32-bit floats, so each frame is exactly one sample.
        var inputParams = new StreamParameters
        {
            device = portAudioDevice.DeviceIndex,
            channelCount = 1,
            sampleFormat = SampleFormat.Float32,
            suggestedLatency = portAudioDevice.Latency,
            hostApiSpecificStreamInfo = IntPtr.Zero
        };
        
        // A frames-per-buffer of 0 lets PortAudio pick the buffer size per callback, so array
        // lengths can vary. The null output parameters make this an input-only stream.
        var stream = new Stream(inputParams, null, VoiceSyncConfig.DefaultSampleRate, 0, StreamFlags.ClipOff,
            (IntPtr input, IntPtr output, uint frameCount, ref StreamCallbackTimeInfo timeInfo, StreamCallbackFlags statusFlags, IntPtr userData) =>
            {
                // A new array per callback gives the caller its own copy of the native buffer,
                // which is only valid during the callback.
                var samples = new float[frameCount];
                Marshal.Copy(input, samples, 0, (int)frameCount);
                sampleCallback(samples);
                // The current block is still delivered before Abort is returned once cancellation
                // is requested.
                return ct.IsCancellationRequested ? StreamCallbackResult.Abort : StreamCallbackResult.Continue;
            }, IntPtr.Zero);

        // The wrapper starts the stream, and the caller owns it and must dispose it to stop
        // recording.
        return new PortAudioStream(stream);
    }
}

public class PortAudioStream : IDisposable
{
    public PortAudioStream(Stream stream)
    {
        Stream = stream;
        Stream.Start();
    }

    private Stream Stream { get; }

    ~PortAudioStream()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Stops and then disposes the stream; the finalizer also reaches this if Dispose is not
    /// called.
    /// </summary>
    private void Dispose(bool disposing)
    {
        Stream.Stop();
        Stream.Dispose();
    }
}
