/*
 * Aligns a transcribed phrase with the lines of text currently shown and reports either the word
 * or the line that was last spoken. Extension helpers lowercase and join strings, and split text
 * into word and punctuation tokens whose indices point back into the source string. MatchInput
 * first fuzzy-matches suffixes of the input's words against word windows of the first two lines.
 * If that fails, it scores each remaining line as a whole. A successful word match moves
 * IndexOffset past the matched word, so later calls only search further on until ResetContext sets
 * it back to zero.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using VoiceSync.Config;
using VoiceSync.Interface;
using VoiceSync.Logging;
using VoiceSync.Types;

namespace VoiceSync.Matching;

internal static class MatchingExtension
{
    /// <summary>
    /// Line breaks also become the delimiter, so the result is one flat lowercased string: the
    /// lines "Hi" plus newline plus "you" and "There", joined by a space, give "hi you there".
    /// </summary>
    internal static string JoinList(this IEnumerable<string> input, string delimiter) =>
        string.Join(delimiter, input)
            .Replace("\n", delimiter)
            .Replace("\r", delimiter)
            .ToLower();
    
    internal static string JoinList(this IEnumerable<Token> input, string delimiter) =>
        string.Join(delimiter, input.Select(token => token.ToString()))
            .Replace("\n", delimiter).Replace("\r", delimiter).ToLower();

    /// <summary>
    /// Returns a copy with Index shifted, so an index into a shortened list becomes an index into
    /// the full list.
    /// </summary>
    internal static MatchResult OffsetBy(this MatchResult matchResult, int offset) => 
        matchResult with { Index = matchResult.Index + offset };

    /// <summary>
    /// Each run of non-whitespace becomes a Word token whose Index is its offset in input;
    /// whitespace itself yields no token.
    /// </summary>
    internal static IEnumerable<Token> SplitByWhitespace(this string input)
    {
        var pattern = @"\S+";
        var matches = Regex.Matches(input, pattern);        

        foreach (Match match in matches)
            yield return new Token(TokenType.Word, match.Value, match.Index);
    }
    
    /// <summary>
    /// Each string is tokenized on its own, so token indices are offsets within their own element,
    /// not within the concatenation; the result is built eagerly.
    /// </summary>
    internal static IEnumerable<Token> Tokenize(this IEnumerable<string> input)
    {
        var tokens = new List<Token>();
        var inputList = input.ToList();
        for (var i = 0; i < inputList.Count; i++)
        {
            var element = inputList[i];

            tokens.AddRange(Tokenize(element));
        }

        return tokens;
    }
    
    /// <summary>
    /// Splits on every punctuation or symbol character and emits the words of each piece plus each
    /// separator as a Delimiter token, in source order with source offsets.
    /// </summary>
    internal static IEnumerable<Token> Tokenize(this string input)
    {
        if (string.IsNullOrEmpty(input))
            yield break;

        var tokens = Regex.Split(input, @"[\p{P}\p{S}]");
        var matches = Regex.Matches(input, @"[\p{P}\p{S}]");
        var tokenIndex = 0;
        var matchIndex = 0;
        // Walks the string once and checks at each position whether the next split piece or the
        // next separator starts there. Example "a, b": the pieces are "a" and " b" and the
        // separator "," is at 1; i=0 emits word a at 0, i=1 emits delimiter "," at 1, and i=2
        // finds " b" and emits word b at 2+1=3.
        for (var i = 0; i < input.Length; i++)
        {
            if (tokenIndex < tokens.Length && i == input.IndexOf(tokens[tokenIndex], i, StringComparison.Ordinal))
            {
                foreach (var t in SplitByWhitespace(tokens[tokenIndex]))
                {
                    yield return new Token(TokenType.Word, t.Value, i+t.Index);
                }
                
                // Jumps to the piece's last character so that the loop's i++ lands right after it.
                // An empty piece, produced by leading or adjacent separators, matches at i, emits
                // nothing and steps i back by one, so only tokenIndex advances and the same
                // position is checked again.
                i += tokens[tokenIndex].Length - 1;
                tokenIndex++;
            }
            else if (matchIndex < matches.Count && i == matches[matchIndex].Index)
            {
                yield return new Token(TokenType.Delimiter, matches[matchIndex].Value, i);
                matchIndex++;
            }
        }
    }
}

public class VoiceSyncMatching (VoiceSyncConfig config, ILogger<VoiceSyncMatching> logger) : IMatcher
{
    /// <summary>
    /// Count of truth words already matched on the current page; GetTokenMatch skips this many
    /// words, so matching only moves forward.
    /// </summary>
    private int IndexOffset { get; set; }

    public void ResetContext()
    {
        IndexOffset = 0;
    }

    /// <summary>
    /// Each call builds a new detector loaded with all languages and runs it over the lines joined
    /// by spaces; the returned code selects the thresholds in MatchInput.
    /// </summary>
    private static string DetectLanguage(IList<string> context)
    {
        var detector = new LanguageDetection.LanguageDetector();
        detector.AddAllLanguages();
        return detector.Detect(context.JoinList(" "));
    }

    public MatchResult MatchInput(string transcribed, IList<string> truth)
    {
        var truthLower = truth.Select(val => val.ToLower()).ToList();
        var language = DetectLanguage(truthLower);
        var probabilityForLanguage = config.LanguageProbabilities[language];
        // Word matching only looks at the first two lines. If it fails, the remaining lines are
        // scored whole and the index is shifted by 2 so it counts from the start of truth.
        var result = this.GetTokenMatch(transcribed, truthLower.Take(2).ToList(), probabilityForLanguage);
        if (!result.IsMatch)
            return this.GetLineMatch(transcribed, truthLower.Skip(2).ToList(), probabilityForLanguage).OffsetBy(2);

        return result;
    }
    
    /// <summary>
    /// Returns the 1-based position of the best line within lines, and because of &gt;= a tie goes
    /// to the later line. With no lines, idx stays -1, so Index is 0 and the score is -1. Example:
    /// a best match at i=0 gives Index 1, which MatchInput offsets to 3, the third line of truth.
    /// </summary>
    private MatchResult GetLineMatch(string input, IList<string> lines, ProbabilityThreshold threshold)
    {
        var idx = -1;
        var line = string.Empty;
        var maxValue = -1;
        for (var i = 0; i < lines.Count; i++)
        {
            var score = FuzzySharp.Fuzz.Ratio(input, lines[i]);
            if (score >= maxValue)
            {
                maxValue = score;
                idx = i;
                line = lines[i];
            }
        }

        var result = new MatchResult(maxValue >= threshold.LineThreshold, maxValue, idx + 1, line, MatchingType.Line);
        LogMessages.LogMatchingResult(logger, result);
        return result;
    }

    private MatchResult GetTokenMatch(string input, IList<string> truth, ProbabilityThreshold threshold)
    {
        var trimmedInput = input.Trim();
        
        // Blank input or no lines gives a non-match with score and index -1 and leaves IndexOffset
        // unchanged.
        if (string.IsNullOrEmpty(trimmedInput) || truth.Count == 0)
            return new MatchResult(false, -1, -1, string.Empty, MatchingType.Token);
        
        var tokensInput = trimmedInput.Tokenize().Where(token => token.Type == TokenType.Word).ToList();
        
        // Words from the lines, minus those consumed by earlier matches.
        var tokensTruth = truth.Tokenize().Where(token => token.Type == TokenType.Word).Skip(IndexOffset).ToList();
        
        var max = -1;
        var idx = -1;
        var bestLine = string.Empty;

        // Each pass drops one more leading input word, so the tail of what was spoken is compared
        // with every truth window of the same word count. A suffix longer than the remaining truth
        // words gets no window.
        for (var startIdx = 0; startIdx < tokensInput.Count; startIdx++)
        {
            var inputSlice = tokensInput.Skip(startIdx).ToList();
            var size = inputSlice.Count;
            var partInput = inputSlice.JoinList(" ");
            for (var j = 0; j <= tokensTruth.Count - size; j++)
            {
                var partTruthList = tokensTruth.Skip(j).Take(size).ToList();
                var partTruth = partTruthList.JoinList(" ").Trim();

                int score;
                // With only short words TokenSortRatio is unreliable, so the window is compared by
                // plain ratio.
                if (partTruthList.All(token => token.Value.Length < 4)) {
                    score = FuzzySharp.Fuzz.Ratio(partInput, partTruth);
                }
                else
                {
                    // TokenSortRatio returns better results when 'in-between' tokens are missing.
                    score = FuzzySharp.Fuzz.TokenSortRatio(partInput, partTruth);
                }
                 
                // Only a strictly higher score replaces the best, so among ties the longest suffix
                // and the earliest window win.
                if (score <= max) continue;

                max = score;
                // Index of the window's last word, so the match points at the most recently spoken
                // word.
                idx = j + size - 1; 
                bestLine = partTruth;
            }
        }

        // Adding IndexOffset makes the index count from the first word of the lines. Example: with
        // offset 0, input "the quick brown" and truth words "the quick brown fox", window j=0
        // scores 100 and idx=2. Index is then 2 and IndexOffset becomes 3, which leaves only "fox"
        // for the next call.
        var result = new MatchResult(max >= threshold.TokenThreshold, max, idx + IndexOffset, bestLine, MatchingType.Token);
        if (result.IsMatch)
            IndexOffset = result.Index + 1;
        LogMessages.LogMatchingResult(logger, result);
        return result;
    }
}
