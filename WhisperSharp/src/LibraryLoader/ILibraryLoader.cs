namespace WhisperSharp.LibraryLoader;

/// <summary>
/// Defines the contract for library loading in Whisper application.
/// </summary>
public interface ILibraryLoader
{
    /// <summary>
    /// Open a library file.
    /// </summary>
    /// <param name="fileName">The name of the file containing the native library.</param>
    /// <returns><see cref="LoadResult"/> which indicated whether the loading is successful or not.</returns>
    LoadResult OpenLibrary(string fileName);
}
