/*
 * Turns file creation in one folder into queue items. The watcher raises Created on its own
 * thread; the handler filters by extension and enqueues the event paired with this folder's token,
 * which raises the queue's ItemEnqueued.
 */
namespace WatchService;

using Microsoft.Extensions.Logging;

/// <summary>
/// Watches the top level of one folder and queues each new file of a monitored type with the
/// folder's token.
/// </summary>
public sealed class FileWatcher : IDisposable {
    readonly FileSystemWatcher _watcher;
    readonly EventfulConcurrentQueue<KeyValuePair<FileSystemEventArgs, string>> _queue;
    readonly string _token;
    readonly ILogger<FileWatcher> _logger;

    public FileWatcher(string path, EventfulConcurrentQueue<KeyValuePair<FileSystemEventArgs, string>> queue, string token, ILogger<FileWatcher> logger) {
        _queue = queue;
        _token = token;
        _logger = logger;
        _watcher = new FileSystemWatcher(path) {
            IncludeSubdirectories = false,
            NotifyFilter = NotifyFilters.FileName
        };
        _watcher.Created += Watcher_Created;
        // Raising starts only after the handler is attached, so no early event is lost.
        _watcher.EnableRaisingEvents = true;
    }

    void Watcher_Created(object sender, FileSystemEventArgs e) {
        // Case is ignored, so an upper-case extension matches its lower-case entry.
        if (!WatchServiceCore.MonitoredFiletypes.Contains(Path.GetExtension(e.FullPath), StringComparer.OrdinalIgnoreCase)) {
            return;
        }

        _logger.LogInformation("File Watcher - File Enqueued: {File}", e.FullPath);
        _queue.Enqueue(new KeyValuePair<FileSystemEventArgs, string>(e, _token));
    }

    public void Dispose() {
        _watcher.Dispose();
    }
}
