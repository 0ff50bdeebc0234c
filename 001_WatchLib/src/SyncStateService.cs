using System.IO;
using System.Text.Json;

namespace WatchLib
{
    /// <summary>
    /// Loads and saves the sync state as indented JSON, falling back to an empty state instead of
    /// failing.
    /// </summary>
    public class SyncStateService
    {
        private static readonly JsonSerializerOptions Options = new()
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true
        };

        private readonly string _statePath;

        public SyncStateService() : this(AppPaths.SyncStatePath)
        {
        }

        public SyncStateService(string statePath)
        {
            _statePath = statePath;
        }

        public SyncState Read()
        {
            // Creates the folder so a first run with no folder yet reads as a fresh state.
            Directory.CreateDirectory(Path.GetDirectoryName(_statePath)!);
            if (!File.Exists(_statePath))
            {
                return new SyncState();
            }

            try
            {
                var json = File.ReadAllText(_statePath);
                return JsonSerializer.Deserialize<SyncState>(json, Options) ?? new SyncState();
            }
            catch
            {
                var badPath = _statePath + ".bad";
                try
                {
                    // Keeps the damaged file as ".bad", overwriting any earlier copy; a failed
                    // copy is ignored.
                    File.Copy(_statePath, badPath, true);
                }
                catch
                {
                }

                return new SyncState();
            }
        }

        public void Write(SyncState state)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_statePath)!);
            var json = JsonSerializer.Serialize(state, Options);
            var tempPath = _statePath + ".tmp";
            // Writes a ".tmp" file first and then replaces the target, so an interrupted write
            // leaves the old state whole.
            File.WriteAllText(tempPath, json);
            File.Move(tempPath, _statePath, true);
        }

        /// <summary>
        /// Builds a comparison key: full path, no trailing separator, upper-cased, so "c:\data\"
        /// and "C:\Data" match.
        /// </summary>
        public static string NormalizePath(string path)
        {
            return Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .ToUpperInvariant();
        }
    }
}
