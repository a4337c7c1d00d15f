using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoiceSync.Tests;

/// <summary>
/// Everything VoiceSync keeps under its directory goes to a fresh folder, and the small model is
/// written once.
/// </summary>
internal static class TestEnvironment
{
    public static string ConfigHome { get; } = Directory.CreateTempSubdirectory("voicesync-tests-").FullName;

    public static string VoiceSyncDirectory => Path.Combine(ConfigHome, "Obvoto", "VoiceSync");

    private static readonly Lazy<string> ModelFile = new(() =>
    {
        var path = Path.Combine(ConfigHome, "model", "ggml-base.bin");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, ModelHost.GgmlModelWriter.Create());
        return path;
    });

    /// <summary>
    /// A folder holding the small model under the name of the configured model.
    /// </summary>
    public static string ModelDirectory => Path.GetDirectoryName(ModelFile.Value)!;

    /// <summary>
    /// The user's configuration folder, as it was before the tests moved it; the programs they
    /// start, such as paplay, get it back.
    /// </summary>
    private static string UserConfigHome { get; set; } = string.Empty;

    [ModuleInitializer]
    internal static void Initialize()
    {
        UserConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")
                         ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
        // Only the managed environment changes, so native libraries such as PulseAudio's still
        // find the user's own configuration.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
    }

    /// <summary>
    /// A configuration folder of its own for a VoiceSync process, holding the given VoiceSync.conf.
    /// PulseAudio's client finds its server and cookie through that folder, and refuses a link to
    /// the user's part of it, so that part is copied, its links as links.
    /// </summary>
    public static string ProcessConfigHome(string config)
    {
        var home = Directory.CreateTempSubdirectory("voicesync-process-").FullName;
        var directory = Directory.CreateDirectory(Path.Combine(home, "Obvoto", "VoiceSync")).FullName;
        File.WriteAllText(Path.Combine(directory, "VoiceSync.conf"), config);
        var pulse = Path.Combine(UserConfigHome, "pulse");
        if (Directory.Exists(pulse))
        {
            var copy = Directory.CreateDirectory(Path.Combine(home, "pulse")).FullName;
            foreach (var entry in new DirectoryInfo(pulse).EnumerateFileSystemInfos())
            {
                var target = Path.Combine(copy, entry.Name);
                if (entry.LinkTarget is { } link)
                {
                    File.CreateSymbolicLink(target, link);
                }
                else if (entry is FileInfo file)
                {
                    file.CopyTo(target);
                }
            }
        }
        return home;
    }

    /// <summary>
    /// Starts the built VoiceSync program with that configuration folder; all it prints is kept.
    /// </summary>
    public static Process StartVoiceSync(string configHome, Lines output, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "VoiceSync"), arguments)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
        };
        startInfo.Environment["XDG_CONFIG_HOME"] = configHome;
        var process = Process.Start(startInfo)!;
        process.OutputDataReceived += (_, line) => output.Add(line.Data);
        process.ErrorDataReceived += (_, line) => output.Add(line.Data);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Speech from espeak-ng, as 16-bit mono PCM at 16 kHz.
    /// </summary>
    public static string SpeechFile(string text)
    {
        var spoken = Path.Combine(ConfigHome, "spoken.wav");
        var speech = Path.Combine(ConfigHome, "speech.wav");
        Run("espeak-ng", "-w", spoken, text);
        Run("sox", spoken, "-r", "16000", "-c", "1", "-b", "16", speech);
        return speech;
    }

    public static void Run(string program, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo(program, arguments) { RedirectStandardError = true };
        startInfo.Environment["XDG_CONFIG_HOME"] = UserConfigHome;
        using var process = Process.Start(startInfo)!;
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{program} failed: {process.StandardError.ReadToEnd()}");
    }
}

/// <summary>
/// Lines written by another thread or process, waited for by what they contain.
/// </summary>
internal sealed class Lines
{
    private readonly List<string> lines = [];

    public void Add(string? line)
    {
        lock (lines)
        {
            lines.Add(line ?? string.Empty);
            Monitor.PulseAll(lines);
        }
    }

    public int Count
    {
        get { lock (lines) { return lines.Count; } }
    }

    public bool Contains(string text, int from = 0) => CountOf(text, from) > 0;

    public int CountOf(string text, int from = 0)
    {
        lock (lines)
        {
            return lines.Skip(from).Count(line => line.Contains(text));
        }
    }

    /// <summary>
    /// Waits for a line after the first <paramref name="from"/> lines and returns the position just
    /// after it, so a later wait looks only at what came after this line.
    /// </summary>
    public int WaitFor(string text, int from = 0, int seconds = 60)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        lock (lines)
        {
            while (true)
            {
                var found = from <= lines.Count ? lines.FindIndex(from, line => line.Contains(text)) : -1;
                if (found >= 0)
                {
                    return found + 1;
                }

                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    Assert.Fail($"No line with \"{text}\" came within {seconds} s; got:\n{string.Join("\n", lines.TakeLast(40))}");
                }
                Monitor.Wait(lines, left);
            }
        }
    }
}

/// <summary>
/// Keeps what is logged, one formatted line an entry.
/// </summary>
internal sealed class ListLogger<T> : ILogger<T>
{
    public Lines Entries { get; } = new();

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter) => Entries.Add($"{logLevel}: {formatter(state, exception)}");
}
