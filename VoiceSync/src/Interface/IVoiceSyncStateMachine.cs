using System.Threading;
using System.Threading.Tasks;

namespace VoiceSync.Interface;

/// <summary>
/// Interface to provide state machine behavior for VoiceSync
/// </summary>
public interface IVoiceSyncStateMachine
{
    /// <summary>
    /// State Idle, main loop for initialized state
    /// </summary>
    /// <param name="cancellationToken">Cancellation token to stop the state machine</param>
    Task Idle(CancellationToken cancellationToken);

}
