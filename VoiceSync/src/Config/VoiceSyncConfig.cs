/*
 * Holds the speech-recognition settings: which model to use and where it is stored, the language
 * choice, per-language match thresholds, the device and fixed constants for audio buffering and a
 * local WebSocket connection. Defaults are set at construction. ApplyOptions then copies the
 * benchmark file and device from the run options, so IsBenchmark and DeviceType reflect those
 * options only after it has been called. The default thresholds come from the language profiles
 * built into the LanguageDetection assembly.
 */
using FuzzySharp;
using LanguageDetection;
using System;
using System.IO;
using System.Linq;
using VoiceSync.LanguageSupport;
using WhisperSharp.Ggml;
using WhisperSharp.OpenVINO;

namespace VoiceSync.Config;

public class VoiceSyncConfig
{
	public GgmlType VoiceSyncModel { get; set; } = GgmlType.Base;

	/// <summary>
	/// Reads the static VoiceSyncDirectory, which is set before any instance exists, so the default
	/// always sits under the application-data folder.
	/// </summary>
	public string VoiceSyncModelDirectory { get; set; } = Path.Combine(VoiceSyncDirectory, "Model");

	public string VoiceSyncLanguage { get; set; } = "auto";

	public LanguageProbability<ProbabilityThreshold> LanguageProbabilities { get; set; } = CreateDefaultProbabilities();


	public static string VoiceSyncDirectory { get; } = 
		Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obvoto", "VoiceSync");

	/// <summary>
	/// Full path of the model file, recomputed on each read, so it follows later changes to
	/// VoiceSyncModelDirectory or VoiceSyncModel.
	/// </summary>
	public string VoiceSyncModelName => Path.Combine(VoiceSyncModelDirectory, VoiceSyncModel.ToModelName());

	/// <summary>
	/// Base address the model files are downloaded from, by their ToModelName names.
	/// </summary>
	public string VoiceSyncModelDownloadAddress { get; set; } = "https://huggingface.co/ggerganov/whisper.cpp/resolve/main/";

	public const float ModelLanguageChangeProbabilityThreshold = 0.95f;
	public const int DefaultSampleRate = 16000;
	public const int DefaultBufferLengthInSeconds = 3;
	public const int CameraHubWebSocketPort = 1834;
    public const int CameraHubWebSocketPortRange = 10;
    public const string CameraHubProcessName = "Camera Hub";
	public const string CameraHubWebSocketBaseUri = "ws://127.0.0.1:";

	public void ApplyOptions(VoiceSyncOptions options) {
        BenchmarkFile = options.BenchmarkFile;
        DeviceType = options.Device;
	}

	/// <summary>
	/// Only ApplyOptions sets this. Until then it is null and IsBenchmark is false.
	/// </summary>
	public string? BenchmarkFile { get; private set; }
	public bool IsBenchmark => !string.IsNullOrEmpty(BenchmarkFile);

	public OpenVinoDevice OpenVinoDevice { get; set; }

	public DeviceType DeviceType { get; private set; }

    public bool UseLineBasedMatching { get; set; }

    /// <summary>
    /// Each embedded profile name loses its prefix to become a language code, so
    /// "LanguageDetection.Profiles.en" yields "en". Every code gets its own threshold record.
    /// </summary>
    private static LanguageProbability<ProbabilityThreshold> CreateDefaultProbabilities() {
        var supportedLanguageCodes =
	        typeof(LanguageDetector).Assembly
                .GetManifestResourceNames().Where(name => name.StartsWith("LanguageDetection.Profiles."))
                .Select(name => name.Substring("LanguageDetection.Profiles.".Length))
                .ToArray();
        var probabilities = new LanguageProbability<ProbabilityThreshold>();
        foreach (var pair in supportedLanguageCodes) {
            probabilities.Add(pair, ProbabilityThreshold.GenerateDefaultProbabilityThreshold());
        }
        return probabilities;
    }
}

public record ProbabilityThreshold(int TokenThreshold, int LineThreshold) {
    private const int DefaultTokenThreshold = 85;
    private const int DefaultLineThreshold = 75;

    /// <summary>
    /// Returns a new record holding 85 for tokens and 75 for lines.
    /// </summary>
    internal static ProbabilityThreshold GenerateDefaultProbabilityThreshold() {
        return new ProbabilityThreshold(DefaultTokenThreshold, DefaultLineThreshold);
    }
}
