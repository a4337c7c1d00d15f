using System.Runtime.InteropServices;

namespace WhisperSharp.LibraryLoader;

    /// <summary>
    /// Class responsible for loading and managing native libraries.
    /// </summary>
public class NativeLibraryLoader
{
    /// <summary>
    /// These base names get platform prefixes and suffixes, for example "whisper" becomes
    /// whisper.dll, libwhisper.dylib or libwhisper.so.
    /// </summary>
    private const string WhisperLibraryName = "whisper";
    private const string GgmlLibraryName = "ggml";
    private const string GgmlBaseLibraryName = "ggml-base";
    private const string GgmlCpuLibraryName = "ggml-cpu";
    private const string CoreMLLibraryAddition = "coreml";

    public static string LibraryDirectory { get; set; } = string.Empty;

    private static NativeLibraryLoader Instance { get; } = new();

    /// <summary>
    /// Lazy runs the load once per process. A failed LoadResult is cached too, so a later retry
    /// returns the same result.
    /// </summary>
    internal static readonly Lazy<LoadResult> LibraryLoaded = new(() =>
    {
       if (Instance == null)
       {
           throw new NullReferenceException();
       }
       var result = Instance.LoadNativeLibrary();
       if (result.IsSuccess)
       {
           // Logging is hooked into native code only after whisper itself is loaded, since it
           // calls into that library.
           Logging.WhisperLogging.InitializeLogging();
       }
       return result;
    });

    // Platform-specific native library loaders
    private ILibraryLoader LibraryLoader { get; }

    private NativeLibraryLoader()
    {
        // An unsupported OS throws here, so Instance initialisation fails before any load is
        // attempted.
        LibraryLoader = LibraryLoaderExtension.GetPlatform() switch
        {
            LibraryLoaderExtension.SupportedPlatform.Windows => new WindowsLibraryLoader(),
            LibraryLoaderExtension.SupportedPlatform.MacOS => new MacOsLibraryLoader(),
            LibraryLoaderExtension.SupportedPlatform.Linux => new LinuxLibraryLoader(),
            _ => throw new PlatformNotSupportedException("Current platform is not supported")
        };
    }

    private FileInfo FindFile(string filename)
    {
        // Candidates are tried in order, so an explicit LibraryDirectory wins. Null or empty
        // entries are dropped.
        var paths = new[]
        {
            LibraryDirectory,
            AppDomain.CurrentDomain.RelativeSearchPath,
            Path.GetDirectoryName(typeof(Native.Whisper).Assembly.Location),
            // Get the local path in .NET Core.
            Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]),
        }.Where(it => !string.IsNullOrEmpty(it));
        foreach (var s in paths)
        {
            var file = new FileInfo(Path.Combine(s, filename));
            if (file.Exists)
            {
                return file;
            }
        }

        // This exception escapes LoadNativeLibrary and is not turned into a LoadResult.
        throw new FileNotFoundException("File not found: " + filename);
    }

    internal LoadResult LoadNativeLibrary()
    {
        // On Linux ggml comes split in parts whose file names are not their sonames, so each part
        // is opened by path before the part that links against it.
        if (LibraryLoaderExtension.GetPlatform() == LibraryLoaderExtension.SupportedPlatform.Linux)
        {
            foreach (var part in new[] { GgmlBaseLibraryName, GgmlCpuLibraryName })
            {
                var libPartInfo = FindFile(part.GetPlatformSpecificLibraryName());
                Logging.WhisperLogMessages.LogLoadLibrary(Logging.WhisperLogging.Instance.Logger, libPartInfo.FullName);
                var partResult = LibraryLoader.OpenLibrary(libPartInfo.FullName);
                if (!partResult.IsSuccess)
                {
                    return partResult;
                }
            }
        }

        var libGGMLInfo =
            FindFile(GgmlLibraryName.GetPlatformSpecificLibraryName());
        Logging.WhisperLogMessages.LogLoadLibrary(Logging.WhisperLogging.Instance.Logger, libGGMLInfo.FullName);
        // ggml is loaded first because whisper links against it and would otherwise fail to
        // resolve it.
        var result = LibraryLoader.OpenLibrary(libGGMLInfo.FullName);
        if (!result.IsSuccess)
        {
            return result;
        }

        // On macOS a whisper.coreml variant is loaded before plain whisper when present. If that
        // file is absent, FindFile throws.
        if (LibraryLoaderExtension.GetPlatform() == LibraryLoaderExtension.SupportedPlatform.MacOS)
        {
            var libSpecializedInfo =
                FindFile(WhisperLibraryName.GetPlatformSpecificLibraryName(CoreMLLibraryAddition));
            Logging.WhisperLogMessages.LogLoadLibrary(Logging.WhisperLogging.Instance.Logger, libSpecializedInfo.FullName);
            result = LibraryLoader.OpenLibrary(libSpecializedInfo.FullName);
            if (!result.IsSuccess)
            {
                //Only log failure instead of throw error, logging can help to double check the failure reason, and the next library load will continue
                Logging.WhisperLogMessages.LogLoadLibraryFailed(Logging.WhisperLogging.Instance.Logger, libSpecializedInfo.FullName);
            }
        }

        var libInfo = FindFile(WhisperLibraryName.GetPlatformSpecificLibraryName());
        Logging.WhisperLogMessages.LogLoadLibrary(Logging.WhisperLogging.Instance.Logger, libInfo.FullName);
        return LibraryLoader.OpenLibrary(libInfo.FullName);
    }
}
