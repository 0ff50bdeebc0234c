namespace WatchLib;

using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Reads the remote upload switch from its file; Mode may be stored as a name or a number.
/// </summary>
public sealed class RemoteControlStateService {
    static readonly JsonSerializerOptions Options = new() {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    readonly string _path;

    public RemoteControlStateService() : this(AppPaths.RemoteControlStatePath) {
    }

    public RemoteControlStateService(string path) {
        _path = path;
    }

    /// <summary>
    /// A missing file reads as Normal, so uploads are enabled.
    /// </summary>
    public RemoteControlState Read() {
        if (!File.Exists(_path)) {
            return new RemoteControlState();
        }

        return JsonSerializer.Deserialize<RemoteControlState>(File.ReadAllText(_path), Options) ?? new RemoteControlState();
    }
}
