namespace VoiceSync.Types;

/// <summary>
/// A word or delimiter with its character index in the text it came from.
/// </summary>
public record Token(TokenType Type, string Value, int Index)
{
    /// <summary>
    /// The token's text, as joined and compared by the matcher.
    /// </summary>
    public override string ToString() => Value;
}
