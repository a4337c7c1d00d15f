/*
 * Turns WaitHandle waits into Tasks. The timed WaitOneAsync registers a thread-pool wait whose
 * callback completes a TaskCompletionSource, and the other WaitOneAsync overloads forward to it.
 * WaitAnyAsync instead blocks a pool thread on WaitHandle.WaitAny and returns the signaled index.
 * A cancellation token completes either returned task as canceled.
 */
namespace VoiceSync.Connection.Extensions;

public static class WaitHandleExtension {
    public static Task<bool> WaitOneAsync(this WaitHandle handle, int millisecondsTimeout,
        CancellationToken cancellationToken = default) {
        if (handle == null) {
            throw new ArgumentNullException(nameof(handle));
        }

        var tcs = new TaskCompletionSource<bool>();

        // Passing true makes the callback run at most once; the result is true when the handle is
        // signaled and false on timeout.
        var rwh = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => {
            if (state == null) {
                Console.WriteLine("WaitOneAsync state is null");
                return;
            }

            ((TaskCompletionSource<bool>)state).TrySetResult(!timedOut);
        }, tcs, millisecondsTimeout, true);

        var ctr = cancellationToken.Register(() => {
            tcs.TrySetCanceled();
            rwh.Unregister(null);
        });


        // Once the task finishes, this continuation releases both registrations; Unwrap passes the
        // inner task's result, fault or cancellation through.
        return tcs.Task.ContinueWith((t) => {
            ctr.Dispose();
            rwh.Unregister(null);
            return t;
        }, cancellationToken).Unwrap();
    }

    public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout,
        CancellationToken cancellationToken = default) {
        // The cast truncates fractions, so 1.9 ms becomes 1, and an infinite TimeSpan becomes -1,
        // which means wait forever.
        return WaitOneAsync(handle, (int)timeout.TotalMilliseconds, cancellationToken);
    }

    public static Task WaitOneAsync(this WaitHandle handle, CancellationToken cancellationToken = default) {
        return WaitOneAsync(handle, Timeout.Infinite, cancellationToken);
    }

    public static Task<int> WaitAnyAsync(this WaitHandle[] waitHandles, CancellationToken cancellationToken = default) {
        if (waitHandles == null) {
            throw new ArgumentNullException(nameof(waitHandles));
        }

        if (waitHandles.Length == 0) {
            throw new ArgumentException("The waitHandles array must contain at least one element.", nameof(waitHandles));
        }

        var tcs = new TaskCompletionSource<int>();
        // Cancellation only completes the task; the worker thread stays in WaitAny until a handle
        // signals.
        var ctr = cancellationToken.Register(() => { tcs.TrySetCanceled(); }, false);

        ThreadPool.QueueUserWorkItem((_) => {
            try {
                var h = WaitHandle.WaitAny(waitHandles);
                tcs.TrySetResult(h);
            } catch (Exception e) {
                tcs.TrySetException(e);
            } finally {
                ctr.Dispose();
            }
        });

        return tcs.Task;
    }
}
