// Stand-in for the whisper model host (stubs/ModelHost): the public host that VoiceSync downloads
// its models from can't be reached here. This serves a random-weights model (GgmlModelWriter) over
// HTTP on 127.0.0.1 under every ggml-*.bin name. Usage: ModelHost [port], 8090 by default.
using System.Net;
using ModelHost;

var port = args.Length > 0 ? int.Parse(args[0]) : 8090;
using var listener = ModelServer.Start(port);
Console.WriteLine($"Serving ggml-*.bin on http://127.0.0.1:{port}/ - press Ctrl+C to stop");
await Task.Delay(Timeout.Infinite);

namespace ModelHost
{
    public static class ModelServer
    {
        /// <summary>
        /// Starts answering in the background; disposing the listener stops it.
        /// </summary>
        public static HttpListener Start(int port)
        {
            var model = GgmlModelWriter.Create();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
                    {
                        return;
                    }

                    var name = context.Request.Url!.Segments[^1];
                    Console.WriteLine($"GET {context.Request.Url.AbsolutePath}");
                    if (name.StartsWith("ggml-") && name.EndsWith(".bin"))
                    {
                        context.Response.ContentLength64 = model.Length;
                        await context.Response.OutputStream.WriteAsync(model);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}
