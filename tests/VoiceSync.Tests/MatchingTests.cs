/*
 * Checks VoiceSyncMatching against a fixed five-line page, the tokenizer, the language-keyed
 * dictionary and ConcurrentQueueBuffer. The matcher keeps a position between calls: a match moves
 * it on, so later calls only look at words after the last match until ResetContext clears it. The
 * buffer tests cover a bounded queue that drops its oldest items and logs the first overflow,
 * padded copies of its contents, and copying while another thread keeps adding.
 */
using Microsoft.Extensions.Logging.Abstractions;
using VoiceSync.Config;
using VoiceSync.DataStructures;
using VoiceSync.LanguageSupport;
using VoiceSync.Matching;
using VoiceSync.Types;
using Xunit;

namespace VoiceSync.Tests;

public class MatchingTests
{
    private static readonly IList<string> VisibleLines =
    [
        "Good evening and welcome to the evening news.",
        "Tonight we talk about the weather.",
        "It will be sunny tomorrow with a light breeze.",
        "On the weekend rain moves in from the west.",
        "Temperatures stay mild for the season.",
    ];

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with a fresh matching
    /// context.
    /// </summary>
    private readonly VoiceSyncMatching matcher = new(new VoiceSyncConfig(), NullLogger<VoiceSyncMatching>.Instance);

    [Fact]
    public void Spoken_words_of_the_first_two_lines_match_the_last_word_spoken()
    {
        var result = matcher.MatchInput("welcome to the evening", VisibleLines);

        // Index 6 is "evening" counted from zero over the first two lines: Good 0, evening 1, and
        // 2, welcome 3, to 4, the 5, evening 6.
        Assert.Equal(new MatchResult(true, 100, 6, "welcome to the evening", MatchingType.Token), result);
    }

    [Fact]
    public void A_line_below_the_first_two_matches_as_a_line_offset_by_them()
    {
        var result = matcher.MatchInput("temperatures stay mild for the season", VisibleLines);

        Assert.True(result.IsMatch);
        Assert.Equal(MatchingType.Line, result.Type);
        // One-based within the lines below the first two, then offset by those two.
        Assert.Equal(5, result.Index);
        // The matched value is the whole line in lower case, punctuation kept.
        Assert.Equal("temperatures stay mild for the season.", result.Value);
    }

    [Fact]
    public void Words_that_are_not_in_the_script_do_not_match()
    {
        Assert.False(matcher.MatchInput("xylophone quartz", VisibleLines).IsMatch);
        // Unknown words and input of only spaces both give no match.
        Assert.False(matcher.MatchInput("  ", VisibleLines).IsMatch);
    }

    [Fact]
    public void Matched_words_are_skipped_until_the_context_is_reset()
    {
        Assert.Equal(6, matcher.MatchInput("welcome to the evening", VisibleLines).Index);

        // Counted on from the word after the last match.
        Assert.Equal(13, matcher.MatchInput("talk about the weather", VisibleLines).Index);
        // These words lie before the position reached, so they are no longer matched word by word.
        Assert.NotEqual(MatchingType.Token, matcher.MatchInput("good evening and welcome", VisibleLines).Type);

        matcher.ResetContext();
        // After the reset the search starts from the top again, and "welcome" is word 3.
        Assert.Equal(3, matcher.MatchInput("good evening and welcome", VisibleLines).Index);
    }

    [Fact]
    public void Tokenize_splits_words_and_punctuation_with_their_positions()
    {
        // Positions are offsets within each string, so "It" starts again at 0; spaces give no
        // tokens, and the apostrophe splits "It's" in two.
        var tokens = new[] { "Hello, world!", "It's late" }.Tokenize().ToList();

        Assert.Equal(
        [
            new Token(TokenType.Word, "Hello", 0), new Token(TokenType.Delimiter, ",", 5),
            new Token(TokenType.Word, "world", 7), new Token(TokenType.Delimiter, "!", 12),
            new Token(TokenType.Word, "It", 0), new Token(TokenType.Delimiter, "'", 2),
            new Token(TokenType.Word, "s", 3), new Token(TokenType.Word, "late", 5),
        ], tokens);
    }

    [Fact]
    public void Language_keys_of_two_and_three_letters_are_the_same()
    {
        // "eng" is stored under "en", and the keys keep their order of insertion.
        var probabilities = new LanguageProbability<int> { { "eng", 1 } };
        probabilities["de"] = 2;

        Assert.Equal(["en", "de"], probabilities.Keys);
        Assert.Equal(1, probabilities["en"]);
        Assert.Equal(2, probabilities["deu"]);
        // Removing by the three-letter code removes the two-letter entry.
        Assert.True(probabilities.Remove("eng"));
        Assert.False(probabilities.ContainsKey("en"));
    }
}

public class BufferTests
{
    [Fact]
    public void An_overflow_drops_the_oldest_and_is_logged_once()
    {
        var logger = new ListLogger<BufferTests>();
        // Capacity 5.
        var buffer = new ConcurrentQueueBuffer<int>(5, logger);

        buffer.Add(1, 2, 3);
        buffer.Add(4, 5, 6, 7);
        // Trace: 1, 2, 3 plus 4, 5, 6, 7 make seven, so 1 and 2 are dropped; adding 8 then drops
        // 3.
        buffer.Add(8);

        Assert.Equal([4, 5, 6, 7, 8], buffer.ToArray());
        // One add larger than the capacity keeps its own newest items.
        buffer.Add(9, 10, 11, 12, 13, 14);
        Assert.Equal([10, 11, 12, 13, 14], buffer.ToArray());
        // Three adds overflowed, yet only one entry was logged.
        Assert.Equal(1, logger.Entries.Count);
        Assert.True(logger.Entries.Contains("Buffer overflow"));
    }

    [Fact]
    public void Padding_fills_up_to_the_length_at_either_end()
    {
        var buffer = new ConcurrentQueueBuffer<int>(5, NullLogger.Instance);
        buffer.Add(1, 2);

        // With two items and length 4, two zeros are added in front or at the back.
        Assert.Equal([0, 0, 1, 2], buffer.ToFrontPaddedArray(4, 0));
        Assert.Equal([1, 2, 0, 0], buffer.ToBackPaddedArray(4, 0));
        // A length shorter than the contents returns all the contents, none cut off.
        Assert.Equal([1, 2], buffer.ToBackPaddedArray(1, 0));
    }

    [Fact]
    public async Task Padding_while_the_microphone_adds_takes_a_whole_copy()
    {
        // 48000 samples, with 256-sample adds as the recording thread would make them.
        var buffer = new ConcurrentQueueBuffer<float>(48000, NullLogger.Instance);
        using var stop = new CancellationTokenSource();
        var recording = Task.Run(() =>
        {
            while (!stop.IsCancellationRequested)
            {
                buffer.Add(new float[256]);
            }
        });

        // Each pass copies the buffer as the state machine does, while the adds go on.
        for (var i = 0; i < 1000; i++)
        {
            // The test passes if none of these copies throws while the adds go on.
            buffer.ToBackPaddedArray(17000, 0);
        }
        await stop.CancelAsync();
        await recording;
    }
}
