namespace WatchLib;

using System.Collections.Generic;

/// <summary>
/// The settings the service runs with and the UI edits, saved as config.json.
/// </summary>
public class Config {
    public string Version { get; set; } = AppInfo.Version;

    /// <summary>
    /// True keeps the service's own identity; false logs on with the service secrets.
    /// </summary>
    public bool UseCurrentUser { get; set; } = true;

    /// <summary>
    /// 0 or less turns the delete pass off.
    /// </summary>
    public int DeleteAfterDays { get; set; }

    public List<Token> Tokens { get; set; } = new();

    public List<MonitorPath> MonitorPaths { get; set; } = new();
}

public class MonitorPath {
    public int ID { get; set; }

    public string SourcePath { get; set; } = string.Empty;

    public bool Active { get; set; }

    public bool SyncOnStart { get; set; }

    /// <summary>
    /// The name of one of the config's tokens.
    /// </summary>
    public string Token { get; set; } = string.Empty;

    public SyncChoices SyncChoice { get; set; } = SyncChoices.SinceLastSync;

    /// <summary>
    /// The next startup sync uses SyncChoice even when an earlier sync exists.
    /// </summary>
    public bool ForceSelectedSyncRangeOnce { get; set; }
}

public class Token {
    public string? Name { get; set; }

    public string? Value { get; set; }
}
