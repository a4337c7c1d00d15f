using CameraHub;
using Xunit;

namespace VoiceSync.Tests;

/// <summary>
/// The whole run: VoiceSync started as the README starts it, the model from ModelHost, the hub
/// stand-in driven as a person would type into it, and speech played into the microphone.
/// </summary>
public class FollowAlongTests
{
    private const int HubPort = 1843;

    private static readonly string[] Script =
    [
        "Good evening and welcome to the evening news.",
        "Tonight we talk about the weather.",
        "It will be sunny tomorrow with a light breeze.",
        "On the weekend rain moves in from the west.",
        "Temperatures stay mild for the season.",
        "That is all for tonight, good night.",
    ];

    [Fact]
    public async Task VoiceSync_follows_the_hub_through_every_state_and_reconnects()
    {
        var speech = TestEnvironment.SpeechFile(string.Join(" ", Script.Take(2)));
        var modelPort = TestEnvironment.FreePort();
        using var modelServer = ModelHost.ModelServer.Start(modelPort);
        var modelDirectory = Path.Combine(Directory.CreateTempSubdirectory("voicesync-run-").FullName, "Model");
        var home = TestEnvironment.ProcessConfigHome($$"""
            { "VoiceSyncModelDownloadAddress": "http://127.0.0.1:{{modelPort}}/", "VoiceSyncModelDirectory": "{{modelDirectory}}" }
            """);
        var voiceSync = new Lines();
        var shown = new Lines();
        var hub = new Hub(Script, shown.Add);

        using var process = TestEnvironment.StartVoiceSync(home, voiceSync, "-d", "CPU", "-v");
        try
        {
            // No hub yet: it warns and tries again.
            voiceSync.WaitFor("CameraHub connection issue occured");
            hub.Start(HubPort);
            var seen = shown.WaitFor("VoiceSync state: Idle");

            await hub.Command("load");
            seen = shown.WaitFor("VoiceSync state: Ready", seen);
            voiceSync.WaitFor("Finished Downloading \"ggml-base.bin\" model.", seconds: 0);
            Assert.True(File.Exists(Path.Combine(modelDirectory, "ggml-base.bin")));

            await hub.Command("start");
            shown.WaitFor("VoiceSync state: Processing", seen);
            seen = shown.WaitFor("\"textControlCommand\":\"CurrentLine\"", seen);
            shown.WaitFor("\"visibleLines\":[\"Good evening", seen);
            var heard = voiceSync.Count;
            TestEnvironment.Run("paplay", "--device=mic", speech);
            // Three seconds of audio fill the buffer; every pass transcribes and matches.
            voiceSync.WaitFor("Buffer overflow", heard);
            voiceSync.WaitFor("Filtered", heard);
            voiceSync.WaitFor("Line Match >>", heard);

            await hub.Command("stop");
            seen = shown.WaitFor("VoiceSync state: Ready", seen);
            await hub.Command("unload");
            seen = shown.WaitFor("VoiceSync state: Idle", seen);

            // The hub goes away and comes back.
            hub.Stop();
            voiceSync.WaitFor("Connection to Camera Hub has been closed");
            hub.Start(HubPort);
            seen = shown.WaitFor("VoiceSync connected", seen);
            shown.WaitFor("VoiceSync state: Idle", seen);

            // Ctrl+C
            TestEnvironment.Run("kill", "-INT", process.Id.ToString());
            Assert.True(process.WaitForExit(20_000));
            voiceSync.WaitFor("Shutdown requested", seconds: 5);
        }
        finally
        {
            hub.Stop();
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
    }

    [Fact]
    public async Task Highlighting_goes_on_from_the_last_word_while_the_page_stays()
    {
        // Every token of this model is " evening", the second and the sixth word of the script.
        var modelDirectory = Directory.CreateTempSubdirectory("voicesync-evening-").FullName;
        File.WriteAllBytes(Path.Combine(modelDirectory, "ggml-base.bin"), ModelHost.GgmlModelWriter.Create(tokenFormat: " evening"));
        var home = TestEnvironment.ProcessConfigHome($$"""{ "VoiceSyncModelDirectory": "{{modelDirectory}}" }""");
        var shown = new Lines();
        var hub = new Hub(Script, shown.Add);
        hub.Start(HubPort);

        using var process = TestEnvironment.StartVoiceSync(home, new Lines(), "-d", "CPU");
        try
        {
            var seen = shown.WaitFor("VoiceSync state: Idle");
            await hub.Command("load");
            seen = shown.WaitFor("VoiceSync state: Ready", seen);
            await hub.Command("start");
            seen = shown.WaitFor("highlighted: Good evening", seen);

            // The hub answers with the same lines, so the next "evening" is the sixth word, not the
            // second again.
            shown.WaitFor("highlighted: Good evening and welcome to the evening", seen, seconds: 20);
        }
        finally
        {
            hub.Stop();
            process.Kill();
        }
    }
}
