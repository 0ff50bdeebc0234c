namespace WatchLib;

using System;
using System.IO;
using System.Text.Json;

/// <summary>
/// Reads and writes the sync state file. All access is serialized on _gate, so calls on one
/// instance never interleave.
/// </summary>
public sealed class SyncStateService {
    readonly string _path;
    readonly object _gate = new();

    public SyncStateService() : this(AppPaths.SyncStatePath) {
    }

    public SyncStateService(string path) {
        _path = path;
    }

    public SyncState Read() {
        lock (_gate) {
            if (!File.Exists(_path)) {
                // A missing file or a JSON null both give a fresh empty state. Malformed JSON is
                // not caught here, so the exception reaches the caller.
                return new SyncState();
            }

            using var stream = File.OpenRead(_path);
            var state = JsonSerializer.Deserialize<SyncState>(stream);
            return state ?? new SyncState();
        }
    }

    public void Write(SyncState state) {
        lock (_gate) {
            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrWhiteSpace(directory)) {
                Directory.CreateDirectory(directory);
            }

            // The state is written to a temporary file and then moved over the target. A failure
            // part way through therefore leaves the previous file intact.
            var tempPath = _path + ".tmp";
            using (var stream = File.Create(tempPath)) {
                JsonSerializer.Serialize(stream, state, new JsonSerializerOptions { WriteIndented = true });
            }

            File.Move(tempPath, _path, overwrite: true);
        }
    }

    /// <summary>
    /// Used as a dictionary key. Trailing separators are trimmed so that "C:\data\" and "C:\data"
    /// give the same key. A path that cannot be resolved is returned unchanged rather than
    /// throwing.
    /// </summary>
    public static string NormalizePath(string path) {
        try {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        } catch {
            return path;
        }
    }
}
