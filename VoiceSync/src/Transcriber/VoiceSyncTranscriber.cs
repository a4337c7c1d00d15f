using System.Text.RegularExpressions;
using LanguageDetection;
using Microsoft.Extensions.Logging;
using VoiceSync.Config;
using VoiceSync.Interface;
using VoiceSync.LanguageSupport;
using VoiceSync.Logging;
using WhisperSharp;
using WhisperSharp.OpenVINO;

namespace VoiceSync.Transcriber;

/// <summary>
/// Transcribes audio with the configured whisper model and follows the language of the script.
/// </summary>
public partial class VoiceSyncTranscriber(VoiceSyncConfig config, ILogger<VoiceSyncTranscriber> logger) : ITranscriber
{
    private WhisperFactory? Factory { get; set; }
    private WhisperProcessor? Processor { get; set; }

    /// <summary>
    /// The language the processor transcribes, "auto" until the script's language is known.
    /// </summary>
    private string Language { get; set; } = config.VoiceSyncLanguage;

    /// <summary>
    /// Whisper's bracketed non-speech tags, such as [BLANK_AUDIO] or [Music].
    /// </summary>
    [GeneratedRegex(@"\[[^\]]*\]")]
    private static partial Regex NonSpeechTag();

    public async Task LoadModel()
    {
        Factory = new WhisperFactory(config.VoiceSyncModelName, config.DeviceType == DeviceType.GPU);
        var builder = Factory.CreateBuilder().WithLanguage(config.VoiceSyncLanguage);
        if (config.OpenVinoDevice != OpenVinoDevice.NONE)
        {
            builder = builder.WithOpenVino(config.OpenVinoDevice);
        }
        Processor = await builder.Build();
    }

    public string Transcribe(float[] samples, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var segments = string.Join(" ", Processor!.Process(samples).Select(segment => segment.Trim()));
        cancellationToken.ThrowIfCancellationRequested();

        var filtered = NonSpeechTag().Replace(segments, string.Empty).Trim();
        if (filtered.Length == 0)
        {
            logger.LogFilter();
        }
        else
        {
            logger.LogFilter(filtered);
        }
        return filtered;
    }

    /// <summary>
    /// Switches the processor to the script's language once it is detected with a probability of
    /// at least ModelLanguageChangeProbabilityThreshold.
    /// </summary>
    public void SetLanguageOfText(string text)
    {
        var detector = new LanguageDetector();
        detector.AddAllLanguages();
        var detected = detector.DetectAll(text).FirstOrDefault();
        if (detected is null || detected.Probability < VoiceSyncConfig.ModelLanguageChangeProbabilityThreshold)
        {
            return;
        }

        var language = detected.Language.ConvertToTwoLetterIsoLanguageName();
        if (language == Language)
        {
            return;
        }

        Processor!.SetLanguage(language);
        Language = language;
        logger.LogModelChangedLanguage(language, (float)detected.Probability);
    }

    public void Dispose()
    {
        Factory?.Dispose();
        GC.SuppressFinalize(this);
    }
}
