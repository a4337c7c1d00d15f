using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WhisperSharp.LibraryLoader;

/// <summary>
/// Provides methods for loading native libraries on Windows using WinAPI.
/// </summary>
internal class WindowsLibraryLoader : ILibraryLoader
{
    [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPTStr)] string lpFileName);

    /// <summary>
    /// Tests whether a native library can be loaded on Windows.
    /// </summary>
    /// <param name="fileName">The name of the file containing the native library.</param>
    /// <returns><see cref="LoadResult"/> which indicated whether the loading is successful or not.</returns>
    public LoadResult OpenLibrary(string fileName)
    {
        // SetLastError is required so that GetLastWin32Error below reads the failure code of this
        // call.
        if (LoadLibrary(fileName) != IntPtr.Zero)
        {
            return LoadResult.Success;
        }

        var errorString = new Win32Exception(Marshal.GetLastWin32Error()).Message;
        return LoadResult.Failure(errorString);
    }
}
