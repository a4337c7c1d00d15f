using System;
using System.Threading;
using System.Threading.Tasks;

namespace VoiceSync.Interface;

/// <summary>
/// Interface to abstract communication with camerahub as a websocket
/// </summary>
public interface ICameraHubConnection
{
    /// <summary>
    /// Connect with camerahub
    /// </summary>
    /// <param name="ct">CancellationToken to terminate webclient</param>
    /// <returns></returns>
    Task ConnectToCameraHub(CancellationToken ct);
    
    /// <summary>
    /// Run server message loop to handle incoming messages, 
    /// callback to process messages and callback on closing to relay information to state machine
    /// </summary>
    /// <param name="callback">Callback to process socket messages</param>
    /// <param name="connectionClosedCallback">Callback to notify the class of dead connection</param>
    /// <param name="ct">CancellationToken to terminate server</param>
    /// <returns></returns>
    Task RunMessageLoop(Func<string, Task> callback, Action connectionClosedCallback, CancellationToken ct);

    /// <summary>
    /// Generic send message function, to push messages to the server
    /// </summary>
    /// <param name="message">Message to send to the server</param>
    /// <param name="ct">CancellationToken to terminate message transfer</param>
    /// <returns>Task to await</returns>
    Task SendMessage(string message, CancellationToken ct);
}
