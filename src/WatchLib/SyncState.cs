namespace WatchLib;

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

public enum RemoteControlMode {
    Normal = 0,
    UploadsDisabled = 1
}

/// <summary>
/// The persisted sync state: one entry per monitored folder, keyed by SyncStateService.NormalizePath.
/// </summary>
public sealed class SyncState {
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public Dictionary<string, MonitorSyncState> MonitorStates { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// Upload switch set remotely. Only Normal permits uploads, so any other mode counts as disabled.
/// </summary>
public sealed class RemoteControlState {
    public RemoteControlMode Mode { get; set; } = RemoteControlMode.Normal;

    public string ReasonCode { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public DateTime UpdatedUtc { get; set; }

    public bool UploadEnabled => Mode == RemoteControlMode.Normal;
}

public sealed class MonitorSyncState {
    public DateTime? LastSyncCompletedUtc { get; set; }

    /// <summary>
    /// Keys compare case-insensitively so that paths differing only in letter case map to the same
    /// entry. Reading fills this dictionary rather than replacing it, so that holds after a read
    /// too.
    /// </summary>
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public Dictionary<string, FileFingerprint> RecentFiles { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class FileFingerprint {
    public string RelativePath { get; set; } = string.Empty;

    public long Length { get; set; }

    public DateTime LastWriteTimeUtc { get; set; }

    public UploadRecord? LastUpload { get; set; }
}

public sealed class UploadRecord {
    public int HttpStatusCode { get; set; }

    public bool Succeeded { get; set; }

    public DateTime CompletedUtc { get; set; }

    public string Message { get; set; } = string.Empty;
}
