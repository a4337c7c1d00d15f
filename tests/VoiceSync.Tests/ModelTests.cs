/*
 * Checks that the model download step fetches the model over HTTP only when the file is absent.
 * One test serves the small test model from a local server and compares the bytes written with it.
 * The other puts a file in place and points the address at a port nobody serves, so any download
 * attempt would fail and leave the contents as written.
 */
using Microsoft.Extensions.Logging.Abstractions;
using VoiceSync.Config;
using VoiceSync.Transcriber;
using Xunit;

namespace VoiceSync.Tests;

public class ModelTests
{
    /// <summary>
    /// Each call makes its own temporary model directory, so a file left by one test never makes
    /// the other skip its download.
    /// </summary>
    private static VoiceSyncConfig Config(string address) => new()
    {
        VoiceSyncModelDirectory = Directory.CreateTempSubdirectory("voicesync-model-").FullName,
        VoiceSyncModelDownloadAddress = address,
    };

    [Fact]
    public async Task A_missing_model_is_downloaded()
    {
        var port = TestEnvironment.FreePort();
        using var server = ModelHost.ModelServer.Start(port);
        var config = Config($"http://127.0.0.1:{port}/");

        await new VoiceSyncUtils(config, NullLogger<VoiceSyncUtils>.Instance).EnsureIfModelAndEncoderExists();

        Assert.Equal(ModelHost.GgmlModelWriter.Create(), File.ReadAllBytes(config.VoiceSyncModelName));
    }

    [Fact]
    public async Task A_model_that_is_there_is_not_downloaded_again()
    {
        // Nothing listens at this address, so a download would fail.
        var config = Config($"http://127.0.0.1:{TestEnvironment.FreePort()}/");
        File.WriteAllText(config.VoiceSyncModelName, "model");

        await new VoiceSyncUtils(config, NullLogger<VoiceSyncUtils>.Instance).EnsureIfModelAndEncoderExists();

        Assert.Equal("model", File.ReadAllText(config.VoiceSyncModelName));
    }
}
