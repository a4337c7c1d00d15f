using VoiceSync.Config;
using VoiceSync.Interface;

namespace VoiceSync;

public static class Program
{
    /// <summary>
    /// VoiceSync -d CPU|GPU [-v] [-b file]: follows the speaker, or benchmarks the model on the
    /// given file.
    /// </summary>
    public static async Task Main(string[] args)
    {
        if (!VoiceSyncParameter.ParseArgumentsAndConfigure(args))
        {
            return;
        }

        var config = VoiceSyncConfigurator.GetService<VoiceSyncConfig>();
        if (config.IsBenchmark)
        {
            await VoiceSyncConfigurator.GetService<IBenchmark>().BenchmarkFile(config.BenchmarkFile!);
        }
        else
        {
            await VoiceSyncConfigurator.GetService<IVoiceSync>().Exec();
        }
    }
}
