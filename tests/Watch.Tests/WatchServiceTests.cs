/*
 * Runs WatchServiceCore against real files in a temp folder and a local HTTP listener, covering
 * uploads of new files, the startup sync and its range rules, startup sync failures, the delete
 * pass, the remote upload switch, token name lookup and the control pipe. UploadListener sets the
 * upload endpoint variable that the core posts to and records each request. NewCore points the
 * core's config, sync-state and remote-control files into the same temp folder that WriteConfig
 * and WriteFile fill. Timing-driven tests poll through WaitUntil rather than sleeping for a fixed
 * time.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using WatchLib;
using WatchService;
using Xunit;

namespace Watch.Tests;

/// <summary>
/// An upload endpoint on 127.0.0.1 that records each request's Authorization header and body.
/// </summary>
public sealed class UploadListener : IDisposable {
    readonly HttpListener _listener = new();

    public ConcurrentQueue<(string Authorization, string Body)> Requests { get; } = new();

    public int StatusCode { get; set; } = 200;

    public UploadListener() {
        // Binding to port 0 lets the OS choose a free port, which is read and then released so the
        // HttpListener can claim it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/upload/";
        probe.Stop();
        _listener.Prefixes.Add(url);
        _listener.Start();
        // The core reads its upload URL from this variable, so requests reach this listener
        // instead of a real endpoint.
        Environment.SetEnvironmentVariable(AppSecrets.UploadEndpoint, url);
        // Requests are served in the background so the constructor returns at once.
        _ = Task.Run(ServeAsync);
    }

    /// <summary>
    /// Answers each request with the configured StatusCode and records it only after the response
    /// is closed. The loop stops once Dispose closes the listener.
    /// </summary>
    async Task ServeAsync() {
        while (_listener.IsListening) {
            var context = await _listener.GetContextAsync();
            using var reader = new StreamReader(context.Request.InputStream);
            var body = await reader.ReadToEndAsync();
            context.Response.StatusCode = StatusCode;
            context.Response.Close();
            Requests.Enqueue((context.Request.Headers["Authorization"] ?? string.Empty, body));
        }
    }

    /// <summary>
    /// Clears the endpoint variable so a later test does not post to a port that is now closed.
    /// </summary>
    public void Dispose() {
        _listener.Close();
        Environment.SetEnvironmentVariable(AppSecrets.UploadEndpoint, null);
    }
}

public class WatchServiceTests {
    /// <summary>
    /// Wires the core to an in-memory cache, null loggers and files in the temp folder; with no
    /// remote-control file written, uploads start out enabled.
    /// </summary>
    static WatchServiceCore NewCore(TempFolder temp) {
        return new WatchServiceCore(new MemoryCache(new MemoryCacheOptions()), NullLoggerFactory.Instance, NullLogger<WatchServiceCore>.Instance,
            new RemoteControlStateService(temp.File("remotecontrol.json")), temp.File("config.json"), new SyncStateService(temp.File("syncstate.json")));
    }

    /// <summary>
    /// Writes a config with one active monitor path on the "watched" folder, using token name
    /// "Prod" whose value is "prod-value". The callback can change the path before it is saved, and
    /// the folder path is returned. A second call reuses the existing folder and overwrites the
    /// config.
    /// </summary>
    static string WriteConfig(TempFolder temp, Action<MonitorPath>? change = null, int deleteAfterDays = 0) {
        var folder = Directory.CreateDirectory(temp.File("watched")).FullName;
        var monitorPath = new MonitorPath { SourcePath = folder, Active = true, Token = "Prod" };
        change?.Invoke(monitorPath);
        var config = new Config { DeleteAfterDays = deleteAfterDays, Tokens = [new Token { Name = "Prod", Value = "prod-value" }], MonitorPaths = [monitorPath] };
        ConfigService.WriteConfig(config, temp.File("config.json"));
        return folder;
    }

    /// <summary>
    /// Moves the last-write time back by age, because the sync range rules and the delete pass both
    /// work from that timestamp.
    /// </summary>
    static string WriteFile(string folder, string name, TimeSpan age) {
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, "data");
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow - age);
        return path;
    }

    /// <summary>
    /// Polls up to 200 times, 50 ms apart (about 10 seconds), then asserts once more so that a
    /// timeout fails the test.
    /// </summary>
    static async Task WaitUntil(Func<bool> condition) {
        for (var i = 0; i < 200 && !condition(); i++) {
            await Task.Delay(50);
        }

        Assert.True(condition());
    }

    [Fact]
    public async Task NewMonitoredFileIsUploadedWithItsTokenValue() {
        using var temp = new TempFolder();
        using var server = new UploadListener();
        var folder = WriteConfig(temp);
        var core = NewCore(temp);

        await core.StartAsync(CancellationToken.None);
        // Only the .stl file is expected to be uploaded; the .txt file written beside it must not
        // produce a request.
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "not monitored");
        File.WriteAllText(Path.Combine(folder, "scan.stl"), "solid");
        await WaitUntil(() => !server.Requests.IsEmpty);
        core.Stop();

        var (authorization, body) = Assert.Single(server.Requests);
        // The path names the token "Prod", and the upload must carry its value as a bearer token.
        Assert.Equal("Bearer prod-value", authorization);
        Assert.Contains("filename=scan.stl", body);
    }

    [Fact]
    public async Task StartupSyncUploadsFilesInRangeThenRecordsTheSyncAndResetsTheForcedRange() {
        using var temp = new TempFolder();
        using var server = new UploadListener();
        // A forced Past Week range on start: the 3-day-old file falls inside it and the 20-day-old
        // file does not.
        var folder = WriteConfig(temp, m => { m.SyncOnStart = true; m.SyncChoice = SyncChoices.PastWeek; m.ForceSelectedSyncRangeOnce = true; });
        WriteFile(folder, "recent.stl", TimeSpan.FromDays(3));
        WriteFile(folder, "old.stl", TimeSpan.FromDays(20));
        var core = NewCore(temp);

        await core.StartAsync(CancellationToken.None);
        // Once the forced flag is cleared in the saved config, the startup sync has finished.
        await WaitUntil(() => !ConfigService.ReadConfig(temp.File("config.json")).MonitorPaths[0].ForceSelectedSyncRangeOnce);
        core.Stop();

        Assert.Contains("filename=recent.stl", Assert.Single(server.Requests).Body);
        // Once the forced range has run, the choice falls back to Since Last Sync, and a
        // completion time is recorded under the folder's normalized key.
        Assert.Equal(SyncChoices.SinceLastSync, ConfigService.ReadConfig(temp.File("config.json")).MonitorPaths[0].SyncChoice);
        var state = new SyncStateService(temp.File("syncstate.json")).Read();
        Assert.NotNull(state.MonitorStates[SyncStateService.NormalizePath(folder)].LastSyncCompletedUtc);
    }

    [Theory]
    [InlineData("rejected")]
    [InlineData("unreachable")]
    [InlineData("logon failed")]
    public async Task FailedStartupSyncLeavesTheLastSyncUnrecorded(string failure) {
        using var temp = new TempFolder();
        using var server = new UploadListener { StatusCode = 500 };
        var folder = WriteConfig(temp, m => m.SyncOnStart = true);
        WriteFile(folder, "recent.stl", TimeSpan.FromHours(1));
        // Port 9 on the loopback address is expected to refuse the connection, so no request ever
        // reaches the listener.
        if (failure == "unreachable") {
            Environment.SetEnvironmentVariable(AppSecrets.UploadEndpoint, "http://127.0.0.1:9/upload/");
        } else if (failure == "logon failed") {
            // Without the service secrets the logon throws before any folder is scanned.
            var config = ConfigService.ReadConfig(temp.File("config.json"));
            config.UseCurrentUser = false;
            ConfigService.WriteConfig(config, temp.File("config.json"));
        }
        var core = NewCore(temp);

        await core.StartAsync(CancellationToken.None);
        // The wait lasts until one failure is counted and no sync job is still running.
        await WaitUntil(() => core.StartupSyncFailureCount == 1 && core.StartupSyncJobCount == 0);
        // The extra half second lets any late state write appear before the test checks that no
        // sync-state file exists.
        await Task.Delay(500);
        core.Stop();

        // Only the "rejected" case reaches the server, where it is answered with status 500.
        Assert.Equal(failure == "rejected" ? 1 : 0, server.Requests.Count);
        Assert.False(File.Exists(temp.File("syncstate.json")));
    }

    [Fact]
    public void StartupSyncRangeRules() {
        var now = DateTime.UtcNow;
        var lastSync = now.AddHours(-1);

        // A forced range wins over the last sync, except a forced Since Last Sync.
        Assert.True(WatchServiceCore.ShouldConsiderFileForStartupSync(now.AddDays(-3), SyncChoices.PastWeek, true, lastSync));
        // A forced Since Last Sync uses the last sync instead: a file from 3 days ago is older
        // than a sync from 1 hour ago, so it is skipped.
        Assert.False(WatchServiceCore.ShouldConsiderFileForStartupSync(now.AddDays(-3), SyncChoices.SinceLastSync, true, lastSync));
        // Without a forced range only files newer than the last sync count.
        Assert.False(WatchServiceCore.ShouldConsiderFileForStartupSync(now.AddDays(-3), SyncChoices.All, false, lastSync));
        // A file written now is newer than the last sync an hour ago, so it counts even without a
        // forced range.
        Assert.True(WatchServiceCore.ShouldConsiderFileForStartupSync(now, SyncChoices.All, false, lastSync));
        // The first sync falls back to the past day.
        Assert.True(WatchServiceCore.ShouldConsiderFileForStartupSync(now.AddHours(-2), SyncChoices.SinceLastSync, false, null));
        // With no recorded sync, the window is one day: 2 hours old passes, 2 days old does not.
        Assert.False(WatchServiceCore.ShouldConsiderFileForStartupSync(now.AddDays(-2), SyncChoices.SinceLastSync, false, null));

        // 40 days falls inside two months but outside one month.
        Assert.True(WatchServiceCore.ShouldSyncBySelectedRange(now.AddDays(-40), SyncChoices.PastTwoMonths));
        Assert.False(WatchServiceCore.ShouldSyncBySelectedRange(now.AddDays(-40), SyncChoices.PastMonth));
        // Since Last Sync sets no range of its own, so even a file written now does not match it.
        Assert.False(WatchServiceCore.ShouldSyncBySelectedRange(now, SyncChoices.SinceLastSync));
    }

    [Fact]
    public void DeletePassRemovesOnlyFilesOlderThanTheSetDays() {
        using var temp = new TempFolder();
        var folder = WriteConfig(temp, deleteAfterDays: 10);
        var old = WriteFile(folder, "old.stl", TimeSpan.FromDays(20));
        var recent = WriteFile(folder, "recent.stl", TimeSpan.FromDays(1));
        var core = NewCore(temp);

        // The core reads DeleteAfterDays from the config file, so it has to reload before each
        // delete pass.
        core.ReloadConfig();
        core.RunDeletePass();

        Assert.False(File.Exists(old));
        Assert.True(File.Exists(recent));

        // Setting DeleteAfterDays to 0 turns deletion off, so the same 20-day-old file survives.
        WriteConfig(temp, deleteAfterDays: 0);
        old = WriteFile(folder, "old.stl", TimeSpan.FromDays(20));
        core.ReloadConfig();
        core.RunDeletePass();
        Assert.True(File.Exists(old));
    }

    [Fact]
    public async Task RemoteSwitchKeepsTheCoreStopped() {
        using var temp = new TempFolder();
        WriteConfig(temp);
        var core = NewCore(temp);

        // While uploads are remotely disabled, StartAsync leaves the core stopped.
        File.WriteAllText(temp.File("remotecontrol.json"), """{ "Mode": "UploadsDisabled" }""");
        await core.StartAsync(CancellationToken.None);
        Assert.False(core.IsRunning);

        File.Delete(temp.File("remotecontrol.json"));
        await core.StartAsync(CancellationToken.None);
        Assert.True(core.IsRunning);

        // A start while uploads are disabled stops the running core, so the next start does not
        // add a second watcher beside the first.
        File.WriteAllText(temp.File("remotecontrol.json"), """{ "Mode": "UploadsDisabled" }""");
        // No watcher remains after a start made while uploads are disabled, and exactly one exists
        // after the next enabled start.
        await core.StartAsync(CancellationToken.None);
        Assert.Equal(0, core.FileWatcherCount);
        File.Delete(temp.File("remotecontrol.json"));
        await core.StartAsync(CancellationToken.None);
        Assert.Equal(1, core.FileWatcherCount);
        // The remote disable call stops a running core directly.
        core.ApplyRemoteUploadDisabled("Maintenance", "Uploads paused");
        Assert.False(core.IsRunning);
    }

    [Fact]
    public void TokenNamesResolveToTheirValues() {
        using var temp = new TempFolder();
        var config = new Config { Tokens = [new Token { Name = "Prod", Value = "prod-value" }, new Token { Name = "Blank", Value = " " }] };
        ConfigService.WriteConfig(config, temp.File("config.json"));
        var core = NewCore(temp);
        core.ReloadConfig();

        // Token names match without regard to case, a value that names no token is used as it
        // stands, and a whitespace-only token value resolves to empty.
        Assert.Equal("prod-value", core.ResolveTokenValue(new MonitorPath { Token = "PROD" }));
        Assert.Equal("literal-token", core.ResolveTokenValue(new MonitorPath { Token = "literal-token" }));
        Assert.Equal(string.Empty, core.ResolveTokenValue(new MonitorPath { Token = "Blank" }));
    }

    [Fact]
    public async Task ControlPipeAnswersTheUiCommands() {
        using var temp = new TempFolder();
        // Off Windows the pipe is a socket in the temp folder; one of its own keeps it apart from
        // the UI tests' pipe, whose tests may run at the same time.
        var tmpdir = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", temp.Path);
        try {
            await AnswerTheUiCommands(temp);
        } finally {
            // Restoring the previous value keeps later tests from putting their sockets in this
            // folder, which is deleted at the end.
            Environment.SetEnvironmentVariable("TMPDIR", tmpdir);
        }
    }

    static async Task AnswerTheUiCommands(TempFolder temp) {
        var core = NewCore(temp);
        var server = new ControlPipeServer(core, new RemoteControlStateService(temp.File("remotecontrol.json")), NullLogger<ControlPipeServer>.Instance, temp.File("config.json"));
        using var cts = new CancellationTokenSource();
        // The server runs until the token is cancelled; the await at the end waits for it to shut
        // down.
        var serving = server.RunAsync(cts.Token);
        var config = new Config { Tokens = [new Token { Name = "Prod", Value = "prod-value" }], MonitorPaths = [new MonitorPath { SourcePath = temp.Path, Active = true, Token = "Prod" }] };

        // The saved config is read back through the pipe, with the token value readable again.
        Assert.True((await PipeClient.SendAsync(PipeCommands.SaveConfig, config)).Success);
        var read = await PipeClient.SendForPayloadAsync<Config>(PipeCommands.GetConfig);
        Assert.Equal(temp.Path, read!.MonitorPaths[0].SourcePath);
        Assert.Equal("prod-value", read.Tokens[0].Value);

        Assert.True((await PipeClient.SendAsync(PipeCommands.StartMonitoring)).Success);
        // Start and stop commands are checked through the running flag that GetStatus reports.
        Assert.True((await PipeClient.SendForPayloadAsync<MonitorStatusDto>(PipeCommands.GetStatus))!.MonitoringRunning);
        Assert.True((await PipeClient.SendAsync(PipeCommands.StopMonitoring)).Success);
        Assert.False((await PipeClient.SendForPayloadAsync<MonitorStatusDto>(PipeCommands.GetStatus))!.MonitoringRunning);

        // Commands sent one right after another are each answered.
        for (var i = 0; i < 500; i++) {
            Assert.True((await PipeClient.SendAsync(PipeCommands.GetStatus)).Success);
        }

        // An unknown command fails, and the error names the command.
        var unknown = await PipeClient.SendAsync("Reboot");
        Assert.False(unknown.Success);
        Assert.Contains("Reboot", unknown.Error);

        cts.Cancel();
        await serving;
    }
}
