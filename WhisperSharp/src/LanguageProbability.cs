namespace WhisperSharp
{
    /// <summary>
    ///Contains both the language string (e.g. "en", "es") and the corresponding probability.
    /// </summary>
    public record LanguageProbability(string Language, float Probability)
    {
        /// <summary>
        /// Creates the <see cref="LanguageProbability"/> with <code>auto</code> and <code>0f</code>
        /// </summary>
        /// <returns>The <see cref="LanguageProbability"/> with <code>auto</code> and <code>0f</code></returns>
        public static LanguageProbability Default() => new LanguageProbability("auto", 0);
    }
}
