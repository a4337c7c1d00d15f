/*
 * Bounded buffer base that holds at most capacity items and drops the oldest when an add goes
 * over. Each public method takes one lock around the abstract storage calls, so subclasses need no
 * locking of their own. The padded copies work on a snapshot taken under that lock.
 */
using VoiceSync.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace VoiceSync.DataStructures;

public abstract class ConcurrentBuffer<T>
{
    private readonly int capacity;
    private readonly object _lock;
    private readonly ILogger logger;
    private bool _isOverflowing;

    /// <summary>
    /// Logs only when overflow starts, not on every overflowing add; an add that stays within
    /// capacity clears the flag.
    /// </summary>
    private bool IsOverflowing
    {
        set
        {
            bool oldValue = _isOverflowing;
            if (value && oldValue != value)
            {
                logger.LogBufferOverflow();
            }

            _isOverflowing = value;
        }
    }

    protected abstract T[] ToArrayInternal();

    protected abstract int Count();

    protected abstract void ClearInternal();

    protected abstract void AddInternal(params T[] items);

    protected abstract void RemoveFrontInternal(int count);

    protected ConcurrentBuffer(int capacity, ILogger logger)
    {
        this.capacity = capacity;
        this.logger = logger;
        _lock = new object();
    }

    public void Clear()
    {
        lock (_lock)
        {
            ClearInternal();
        }
    }

    public T[] ToArray()
    {
        lock (_lock)
        {
            return ToArrayInternal();
        }
    }

    /// <summary>
    /// Pads at the front up to minLength without ever truncating. Items [a, b] with minLength 4
    /// give [d, d, a, b]; a snapshot with at least minLength items is returned as is.
    /// </summary>
    public T[] ToFrontPaddedArray(int minLength, T defaultValue)
    {
        var items = ToArray();
        var padCount = int.Max(0, minLength - items.Length);
        return Enumerable.Repeat(defaultValue, padCount)
            .Concat(items)
            .ToArray();
    }

    /// <summary>
    /// Same as the front version but pads after the items, so [a, b] with minLength 4 gives [a, b,
    /// d, d].
    /// </summary>
    public T[] ToBackPaddedArray(int minLength, T defaultValue)
    {
        var items = ToArray();
        var padCount = int.Max(0, minLength - items.Length);
        return items
            .Concat(Enumerable.Repeat(defaultValue, padCount))
            .ToArray();
    }

    public void Add(params T[] items)
    {
        lock (_lock)
        {
            // Counted before adding, so totalCount is the size the buffer reaches right after
            // AddInternal.
            var totalCount = Count() + items.Length;
            AddInternal(items);
            // With capacity 10, 8 held and 4 added, the oldest 2 are removed after the add; an add
            // larger than capacity keeps only its own newest items.
            if (totalCount > capacity)
            {
                IsOverflowing = true;

                var overflowCount = totalCount - capacity;
                RemoveFrontInternal(overflowCount);
            }
            else
            {
                IsOverflowing = false;
            }
        }
    }
}
