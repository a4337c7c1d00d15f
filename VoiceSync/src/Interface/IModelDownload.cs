using System.Threading.Tasks;

namespace VoiceSync.Interface;

/// <summary>
/// Download OpenAI Whisper Model for faster whisper
/// </summary>
public interface IModelDownload
{
    /// <summary>
    /// Ensure if the given model from VoiceSyncConfig does exist in the Config runtime folder and download it otherwise
    /// </summary>
    Task EnsureIfModelAndEncoderExists();
    /// <summary>
    /// Download model independent from a possible existing model.
    /// </summary>
    Task DownloadModel();
    /// <summary>
    /// Download encoder model for CoreML for the used model
    /// </summary>
    Task DownloadCoreMLEncoder();
}
