namespace VoiceSync.Types;

/// <summary>
/// Outcome of one match: whether the score reached the threshold, the matched word or line index
/// and its text, and whether a token or a line was matched.
/// </summary>
public record MatchResult(bool IsMatch, int Score, int Index, string Value, MatchingType Type);
