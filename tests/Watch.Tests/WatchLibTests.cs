/*
 * Exercises the WatchLib pieces that need no running service: saving and reading sync state,
 * protecting token values in the config file, shortening upload response bodies, display text for
 * sync choices, checks on service logon secrets, and reading the remote upload switch. Each test
 * builds its files inside a TempFolder, which deletes them on dispose. The secrets test changes
 * process-wide environment variables, which is why parallel runs are turned off for the assembly.
 */
using System.ComponentModel;
using WatchLib;
using Xunit;

// Tests set process-wide environment variables (the secrets), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Watch.Tests;

/// <summary>
/// Gives each test a fresh uniquely named directory under the system temp path, prefixed
/// "crwatch-", and removes it with all its contents on dispose.
/// </summary>
public sealed class TempFolder : IDisposable {
    public string Path { get; } = Directory.CreateTempSubdirectory("crwatch-").FullName;

    /// <summary>
    /// The Path property hides the System.IO.Path type inside this class, so the call has to spell
    /// out the full name.
    /// </summary>
    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose() => Directory.Delete(Path, true);
}

public class WatchLibTests {
    [Fact]
    public void SyncStateIsSavedReadBackAndRecoveredWhenDamaged() {
        using var temp = new TempFolder();
        // The "state" subfolder does not exist yet, so Write is expected to create the missing
        // directory itself.
        var path = temp.File("state/syncstate.json");
        var service = new SyncStateService(path);
        var completed = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        var state = new SyncState();
        state.MonitorStates[SyncStateService.NormalizePath("X/data/")] = new MonitorSyncState { LastSyncCompletedUtc = completed, RecentFiles = { ["Scan.stl"] = new FileFingerprint { Length = 4 } } };

        service.Write(state);

        // The entry was written under "X/data/" but is found under "x/DATA" in lower case, so keys
        // are expected to match whatever the case or the trailing slash.
        var read = service.Read().MonitorStates[SyncStateService.NormalizePath("x/DATA").ToLowerInvariant()];
        Assert.Equal(completed, read.LastSyncCompletedUtc);
        // Read back, the keys still compare case-insensitively.
        Assert.Equal(4, read.RecentFiles["SCAN.STL"].Length);

        // A damaged file is expected to read as an empty state, with its bytes kept beside it
        // under a ".bad" suffix.
        File.WriteAllText(path, "{ not json");
        Assert.Empty(service.Read().MonitorStates);
        Assert.Equal("{ not json", File.ReadAllText(path + ".bad"));
    }

    [Fact]
    public void ConfigTokenValuesAreProtectedInTheFileOnly() {
        using var temp = new TempFolder();
        var path = temp.File("config.json");
        var config = new Config { Tokens = [new Token { Name = "Prod", Value = "secret-value" }, new Token { Name = "Empty" }] };

        ConfigService.WriteConfig(config, path);

        // Only the file on disk is checked for the plain value; ReadConfig must hand the original
        // back, and a token with no value stays null.
        Assert.DoesNotContain("secret-value", File.ReadAllText(path));
        var read = ConfigService.ReadConfig(path);
        Assert.Equal("secret-value", read.Tokens[0].Value);
        Assert.Null(read.Tokens[1].Value);

        // A file written by hand with a plain value is still read as it is.
        File.WriteAllText(path, """{ "Tokens": [ { "Name": "Plain", "Value": "not-protected" } ] }""");
        Assert.Equal("not-protected", ConfigService.ReadConfig(path).Tokens[0].Value);
    }

    [Fact]
    public void UploadResponseDetailSummarizesBodies() {
        // A whitespace-only body becomes empty, and a line break collapses into a single space
        // ("a\r\nb" becomes "a b").
        Assert.Equal(string.Empty, UploadResponseDetail.Summarize("  \r\n"));
        Assert.Equal("a b", UploadResponseDetail.Summarize("a\r\nb"));

        // Assuming the 600 characters exceed MaxBodyCharacters, the summary keeps
        // MaxBodyCharacters of them plus the three dots of "...".
        var summary = UploadResponseDetail.Summarize(new string('x', 600));
        Assert.Equal(UploadResponseDetail.MaxBodyCharacters + 3, summary.Length);
        Assert.EndsWith("...", summary);
    }

    [Fact]
    public void SyncChoicesShowTheirDescriptions() {
        // The enum's type converter is expected to return display text such as "Past 2 Months"
        // rather than the member name.
        var converter = TypeDescriptor.GetConverter(typeof(SyncChoices));

        Assert.Equal("Past 2 Months", converter.ConvertToString(SyncChoices.PastTwoMonths));
        Assert.Equal("Since Last Sync", converter.ConvertToString(SyncChoices.SinceLastSync));
    }

    [Fact]
    public void ServiceAccessTokenNeedsWellFormedSecretsOnlyWithoutCurrentUser() {
        // With the current user chosen, no logon takes place and the returned handle is invalid.
        using (var handle = LoginWrapper.GetAccessTokenForService(true)) {
            Assert.True(handle.IsInvalid);
        }

        try {
            Environment.SetEnvironmentVariable(AppSecrets.ServiceUsername, null);
            Environment.SetEnvironmentVariable(AppSecrets.ServicePassword, "password");
            // With the current user not chosen, a missing username makes the call throw.
            Assert.Throws<InvalidOperationException>(() => LoginWrapper.GetAccessTokenForService(false));

            Environment.SetEnvironmentVariable(AppSecrets.ServiceUsername, @"CORP\svc\extra");
            var error = Assert.Throws<InvalidOperationException>(() => LoginWrapper.GetAccessTokenForService(false));
            Assert.Contains("DOMAIN\\user", error.Message);
        } finally {
            // Both variables are cleared even when an assert fails, so later tests start without
            // secrets.
            Environment.SetEnvironmentVariable(AppSecrets.ServiceUsername, null);
            Environment.SetEnvironmentVariable(AppSecrets.ServicePassword, null);
        }
    }

    [Fact]
    public void RemoteControlStateReadsTheUploadSwitch() {
        using var temp = new TempFolder();
        var path = temp.File("remotecontrol.json");
        var service = new RemoteControlStateService(path);

        // When there is no remote-control file, uploads count as enabled.
        Assert.True(service.Read().UploadEnabled);

        File.WriteAllText(path, """{ "Mode": "UploadsDisabled", "ReasonCode": "Maintenance" }""");
        var state = service.Read();
        Assert.False(state.UploadEnabled);
        Assert.Equal("Maintenance", state.ReasonCode);
    }
}
