using System.Threading.Tasks;

namespace VoiceSync.Interface;

/// <summary>
/// Interface to provide VoiceSync behavior
/// </summary>
public interface IVoiceSync
{
    /// <summary>
    /// Execute main loop of client
    /// </summary>
    Task Exec();
}
