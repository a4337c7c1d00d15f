/*
 * Opens a WebSocket to the camera hub and runs the receive loop over it. ConnectToCameraHub tries
 * every port in the configured range at once and keeps the first socket that connected.
 * RunMessageLoop then reads whole text messages from that socket and passes each one to the
 * callback, and SendMessage writes on the same socket. All three share the socket property, so
 * connecting must come before the loop or any send.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using Microsoft.Extensions.Logging;
using VoiceSync.Config;
using VoiceSync.Connection.Exceptions;
using VoiceSync.Interface;
using VoiceSync.Logging;
using WebSocketException = System.Net.WebSockets.WebSocketException;

namespace VoiceSync.Connection;

public class CameraHubConnection(ILogger<CameraHubConnection> logger) : ICameraHubConnection
{
    private ClientWebSocket ClientWebSocket { get; set; } = new ClientWebSocket();

    public async Task ConnectToCameraHub(CancellationToken ct)
    {
        // Offsets run from 0 to range minus 1; with a range of 3, the ports tried are base, base+1
        // and base+2.
        List<int> ports = [..Enumerable.Range(0, VoiceSyncConfig.CameraHubWebSocketPortRange)];
        ConcurrentQueue<ClientWebSocket> clients = [];
        await Parallel.ForEachAsync(ports, ct,
            async (portOffset, cancellationToken) =>
            {
                var port = VoiceSyncConfig.CameraHubWebSocketPort + portOffset;
                Uri uri = new Uri($"{VoiceSyncConfig.CameraHubWebSocketBaseUri}{port}");
                logger.LogConnectingToCameraHub(uri.ToString());
                // Null means this port failed; the reason was already logged inside
                // TryConnectToCameraHub.
                ClientWebSocket? connected = await TryConnectToCameraHub(uri, cancellationToken);
                if (connected != null)
                {
                    clients.Enqueue(connected);
                }
            });

        // Cancellation during the attempts surfaces here as OperationCanceledException, not as the
        // no-connection error below.
        ct.ThrowIfCancellationRequested();

        if (clients.IsEmpty)
        {
            throw new CameraHubConnectionIssueException("Could not connect to camera hub.");
        }

        // Only the first socket is used; any others that connected are disposed.
        ClientWebSocket = clients.First();
        foreach (var unused in clients.Skip(1))
        {
            unused.Dispose();
        }
    }

    /// <summary>
    /// Returns null on any failure. Cancellation is silent, socket errors are logged at trace
    /// level, and anything else is logged at critical level.
    /// </summary>
    private async Task<ClientWebSocket?> TryConnectToCameraHub(Uri uri, CancellationToken ct)
    {
        ClientWebSocket? webSocket;
        try
        {
            webSocket = new ClientWebSocket();
            await webSocket.ConnectAsync(uri, ct);
            logger.LogConnectedToCameraHub(uri.ToString());
        }
        catch (OperationCanceledException)
        {
            webSocket = null;
        }
        catch (WebSocketException e)
        {
            webSocket = null;
            logger.LogTrace(e, e.Message);
        }
        catch (Exception e)
        {
            webSocket = null;
            logger.LogCritical(e, e.Message);
        }

        return webSocket;
    }

    public Task RunMessageLoop(Func<string, Task> callback, Action connectionClosedCallback, CancellationToken ct)
    {
        // Runs the loop on the thread pool. If the token is already cancelled, the task ends as
        // cancelled without running, so the close callback is not invoked.
        return Task.Run(async () => { await MessageLoop(callback, connectionClosedCallback, ct); }, ct);
    }

    private async Task MessageLoop(Func<string, Task> callback, Action connectionClosedCallback, CancellationToken ct)
    {
        var connectionClosed = false;
        // The loop ends on cancellation or on a close frame; the close callback then runs once.
        while (!ct.IsCancellationRequested && !connectionClosed)
        {
            try
            {
                List<byte> bufferFrames = [];
                WebSocketReceiveResult receiveResult;
                // A message can span several frames and reads. Chunks of up to 1024 bytes are
                // appended until EndOfMessage, so a 2500 byte message takes at least three reads.
                do
                {
                    var buffer = new byte[1024];
                    receiveResult = await ClientWebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), ct);
                    // Only the Count bytes actually received are copied, not the whole buffer.
                    bufferFrames.AddRange(buffer.AsSpan(0, receiveResult.Count));
                } while (receiveResult.EndOfMessage == false);

                switch (receiveResult.MessageType)
                {
                    case WebSocketMessageType.Text:
                        byte[] bytes = bufferFrames.ToArray();
                        var receivedMessage = Encoding.UTF8.GetString(bytes);
                        // The callback is awaited before the next read, so messages are handled
                        // one at a time in arrival order.
                        await callback.Invoke(receivedMessage);
                        break;
                    case WebSocketMessageType.Close:
                        connectionClosed = true;
                        logger.LogConnectionClosed();
                        break;
                    case WebSocketMessageType.Binary:
                        logger.LogReceivedBinaryDataFromCameraHub();
                        break;
                }
            }
            catch (WebSocketException e)
            {
                // Only an aborted socket ends the loop; other socket errors are logged and reading
                // is tried again.
                connectionClosed = ClientWebSocket.State == WebSocketState.Aborted;
                logger.LogWebsocketState(ClientWebSocket.State);
                logger.LogError(e, e.Message);
            }
            catch (Exception e)
            {
                // Cancellation of a pending read lands here, and the loop condition then stops the
                // loop.
                logger.LogError(e, e.Message);
            }
        }

        connectionClosedCallback.Invoke();
    }

    public async Task SendMessage(string message, CancellationToken ct)
    {
        logger.LogSendingMessage(message);
        // Sent as a single text frame with end of message set.
        await ClientWebSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, ct);
    }
}
