using System.Runtime.InteropServices;

namespace WhisperSharp.LibraryLoader;

/// <summary>
/// Provides methods for loading native libraries on the Linux platform.
/// </summary>
internal class LinuxLibraryLoader : ILibraryLoader
{
    /// <summary>
    /// Tests whether a native library can be loaded on Linux platform.
    /// </summary>
    /// <param name="fileName">The name of the file containing the native library.</param>
    /// <returns><see cref="LoadResult"/> which indicated whether the loading is successful or not.</returns>
    public LoadResult OpenLibrary(string fileName)
    {
        // 258 combines RTLD_GLOBAL (0x100) with RTLD_NOW (2), so the parts loaded later find the
        // symbols of those loaded before them.
        if (NativeOpenLibraryLibdl(fileName, 258) != IntPtr.Zero)
        {
            return LoadResult.Success;
        }

        var errorString = Marshal.PtrToStringAnsi(GetLoadError()) ?? "Unknown error";
        return LoadResult.Failure(errorString);
    }

    [DllImport("libdl.so.2", ExactSpelling = true, CharSet = CharSet.Auto, EntryPoint = "dlopen")]
    public static extern IntPtr NativeOpenLibraryLibdl(String filename, int flags);

    [DllImport("libdl.so.2", ExactSpelling = true, CharSet = CharSet.Auto, EntryPoint = "dlerror")]
    public static extern IntPtr GetLoadError();
}
