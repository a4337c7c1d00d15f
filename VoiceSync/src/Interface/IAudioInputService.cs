using System;
using System.Collections.Generic;
using System.Threading;
using VoiceSync.Audio;

namespace VoiceSync.Interface;

/// <summary>
/// Audio Input information, to get index of selected audio device
/// </summary>
public interface IAudioInput
{
    /// <summary>
    /// Device index of the audio device, necessary to record from the selected audio device.
    /// </summary>
    int DeviceIndex { get; }
    /// <summary>
    /// Device name of the selected audio device.
    /// </summary>
    string DeviceName { get; }
}

/// <summary>
/// Interface to provide abstraction of audio input from libraries
/// </summary>
public interface IAudioInputService : IDisposable
{
    /// <summary>
    /// Returns the available audio device at the current system
    /// </summary>
    /// <returns>List of AudioInputs</returns>
    IEnumerable<IAudioInput> GetAudioInputs();
    
    /// <summary>
    /// Returns the system default audio device
    /// </summary>
    /// <returns>AudioInput device of the default system audio device</returns>
    IAudioInput GetDefaultAudioInput();
    
    /// <summary>
    /// Returns the AudioInput that matches to the given parameter
    /// </summary>
    /// <param name="microphoneName">Device name to get the AudioInput from</param>
    /// <returns>First AudioInput matching the given device name</returns>
    IAudioInput GetAudioInputForName(string microphoneName);


    /// <summary>
    /// Record the AudioInput stream and aquire samples by the given sampleCallback action
    /// </summary>
    /// <param name="audioInput">AudioInput to record from</param>
    /// <param name="sampleCallback">Sample callback, to control byte processing</param>
    /// <param name="cancellationToken">Cancellationtoken to abort recording</param>
    /// <returns>IDisposable to record the stream, call Dispose to stop recording</returns>
    IDisposable Record(IAudioInput audioInput, Action<float[]> sampleCallback, CancellationToken cancellationToken);
}
