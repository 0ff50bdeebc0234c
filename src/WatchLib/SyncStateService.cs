namespace WatchLib;

using System;
using System.IO;
using System.Text.Json;

/// <summary>
/// Reads and writes the sync state file as indented JSON. All access is serialized on _gate, so
/// calls on one instance never interleave. A damaged file falls back to an empty state instead of
/// failing.
/// </summary>
public sealed class SyncStateService {
    static readonly JsonSerializerOptions Options = new() {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    readonly string _path;
    readonly object _gate = new();

    public SyncStateService() : this(AppPaths.SyncStatePath) {
    }

    public SyncStateService(string path) {
        _path = path;
    }

    public SyncState Read() {
        lock (_gate) {
            // Creates the folder so a first run with no folder yet reads as a fresh state.
            CreateDirectory();
            if (!File.Exists(_path)) {
                // A missing file or a JSON null both give a fresh empty state.
                return new SyncState();
            }

            try {
                using var stream = File.OpenRead(_path);
                var state = JsonSerializer.Deserialize<SyncState>(stream, Options);
                return state ?? new SyncState();
            } catch {
                try {
                    // Keeps the damaged file as ".bad", overwriting any earlier copy; a failed
                    // copy is ignored.
                    File.Copy(_path, _path + ".bad", true);
                } catch {
                }

                return new SyncState();
            }
        }
    }

    public void Write(SyncState state) {
        lock (_gate) {
            CreateDirectory();

            // The state is written to a temporary file and then moved over the target. A failure
            // part way through therefore leaves the previous file intact.
            var tempPath = _path + ".tmp";
            using (var stream = File.Create(tempPath)) {
                JsonSerializer.Serialize(stream, state, Options);
            }

            File.Move(tempPath, _path, overwrite: true);
        }
    }

    void CreateDirectory() {
        var directory = Path.GetDirectoryName(_path);
        if (!string.IsNullOrWhiteSpace(directory)) {
            Directory.CreateDirectory(directory);
        }
    }

    /// <summary>
    /// Used as a dictionary key: full path, no trailing separator, upper-cased, so "C:\data\" and
    /// "c:\Data" give the same key. A path that cannot be resolved is returned unchanged rather
    /// than throwing.
    /// </summary>
    public static string NormalizePath(string path) {
        try {
            return Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .ToUpperInvariant();
        } catch {
            return path;
        }
    }
}
