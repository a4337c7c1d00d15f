namespace VoiceSync.Types;

/// <summary>
/// TokenType enum
/// </summary>
public enum TokenType
{
    /// <summary>
    /// Word is value 0, so an unset TokenType reads as Word.
    /// </summary>
    Word,
    Delimiter
}
