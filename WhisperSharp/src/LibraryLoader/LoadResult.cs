namespace WhisperSharp.LibraryLoader;

/// <summary>
/// Provides information about whether a library is successfully loaded.
/// </summary>
public class LoadResult
{
    private LoadResult(bool isSuccess, string errorMessage)
    {
        IsSuccess = isSuccess;
        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// Failures carry the platform loader's message text.
    /// </summary>
    public static LoadResult Failure(string errorMessage) => new (false, errorMessage);

    /// <summary>
    /// A single shared instance whose ErrorMessage is null.
    /// </summary>
    public static LoadResult Success { get; } = new (true, null);

    public bool IsSuccess { get; }

    public string ErrorMessage { get; }
}
