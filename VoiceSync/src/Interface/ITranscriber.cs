/*
 * Contract for turning float audio samples into text, with a language hint taken from text and a
 * model load step.
 */
using VoiceSync.Matching;

namespace VoiceSync.Interface;

public interface ITranscriber : IDisposable
{
    public string Transcribe(float[] samples, CancellationToken cancellationToken);

    /// <summary>
    /// Default overload that joins the sequence with JoinList using a space separator and forwards
    /// it to the string overload.
    /// </summary>
    public void SetLanguageOfText(IEnumerable<string> text)
    {
        SetLanguageOfText(text.JoinList(" "));
    }

    public void SetLanguageOfText(string text);

    public Task LoadModel();
}
