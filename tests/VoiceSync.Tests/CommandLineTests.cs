/*
 * Calls the argument parser directly and checks the configuration service it sets up and the
 * VoiceSync.conf it writes. "--help" and "-v" make the parser return false; a good parse returns
 * true and applies "-d" and "-b" both to the config service and to the file. An existing file's
 * values are kept, while options given on the command line still apply.
 */
using Newtonsoft.Json.Linq;
using VoiceSync.Config;
using Xunit;

namespace VoiceSync.Tests;

public class CommandLineTests
{
    private static string ConfigFile => Path.Combine(TestEnvironment.VoiceSyncDirectory, "VoiceSync.conf");

    [Fact]
    public void Help_and_a_missing_device_stop_the_program()
    {
        Assert.False(VoiceSyncParameter.ParseArgumentsAndConfigure(["--help"]));
        Assert.False(VoiceSyncParameter.ParseArgumentsAndConfigure(["-v"]));
    }

    [Fact]
    public void A_good_parse_writes_the_config_with_the_options_applied()
    {
        // Without a file the parse writes a new one from the defaults plus the options.
        File.Delete(ConfigFile);

        Assert.True(VoiceSyncParameter.ParseArgumentsAndConfigure(["-d", "gpu", "-b", "speech.wav"]));

        var config = VoiceSyncConfigurator.GetService<VoiceSyncConfig>();
        Assert.Equal(DeviceType.GPU, config.DeviceType);
        Assert.True(config.IsBenchmark);
        var written = JObject.Parse(File.ReadAllText(ConfigFile));
        // The device type is written to the file as its number.
        Assert.Equal((int)DeviceType.GPU, (int)written["DeviceType"]!);
        Assert.Equal("speech.wav", (string?)written["BenchmarkFile"]);
        // The thresholds are keyed by the two-letter codes of the detector's profiles.
        Assert.NotNull(written["LanguageProbabilities"]!["en"]);
    }

    [Fact]
    public void An_existing_config_is_kept()
    {
        Directory.CreateDirectory(TestEnvironment.VoiceSyncDirectory);
        File.WriteAllText(ConfigFile, """{ "VoiceSyncLanguage": "de", "UseLineBasedMatching": true }""");

        Assert.True(VoiceSyncParameter.ParseArgumentsAndConfigure(["-d", "CPU"]));

        var config = VoiceSyncConfigurator.GetService<VoiceSyncConfig>();
        Assert.Equal("de", config.VoiceSyncLanguage);
        Assert.True(config.UseLineBasedMatching);
        Assert.Equal(DeviceType.CPU, config.DeviceType);
        // No "-b" was given, so benchmark mode stays off.
        Assert.False(config.IsBenchmark);
        Assert.Equal("de", (string?)JObject.Parse(File.ReadAllText(ConfigFile))["VoiceSyncLanguage"]);
    }
}
