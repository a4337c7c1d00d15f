/*
 * Turns a bare library name into the file name the current OS expects, detecting the platform by
 * checking Windows, then macOS, then Linux. The params overload joins extra parts with dots before
 * the prefix and extension are added; "whisper" with part "cuda" on Linux becomes
 * "libwhisper.cuda.so".
 */
using System.Runtime.InteropServices;
using System.Text;

namespace WhisperSharp.LibraryLoader;

public static class LibraryLoaderExtension
{
    internal enum SupportedPlatform
    {
        Windows,
        MacOS,
        Linux
    }

    internal static SupportedPlatform GetPlatform()
    {
        // Any other OS throws, and the message reports the architecture rather than the OS name.
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ?
            SupportedPlatform.Windows :
        RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ?
            SupportedPlatform.MacOS:
        RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ?
            SupportedPlatform.Linux :
        throw new PlatformNotSupportedException($"Unsupported OS platform, architecture: {RuntimeInformation.OSArchitecture}");
    }

    /// <summary>
    /// Only Windows leaves the name unprefixed; macOS and Linux add "lib".
    /// </summary>
    internal static string GetPlatformSpecificLibraryName(this string libraryName) =>
    GetPlatform() switch
    {
        SupportedPlatform.Windows => $"{libraryName}.dll",
        SupportedPlatform.MacOS => $"lib{libraryName}.dylib",
        SupportedPlatform.Linux => $"lib{libraryName}.so",
        _ => throw new PlatformNotSupportedException($"Unsupported OS platform: {RuntimeInformation.OSArchitecture}"),
    };

    // It first combines the library name with the given parts to
    // create a specific name, then adds the appropriate file extension.
    internal static string GetPlatformSpecificLibraryName(this string libraryName, params string[] parts)
    {
        var builder = new StringBuilder();
        builder.Append(libraryName);
        foreach (var part in parts)
        {
            builder.Append('.');
            builder.Append(part);
        }
        // An empty parts array gives the same result as the single-argument overload.
        return GetPlatformSpecificLibraryName(builder.ToString());
    }
}
