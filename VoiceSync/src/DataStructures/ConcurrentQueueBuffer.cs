/*
 * Queue-backed bounded buffer: items leave in insertion order, so trimming the front drops the
 * oldest. Locking is left to the base class.
 */
using Microsoft.Extensions.Logging;

namespace VoiceSync.DataStructures;

public class ConcurrentQueueBuffer<T>(int capacity, ILogger logger) : ConcurrentBuffer<T>(capacity, logger)
{
    private Queue<T> Queue { get; } = new();

    protected override T[] ToArrayInternal()
    {
        return Queue.ToArray();
    }

    protected override int Count()
    {
        return Queue.Count;
    }

    protected override void ClearInternal()
    {
        Queue.Clear();
    }

    protected override void AddInternal(params T[] items)
    {
        foreach (T item in items)
        {
            Queue.Enqueue(item);
        }
    }

    /// <summary>
    /// The base Add never asks for more than is held, since overflowCount is at most the count
    /// after adding.
    /// </summary>
    protected override void RemoveFrontInternal(int count)
    {
        for (var i = 0; i < count; i++)
        {
            Queue.Dequeue();
        }
    }
}
