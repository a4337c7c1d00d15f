using System.Collections.Generic;
using VoiceSync.Types;

namespace VoiceSync.Interface;

/// <summary>
/// Interface for input matching algorithm
/// </summary>
public interface IMatcher
{
    /// <summary>
    /// Matches one transcription track against a truth track and returns the matching indices
    /// </summary>
    /// <param name="transcribed">Provided speech to text transcription</param>
    /// <param name="truth">Target text to gather the position for the transcription</param>
    /// <returns>Best match found for the given transcription</returns>
    MatchResult MatchInput(string transcribed, IList<string> truth);
    
    /// <summary>
    /// Reset the saved line context 
    /// </summary>
    void ResetContext();
}
