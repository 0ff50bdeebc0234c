namespace WatchLib;

using System.IO;
using System.Text.Json;

/// <summary>
/// Reads and writes config.json. Token values are protected in the file only, through
/// TokenJsonConverter; the Config objects hold plain values.
/// </summary>
public static class ConfigService {
    static readonly JsonSerializerOptions Options = new() {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        Converters = { new TokenJsonConverter() }
    };

    /// <summary>
    /// A missing file gives a new Config with its defaults.
    /// </summary>
    public static Config ReadConfig(string path) {
        if (!File.Exists(path)) {
            return new Config();
        }

        return JsonSerializer.Deserialize<Config>(File.ReadAllText(path), Options) ?? new Config();
    }

    public static void WriteConfig(Config config, string path) {
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory)) {
            Directory.CreateDirectory(directory);
        }

        File.WriteAllText(path, JsonSerializer.Serialize(config, Options));
    }
}
