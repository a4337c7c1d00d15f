// Stand-in for the camera hub (see Program.cs): the websocket server and the teleprompter's state.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CameraHub;

/// <summary>
/// Serves one VoiceSync connection at a time and keeps the focal line of the script.
/// </summary>
public class Hub(IList<string> script, Action<string> print, int visibleLineCount = 5)
{
    private readonly SemaphoreSlim sendLock = new(1, 1);
    private HttpListener? listener;
    private WebSocket? socket;

    /// <summary>
    /// The index of the script line on top.
    /// </summary>
    public int FocalLine { get; private set; }

    private IList<string> VisibleLines => script.Skip(FocalLine).Take(visibleLineCount).ToList();

    public void Start(int port)
    {
        listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(() => Accept(listener));
    }

    /// <summary>
    /// Goes away as the host program would when it quits: no close handshake.
    /// </summary>
    public void Stop()
    {
        listener?.Close();
        socket?.Abort();
        socket = null;
    }

    /// <summary>
    /// One typed command: load, unload, start [microphone], stop or mic NAME.
    /// </summary>
    public Task Command(string command)
    {
        var words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var argument = words.Length > 1 ? words[1] : string.Empty;
        switch (words.FirstOrDefault())
        {
            case "load":
            case "unload":
                return Send("prompterAIOperatorModelChange",
                    new JsonObject { ["action"] = words[0] == "load" ? "Load" : "Unload", ["device"] = "Cpu", ["model"] = "base" });
            case "start":
            case "stop":
                return Send("prompterAIOperatorScrolling",
                    new JsonObject { ["action"] = words[0] == "start" ? "Start" : "Stop", ["microphone"] = argument });
            case "mic":
                return Send("prompterAIOperatorSetMicrophone",
                    new JsonObject { ["value"] = new JsonObject { ["microphone"] = argument } });
            case null:
                return Task.CompletedTask;
            default:
                print($"unknown command: {command}");
                return Task.CompletedTask;
        }
    }

    private async Task Accept(HttpListener httpListener)
    {
        while (httpListener.IsListening)
        {
            try
            {
                var context = await httpListener.GetContextAsync();
                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }

                var webSocket = (await context.AcceptWebSocketAsync(null)).WebSocket;
                socket = webSocket;
                print("VoiceSync connected");
                _ = Task.Run(() => Receive(webSocket));
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
            {
                return;
            }
        }
    }

    private async Task Receive(WebSocket webSocket)
    {
        var buffer = new byte[4096];
        try
        {
            while (webSocket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await webSocket.ReceiveAsync(buffer, CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                await Answer(Encoding.UTF8.GetString(message.ToArray()));
            }
        }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException or OperationCanceledException)
        {
        }
        print("VoiceSync disconnected");
    }

    /// <summary>
    /// Prints what VoiceSync sent and answers each text control command with the visible lines,
    /// which the state machine waits for.
    /// </summary>
    private async Task Answer(string text)
    {
        print($"<- {text}");
        var message = JsonNode.Parse(text);
        var value = message?["params"]?["value"];
        switch ((string?)message?["method"])
        {
            case "prompterAIOperatorReady":
                print($"VoiceSync state: {value?["state"]}");
                return;
            case "prompterTextControlCommand":
                var payload = value?["payload"]?.GetValue<int>() ?? 0;
                switch ((string?)value?["textControlCommand"])
                {
                    case "ScrollLines":
                        FocalLine = Math.Clamp(FocalLine + payload, 0, Math.Max(0, script.Count - 1));
                        print($"line on top: {script.ElementAtOrDefault(FocalLine)}");
                        break;
                    case "HighlightWords":
                        var words = Regex.Matches(string.Join(" ", VisibleLines.Take(2)), @"[^\p{P}\p{S}\s]+")
                            .Select(word => word.Value).Take(payload + 1);
                        print($"highlighted: {string.Join(" ", words)}");
                        break;
                }
                await SendVisibleLines();
                return;
        }
    }

    private Task SendVisibleLines() =>
        Send("prompterReadingLineChanged", new JsonObject
        {
            ["responseType"] = "FocalLine",
            ["payload"] = new JsonObject { ["visibleLines"] = new JsonArray([.. VisibleLines.Select(line => JsonValue.Create(line))]) }
        });

    private async Task Send(string method, JsonObject parameters)
    {
        var text = new JsonObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = parameters }.ToJsonString();
        if (socket is not { State: WebSocketState.Open } webSocket)
        {
            print($"not connected, not sent: {text}");
            return;
        }

        await sendLock.WaitAsync();
        try
        {
            await webSocket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            print($"-> {text}");
        }
        finally
        {
            sendLock.Release();
        }
    }
}
