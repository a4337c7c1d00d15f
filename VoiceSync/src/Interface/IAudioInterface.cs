using System;
using System.Threading;
using System.Threading.Tasks;

namespace VoiceSync.Interface;

/// <summary>
/// Interface class to talk to the audio input service.
/// </summary>
public interface IAudioInterface
{
    /// <summary>
    /// Currently used microphone.
    /// </summary>
    string Microphone { get; }
    
    /// <summary>
    /// Command to change the microphone.
    /// </summary>
    /// <param name="microphone">Name of microphone to change to</param>
    public void ChangeMicrophone(string microphone);
    
    /// <summary>
    /// Records audio asynchronously.
    /// </summary>
    /// <param name="sampleCallback">Callback for sampled bytes</param>
    /// <param name="cancellationToken">Token to indicate abortion of task</param>
    /// <returns></returns>
    Task RecordAsync(Action<float[]> sampleCallback, CancellationToken cancellationToken);
    
    /// <summary>
    /// Main function to record audio stream from the used microphone.
    /// </summary>
    /// <param name="sampleCallback">Callback for valid samples</param>
    /// <param name="cancellationToken">Token to indicate stopping from outside</param>
    Task Record(Action<float[]> sampleCallback, CancellationToken cancellationToken);
}
