/*
 * Turns a CancellationToken into awaitable tasks: a token registration completes a
 * TaskCompletionSource, and the registration is disposed when the method ends.
 */
using System.Threading;
using System.Threading.Tasks;

namespace VoiceSync.StateMachine.Extensions;

public static class TaskExtension {
    /// <summary>
    /// On cancellation this throws OperationCanceledException without cancelling task, which keeps
    /// running; otherwise it returns task's result or rethrows its exception.
    /// </summary>
    public static async Task<T> WaitForTaskOrCancellation<T>(this Task<T> task, CancellationToken token)
    {
        var tcs = new TaskCompletionSource<bool>();
        await using var _ = token.Register(() => tcs.SetResult(true));

        if (task != await Task.WhenAny(task, tcs.Task))
        {
            throw new OperationCanceledException();
        }

        return await task;
    }
    
    /// <summary>
    /// Completes only by throwing, once the token is cancelled.
    /// </summary>
    public static async Task CancellationTask(this CancellationToken token)
    {
        var tcs = new TaskCompletionSource<bool>();
        await using var _ = token.Register(() => tcs.SetResult(true));
        await tcs.Task;
        throw new OperationCanceledException();
    }

}
