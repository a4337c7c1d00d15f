namespace VoiceSync.Types;

/// <summary>
/// Matching enum
/// </summary>
public enum MatchingType
{
    /// <summary>
    /// Reserved for token matching 
    /// </summary>
    Token,
    /// <summary>
    /// Reserved for line matching context
    /// </summary>
    Line
}
