/*
 * Loads the transcriber with small generated models and checks how it filters text and picks a
 * language. Every test goes through LoadedTranscriber, which finishes LoadModel before any
 * Transcribe call. Each test then reads the entries of a ListLogger to see which path the
 * transcriber took.
 */
using VoiceSync.Config;
using VoiceSync.Transcriber;
using WhisperSharp.Logging;
using Xunit;

namespace VoiceSync.Tests;

public class TranscriberTests
{
    /// <summary>
    /// 32000 samples of a sine at amplitude 0.2, which is two seconds at 16 kHz; every call reuses
    /// the same array.
    /// </summary>
    private static readonly float[] Audio = Enumerable.Range(0, 32000).Select(i => MathF.Sin(i * 0.05f) * 0.2f).ToArray();

    private static async Task<VoiceSyncTranscriber> LoadedTranscriber(string modelDirectory, ListLogger<VoiceSyncTranscriber> logger)
    {
        var transcriber = new VoiceSyncTranscriber(new VoiceSyncConfig { VoiceSyncModelDirectory = modelDirectory }, logger);
        await transcriber.LoadModel();
        return transcriber;
    }

    [Fact]
    public async Task Bracketed_tags_are_filtered_out_and_words_kept()
    {
        // A model whose every token is a bracketed tag, such as [BLANK_AUDIO].
        var tagModel = Directory.CreateTempSubdirectory("voicesync-tags-").FullName;
        // The format string is used for every token the model can emit, so all decoded text is
        // bracketed tags and the filter should leave nothing.
        File.WriteAllBytes(Path.Combine(tagModel, "ggml-base.bin"), ModelHost.GgmlModelWriter.Create(tokenFormat: " [TAG_{0}]"));
        var logger = new ListLogger<VoiceSyncTranscriber>();

        using (var tags = await LoadedTranscriber(tagModel, logger))
        {
            Assert.Equal(string.Empty, tags.Transcribe(Audio, CancellationToken.None));
            Assert.True(logger.Entries.Contains("Filtered is empty"));
        }

        // The logger is shared with the tag model, so earlier entries are still there; the check
        // below looks for the exact filtered text, which the tag model never logged.
        using var words = await LoadedTranscriber(TestEnvironment.ModelDirectory, logger);
        var text = words.Transcribe(Audio, CancellationToken.None);
        // The text must begin with a w followed by digits.
        Assert.Matches(@"^w\d+", text);
        Assert.True(logger.Entries.Contains($"Filtered string to: {text}"));
        // A token that is already cancelled must end the call with OperationCanceledException
        // instead of returning text.
        Assert.Throws<OperationCanceledException>(() => words.Transcribe(Audio, new CancellationToken(canceled: true)));
    }

    [Fact]
    public async Task The_model_switches_once_to_the_language_of_the_script()
    {
        var whisperLog = new ListLogger<WhisperLogging>();
        // WhisperLogging.Instance is global, so the logger is set before loading; test
        // parallelization is off for the assembly, so no other test replaces it during this one.
        WhisperLogging.Instance.Logger = whisperLog;
        var logger = new ListLogger<VoiceSyncTranscriber>();
        using var transcriber = await LoadedTranscriber(TestEnvironment.ModelDirectory, logger);

        // Too short to be told apart from other languages.
        transcriber.SetLanguageOfText("ja");
        transcriber.Transcribe(Audio, CancellationToken.None);
        Assert.True(whisperLog.Entries.Contains("auto-detected language"));
        // "ja" is too short to identify, so no switch is logged and whisper keeps auto-detecting
        // the language.
        Assert.False(logger.Entries.Contains("Model changed"));

        const string script = "Guten Abend und herzlich willkommen zu den Nachrichten. Heute sprechen wir über das Wetter.";
        transcriber.SetLanguageOfText(script);
        // Setting the same script twice must still log the switch only once, as the count below
        // checks.
        transcriber.SetLanguageOfText(script);
        // Only whisper lines after this position are searched, so the earlier auto-detection does
        // not fail the last check.
        var whisperLines = whisperLog.Entries.Count;
        transcriber.Transcribe(Audio, CancellationToken.None);

        Assert.Equal(1, logger.Entries.CountOf("Model changed to de because it detected it with a probability of"));
        Assert.False(whisperLog.Entries.Contains("auto-detected language", whisperLines));
    }
}
