namespace WatchLib;

using System;

/// <summary>
/// Secrets come from environment variables; each constant is the name of one.
/// </summary>
public static class AppSecrets {
    public const string ServiceUsername = "CRWATCH_SERVICE_USERNAME";
    public const string ServicePassword = "CRWATCH_SERVICE_PASSWORD";
    public const string UploadEndpoint = "CRWATCH_UPLOAD_ENDPOINT";

    public static string GetRequired(string name) {
        var value = Environment.GetEnvironmentVariable(name);
        if (string.IsNullOrWhiteSpace(value)) {
            throw new InvalidOperationException($"Secret '{name}' is not set.");
        }

        return value;
    }
}
