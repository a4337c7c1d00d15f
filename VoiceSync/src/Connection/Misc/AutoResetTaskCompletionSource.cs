/*
 * A TaskCompletionSource that can be completed again and again. Each completion finishes the
 * current Task and replaces it with a fresh pending one, so a caller sees the next event only if
 * it reads Task again after the previous one completed.
 */
namespace VoiceSync.Connection.Misc;

public class AutoResetTaskCompletionSource<T>
{
    private TaskCompletionSource<T> _tcs = new();
    public Task<T> Task => _tcs.Task;

    public void SetResult(T result)
    {
        // The swap happens before completing, so continuations that run inline on completion
        // already see the new pending Task.
        TaskCompletionSource<T> tcsToComplete = _tcs;
        _tcs = new TaskCompletionSource<T>();
        tcsToComplete.SetResult(result);
    }

    public void SetException(Exception exception)
    {
        TaskCompletionSource<T> tcsToComplete = _tcs;
        _tcs = new TaskCompletionSource<T>();
        tcsToComplete.SetException(exception);
    }

    public void SetCanceled()
    {
        TaskCompletionSource<T> tcsToComplete = _tcs;
        _tcs = new TaskCompletionSource<T>();
        tcsToComplete.SetCanceled();
    }
}
