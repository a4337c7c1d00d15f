using Microsoft.Extensions.Logging;
using VoiceSync.Connection.Exceptions;
using VoiceSync.Interface;
using VoiceSync.Logging;

namespace VoiceSync;

/// <summary>
/// Keeps VoiceSync connected to the camera hub and runs the state machine while it is, until
/// Ctrl+C.
/// </summary>
public class VoiceSync(ICameraHubBroker broker, IVoiceSyncStateMachine stateMachine, ILogger<VoiceSync> logger) : IVoiceSync
{
    /// <summary>
    /// The pause before connecting again after the hub could not be reached.
    /// </summary>
    private static readonly TimeSpan ReconnectPause = TimeSpan.FromSeconds(2);

    public async Task Exec()
    {
        using var shutdown = new CancellationTokenSource();
        ConsoleCancelEventHandler onCancel = (_, args) =>
        {
            // The process is not killed; the loops end and Exec returns.
            args.Cancel = true;
            shutdown.Cancel();
        };
        Console.CancelKeyPress += onCancel;
        broker.RegisterVoiceSyncInterface(this);
        try
        {
            while (!shutdown.IsCancellationRequested)
            {
                try
                {
                    await broker.StartEventLoop();
                    // The broker's token is cancelled when the hub closes the connection.
                    while (!broker.CancellationToken.IsCancellationRequested)
                    {
                        try
                        {
                            await stateMachine.Idle(shutdown.Token);
                        }
                        catch (OperationCanceledException) when (!shutdown.IsCancellationRequested)
                        {
                            // The state machine was cancelled by the closed connection, or by a
                            // stopped part of its own; the loop condition tells which.
                        }
                    }
                    logger.LogConnectionHasBeenClosed();
                }
                catch (CameraHubConnectionIssueException)
                {
                    logger.LogCameraHubConnectionIssue();
                    await Task.Delay(ReconnectPause, shutdown.Token);
                }
            }
        }
        catch (OperationCanceledException) when (shutdown.IsCancellationRequested)
        {
        }
        finally
        {
            Console.CancelKeyPress -= onCancel;
        }

        logger.LogShutdownRequested();
    }
}
