using CommandLine;

namespace VoiceSync.Config;

/// <summary>
/// Device to use
/// </summary>
public enum DeviceType
{
    /// <summary>
    /// CPU Device is required
    /// </summary>
    CPU,
    /// <summary>
    /// GPU accelerated device is required
    /// </summary>
    GPU
}

/// <summary>
/// All CommandLine Parameter from VoiceSync
/// </summary>
public class VoiceSyncOptions
{
    /// <summary>
    /// Get or Set for verbose output
    /// </summary>
    [Option('v', "verbose", Required = false, HelpText = "Set output to verbose messages.")]
    public bool Verbose { get; set; } = false;
    
    /// <summary>
    /// Get or Set for Device type
    /// </summary>
    [Option('d', "device", Required = true, HelpText = "Select device to use. GPU or CPU" )]
    public DeviceType Device { get; set; }
    
    /// <summary>
    /// Get or Set for Benchmark file 
    /// </summary>
    [Option('b', "benchmark", Required = false, HelpText = "Benchmark with the given file" )]
    public string? BenchmarkFile { get; set; }
}
