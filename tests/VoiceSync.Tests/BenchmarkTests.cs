/*
 * Starts VoiceSync as a process in benchmark mode on the CPU with a spoken file and a model
 * directory set in its config, then checks that it exits with code 0 within a minute and reports a
 * CPU benchmark but no GPU one.
 */
using Xunit;

namespace VoiceSync.Tests;

public class BenchmarkTests
{
    [Fact]
    public void The_benchmark_transcribes_a_spoken_file_on_the_cpu()
    {
        var speech = TestEnvironment.SpeechFile("Good evening and welcome to the news.");
        var home = TestEnvironment.ProcessConfigHome(
            $$"""{ "VoiceSyncModelDirectory": "{{TestEnvironment.ModelDirectory}}" }""");
        var output = new Lines();

        using var process = TestEnvironment.StartVoiceSync(home, output, "-d", "CPU", "-b", speech);

        Assert.True(process.WaitForExit(60_000));
        // The timed wait can return before redirected output has been handled; the untimed one
        // waits for that too.
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        output.WaitFor("""Benchmark on "CPU" took""", seconds: 0);
        Assert.False(output.Contains("""Benchmark on "GPU" took"""));
    }
}
