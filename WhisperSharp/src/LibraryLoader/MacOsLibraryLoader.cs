using System.Runtime.InteropServices;

namespace WhisperSharp.LibraryLoader;

/// <summary>
/// Provides methods for loading native libraries on the macOS platform.
/// </summary>
internal class MacOsLibraryLoader : ILibraryLoader
{
    /// <summary>
    /// Tests whether a native library can be loaded on macOS platform.
    /// </summary>
    /// <param name="fileName">The name of the file containing the native library.</param>
    /// <returns><see cref="LoadResult"/> which indicated whether the loading is successful or not.</returns>
    public LoadResult OpenLibrary(string fileName)
    {
        // 258 combines RTLD_GLOBAL (0x100) with RTLD_NOW (2). Global visibility lets whisper
        // resolve symbols from ggml, which was loaded earlier.
        if (NativeOpenLibraryLibdl(fileName, 258) != IntPtr.Zero)
        {
            return LoadResult.Success;
        }

        // dlerror can return null, hence the fallback text.
        var errorString = Marshal.PtrToStringAnsi(GetLoadError()) ?? "Unknown error";
        return LoadResult.Failure(errorString);
    }

    [DllImport("libdl.dylib", ExactSpelling = true, CharSet = CharSet.Auto, EntryPoint = "dlopen")]
    public static extern IntPtr NativeOpenLibraryLibdl(String filename, int flags);

    [DllImport("libdl.dylib", ExactSpelling = true, CharSet = CharSet.Auto, EntryPoint = "dlerror")]
    public static extern IntPtr GetLoadError();
}
