/*
 * Returns the native whisper library's system information as a string. It first checks the
 * one-time native library load and throws WhisperLoadLibraryException with the loader's error
 * message if that load failed.
 */
namespace WhisperSharp
{
    using WhisperSharp.Exception;
    using WhisperSharp.Extension;
    using WhisperSharp.LibraryLoader;
    using WhisperSharp.Native;

    public static class WhisperInfo
    {
        /// <summary>
        /// Prints WhisperCPP system information.
        /// </summary>
        /// <returns>System information.</returns>
        /// <exception cref="WhisperLoadLibraryException">Could not load native library.</exception>
        public static string GetSystemInfo()
        {
            if (!NativeLibraryLoader.LibraryLoaded.Value.IsSuccess)
            {
                throw new WhisperLoadLibraryException(NativeLibraryLoader.LibraryLoaded.Value.ErrorMessage);
            }

            // The native call returns a pointer to text, which is read as UTF-8 into a managed
            // string.
            return Whisper.whisper_print_system_info().ToUtf8String();
        }
    }
}
