namespace WatchService;

using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// A concurrent queue that raises ItemEnqueued after each Enqueue, so a handler can wake up.
/// </summary>
public class EventfulConcurrentQueue<T> {
    readonly ConcurrentQueue<T> _queue = new();

    public event EventHandler? ItemEnqueued;

    public bool IsEmpty => _queue.IsEmpty;

    public int Count => _queue.Count;

    public void Enqueue(T item) {
        _queue.Enqueue(item);
        ItemEnqueued?.Invoke(this, EventArgs.Empty);
    }

    public bool TryDequeue([MaybeNullWhen(false)] out T result) {
        return _queue.TryDequeue(out result);
    }
}
