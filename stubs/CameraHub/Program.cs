// Stand-in for the camera hub, the teleprompter's host program (stubs/CameraHub): it is not rebuilt,
// only its side of VoiceSync's JSON-RPC websocket. Usage: CameraHub script.txt [port], port 1834 by
// default. Type load, unload, start [microphone], stop or mic NAME; every message VoiceSync sends
// is printed, with the highlighted words and the line on top.
using CameraHub;

if (args.Length < 1)
{
    Console.WriteLine("Usage: CameraHub script.txt [port]");
    return 1;
}

var port = args.Length > 1 ? int.Parse(args[1]) : 1834;
var hub = new Hub(File.ReadAllLines(args[0]).Where(line => line.Trim().Length > 0).ToList(), Console.WriteLine);
hub.Start(port);
Console.WriteLine($"Camera hub on ws://127.0.0.1:{port}/ - commands: load, unload, start [microphone], stop, mic NAME");
while (Console.ReadLine() is { } command)
{
    await hub.Command(command);
}
hub.Stop();
return 0;
