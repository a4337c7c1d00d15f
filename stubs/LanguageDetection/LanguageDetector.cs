// Stand-in for the LanguageDetection package, which is not served here (stubs/LanguageDetection):
// only the members VoiceSync calls. The detection itself is handed to SearchPioneer.Lingua; the
// languages are those of the embedded LanguageDetection.Profiles.<ISO 639-3 code> resources, each
// holding the Lingua name of its language.
using System.Reflection;
using Lingua;

namespace LanguageDetection;

/// <summary>
/// A language and how probable it is for the text, from 0 to 1.
/// </summary>
public record DetectedLanguage(string Language, double Probability);

public class LanguageDetector
{
    private static readonly Lazy<IReadOnlyDictionary<Language, string>> Profiles = new(ReadProfiles);

    private Lingua.LanguageDetector? detector;

    /// <summary>
    /// Detects among every language that has a profile.
    /// </summary>
    public void AddAllLanguages()
    {
        detector = LanguageDetectorBuilder.FromLanguages([.. Profiles.Value.Keys]).Build();
    }

    /// <summary>
    /// The ISO 639-3 code of the most probable language, or null when none can be told.
    /// </summary>
    public string? Detect(string text) => DetectAll(text).FirstOrDefault()?.Language;

    /// <summary>
    /// Every language with a probability above 0, the most probable first.
    /// </summary>
    public IEnumerable<DetectedLanguage> DetectAll(string text)
    {
        var languageDetector = detector ?? throw new InvalidOperationException("No languages have been added");
        return languageDetector.ComputeLanguageConfidenceValues(text)
            .Where(pair => pair.Value > 0)
            .OrderByDescending(pair => pair.Value)
            .Select(pair => new DetectedLanguage(Profiles.Value[pair.Key], pair.Value))
            .ToList();
    }

    private static IReadOnlyDictionary<Language, string> ReadProfiles()
    {
        const string prefix = "LanguageDetection.Profiles.";
        var assembly = Assembly.GetExecutingAssembly();
        return assembly.GetManifestResourceNames()
            .Where(name => name.StartsWith(prefix))
            .ToDictionary(name =>
            {
                using var reader = new StreamReader(assembly.GetManifestResourceStream(name)!);
                return Enum.Parse<Language>(reader.ReadToEnd().Trim());
            }, name => name[prefix.Length..]);
    }
}
