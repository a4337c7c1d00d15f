using System.Threading.Tasks;

namespace VoiceSync.Interface;

/// <summary>
/// Interface to provide benchmark functionality
/// </summary>
public interface IBenchmark
{
    /// <summary>
    /// Run benchmark of the current model with the given file on the cpu and cuda, if used
    /// </summary>
    /// <param name="file">File to use for benchmarking</param>
    /// <returns>Task to indicate the task</returns>
    public Task BenchmarkFile(string file);
}
