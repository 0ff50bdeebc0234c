/*
 * Runs the folder-monitoring core: on start it loads config and persisted sync state, then under
 * the service identity creates a FileWatcher per usable folder and scans SyncOnStart folders for
 * files to upload. Live change events flow through _eventArgsQueue to QueueHandlerAsync, woken by
 * _uploadSignal, while scanned files flow through _syncFilesQueue to SyncQueueHandlerAsync, which
 * polls every 100 ms. The remote control state is checked before each upload. When no scan jobs
 * remain and the sync queue is empty, a failure-free startup sync stamps LastSyncCompletedUtc and
 * resets one-time forced ranges. Stop cancels both loops, disposes the watchers and drains both
 * queues.
 */
namespace WatchService;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Security.Principal;
using WatchLib;

public class WatchServiceCore {
    readonly ILogger<WatchServiceCore> _logger;
    readonly ILoggerFactory _loggerFactory;
    readonly Func<bool, IFileUploader> _fileUploadFactory;
    readonly string _configPath;

    /// <summary>
    /// Replaced in StartAsync by the factory result for the configured UseCurrentUser value, so
    /// each start uses an uploader matching the current config.
    /// </summary>
    IFileUploader _fileUpload = new FileUploadWrapper();
    Config _config = new();
    List<FileWatcher> _fileWatchers = new();

    /// <summary>
    /// Live change events paired with the folder's resolved token; watchers are handed this queue,
    /// and StartAsync subscribes to its ItemEnqueued event to wake QueueHandlerAsync.
    /// </summary>
    EventfulConcurrentQueue<KeyValuePair<FileSystemEventArgs, string>> _eventArgsQueue = new();
    /// <summary>
    /// Files found by FolderSyncAsync scans, paired with the folder's token, and taken one at a
    /// time by SyncQueueHandlerAsync.
    /// </summary>
    ConcurrentQueue<KeyValuePair<FileInfo, string>> _syncFilesQueue = new();
    /// <summary>
    /// Initial count 0 and maximum 1, so any number of enqueues before the handler wakes collapse
    /// into one release and one drain of the whole live queue.
    /// </summary>
    readonly SemaphoreSlim _uploadSignal = new(0, 1);

    /// <summary>
    /// Number of folder scans still running; raised before each scan task is queued and lowered in
    /// its finally, so startup sync is not judged complete while a scan may still enqueue files.
    /// </summary>
    int _startupSyncJobCount = 0;
    /// <summary>
    /// Any nonzero value at completion leaves LastSyncCompletedUtc unchanged, so the next start
    /// covers the same range again.
    /// </summary>
    int _startupSyncFailureCount = 0;
    /// <summary>
    /// Guards IsRunning and _monitoringCts so concurrent start and stop requests each see one
    /// consistent transition.
    /// </summary>
    readonly object _lifecycleLock = new();
    CancellationTokenSource? _monitoringCts;
    readonly SyncStateService _syncStateService;
    readonly RemoteControlStateService _remoteControlStateService;
    /// <summary>
    /// Held while CompleteStartupSync stamps folder entries and writes the state file.
    /// </summary>
    readonly object _syncStateLock = new();
    SyncState _syncState = new();
    /// <summary>
    /// Range used for a folder set to SinceLastSync that has no recorded sync time yet.
    /// </summary>
    static readonly SyncChoices FirstSyncFallbackChoice = SyncChoices.PastDay;
    // The file types that the startup sync and the live FileWatcher upload.
    internal static readonly string[] MonitoredFiletypes = [".ad1", ".ad2", ".env", ".stl", ".ttl", ".veh"];

    /// <summary>
    /// Precompiled log delegates; each takes the logger, its message arguments and an optional
    /// exception.
    /// </summary>
    static readonly Action<ILogger, int, int, Exception?> ClearedPendingUploads = LoggerMessage.Define<int, int>(LogLevel.Information, new EventId(0, nameof(ClearedPendingUploads)), "Cleared pending uploads. LiveUploadCount={LiveUploadCount}, StartupSyncUploadCount={StartupSyncUploadCount}");
    static readonly Action<ILogger, string, Exception?> FileUploadEndpoint = LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, nameof(FileUploadEndpoint)), "File upload endpoint: {Endpoint}");
    static readonly Action<ILogger, bool, string, Exception?> StartedImpersonationSession = LoggerMessage.Define<bool, string>(LogLevel.Information, new EventId(0, nameof(StartedImpersonationSession)), "Started impersonation session. UseCurrentUser: {UseCurrentUser}, Identity: {Identity}");
    static readonly Action<ILogger, string, Exception?> FileWatcherStartingAdd = LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, nameof(FileWatcherStartingAdd)), "File Watcher - Starting Add: {Path}");
    static readonly Action<ILogger, string, Exception?> FileWatcherAdded = LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, nameof(FileWatcherAdded)), "File Watcher - Added Successfully: {Path}");
    static readonly Action<ILogger, DateTime, Exception?> StartupSyncCompleted = LoggerMessage.Define<DateTime>(LogLevel.Information, new EventId(0, nameof(StartupSyncCompleted)), "Startup sync completed. LastSyncCompletedUtc: {LastSync}");
    static readonly Action<ILogger, string, Exception?> FolderSyncStarted = LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, nameof(FolderSyncStarted)), "Folder Sync - Job Started: {Folder}");
    static readonly Action<ILogger, string, SyncChoices, Exception?> SinceLastSyncFallback = LoggerMessage.Define<string, SyncChoices>(LogLevel.Information, new EventId(0, nameof(SinceLastSyncFallback)), "Since Last Sync selected for {Folder}, but no previous sync exists. Falling back to {FallbackChoice}.");
    static readonly Action<ILogger, string, int, Exception?> FolderSyncFinished = LoggerMessage.Define<string, int>(LogLevel.Information, new EventId(0, nameof(FolderSyncFinished)), "Folder Sync - Job Finished: {Folder}. Remaining sync jobs: {Remaining}");
    static readonly Action<ILogger, string, Exception?> FileEnqueuedToSync = LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, nameof(FileEnqueuedToSync)), "File Enqueued to Sync: {File}");
    static readonly Action<ILogger, string, DateTime, int, Exception?> DeletingFile = LoggerMessage.Define<string, DateTime, int>(LogLevel.Information, new EventId(0, nameof(DeletingFile)), "Deleting file. File: {File}, LastWriteTime: {LastWriteTime}, DeleteAfterDays: {DeleteAfterDays}");
    static readonly Action<ILogger, string, Exception?> FileDeleted = LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, nameof(FileDeleted)), "File deleted: {File}");
    static readonly Action<ILogger, string, Exception?> RunningDeletePass = LoggerMessage.Define<string>(LogLevel.Information, new EventId(0, nameof(RunningDeletePass)), "Running delete pass on: {Folder}");

    /// <summary>
    /// Written only under _lifecycleLock: true from the moment StartAsync claims the start, false
    /// as soon as Stop begins.
    /// </summary>
    public bool IsRunning { get; private set; }

    public WatchServiceCore(IMemoryCache memCache, ILoggerFactory loggerFactory, ILogger<WatchServiceCore> logger, RemoteControlStateService remoteControlStateService)
        : this(memCache, loggerFactory, logger, remoteControlStateService, AppPaths.ConfigPath, new SyncStateService()) {
    }

    /// <summary>
    /// Builds each uploader as a FileUploadWrapper for the UseCurrentUser flag it is called with.
    /// </summary>
    public WatchServiceCore(IMemoryCache memCache, ILoggerFactory loggerFactory, ILogger<WatchServiceCore> logger, RemoteControlStateService remoteControlStateService, string configPath, SyncStateService syncStateService)
        : this(memCache, loggerFactory, logger, remoteControlStateService, configPath, syncStateService, useCurrentUser => new FileUploadWrapper(useCurrentUser))
    {
    }

    /// <summary>
    /// The factory is called once per start with the config's UseCurrentUser value, so a different
    /// IFileUploader can be supplied here.
    /// </summary>
    internal WatchServiceCore(IMemoryCache memCache, ILoggerFactory loggerFactory, ILogger<WatchServiceCore> logger, RemoteControlStateService remoteControlStateService, string configPath, SyncStateService syncStateService, Func<bool, IFileUploader> fileUploadFactory) {
        _loggerFactory = loggerFactory;
        _logger = logger;
        _remoteControlStateService = remoteControlStateService;
        _configPath = configPath;
        _syncStateService = syncStateService;
        _fileUploadFactory = fileUploadFactory;
    }

    RemoteControlState GetRemoteControlState() {
        return _remoteControlStateService.Read();
    }

    /// <summary>
    /// Reads the remote control state on every call, so a change made while running applies to the
    /// next upload; only Normal mode counts as enabled, and any other mode logs its reason code and
    /// message.
    /// </summary>
    bool UploadsAreEnabled() {
        var state = GetRemoteControlState();
        if (state.UploadEnabled) {
            return true;
        }

        _logger.LogWarning("Uploads are disabled remotely. ReasonCode={ReasonCode}, Message={Message}", state.ReasonCode, state.Message);
        return false;
    }


    /// <summary>
    /// Setup runs inline; the method returns once watchers exist and both queue loops have been
    /// launched, and those loops keep running until the linked token is cancelled.
    /// </summary>
    public async Task StartAsync(CancellationToken stoppingToken) {
        // The remote switch is checked before the lifecycle lock. When uploads are disabled,
        // nothing is started and a running core is stopped, so IsRunning is false.
        if (!UploadsAreEnabled()) {
            _logger.LogWarning("Monitor core start skipped because uploads are disabled remotely.");
            Stop();
            return;
        }

        CancellationToken monitoringToken;

        lock (_lifecycleLock) {
            // A second start while running returns without touching watchers, queues or counters.
            if (IsRunning) {
                _logger.LogInformation("Start requested, but monitor core is already running.");
                return;
            }

            _monitoringCts?.Dispose();
            // Linked to stoppingToken, so host shutdown and Stop both cancel the same monitoring
            // token.
            _monitoringCts = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
            monitoringToken = _monitoringCts.Token;
            // Set inside the lock before any setup work, so a concurrent StartAsync returns early
            // even while this one is still loading config.
            IsRunning = true;
        }

        _logger.LogInformation("");
        _logger.LogInformation("*** Starting Service ***");

        try {
            // Order matters: the uploader needs _config.UseCurrentUser, and the scans started
            // during setup read _syncState.
            ReloadConfig();
            _syncState = _syncStateService.Read();
            _fileUpload = _fileUploadFactory(_config.UseCurrentUser);
            // Removing before adding keeps exactly one subscription across restarts; removing a
            // handler that was never added has no effect.
            _eventArgsQueue.ItemEnqueued -= EventArgsQueue_ItemEnqueued;
            _eventArgsQueue.ItemEnqueued += EventArgsQueue_ItemEnqueued;

            _startupSyncJobCount = 0; //reset in case this service is being restarted
            _startupSyncFailureCount = 0;

            // Setup catches its own errors, so a failed logon does not end the start: the queue
            // loops still launch, with the failure counted against startup sync.
            await RunImpersonatedSetupAsync(monitoringToken);

            // Setup cancelled midway can leave some watchers created, so Stop disposes them before
            // returning.
            if (monitoringToken.IsCancellationRequested) {
                Stop();
                return;
            }

            // Both loops are fire-and-forget; each ends when the monitoring token is cancelled,
            // and the sync loop also ends once startup sync completes.
            _ = Task.Run(() => QueueHandlerAsync(monitoringToken), monitoringToken);
            _ = Task.Run(() => SyncQueueHandlerAsync(monitoringToken), monitoringToken);
        } catch {
            // Stop clears IsRunning so a later StartAsync can try again, and the exception still
            // reaches the caller.
            Stop();
            throw;
        }
    }

    internal void ReloadConfig() {
        _config = ConfigService.ReadConfig(_configPath);
    }

    /// <summary>
    /// Maps a folder's token name to its value in the config's Tokens list, matched ignoring case.
    /// Example: name "site" with an entry "SITE" valued "abc" gives "abc". With no Tokens list, or
    /// with no matching entry, the name itself is returned; a blank name or a matching entry with a
    /// blank value gives an empty string, which makes SetupWatchersAsync skip the folder.
    /// </summary>
    internal string ResolveTokenValue(MonitorPath monitorPath) {
        if (_config.Tokens == null) {
            return monitorPath.Token;
        }

        if (string.IsNullOrWhiteSpace(monitorPath.Token)) {
            return string.Empty;
        }

        var matchingToken = _config.Tokens.FirstOrDefault(t => string.Equals(t.Name, monitorPath.Token, StringComparison.OrdinalIgnoreCase));
        if (matchingToken == null) {
            _logger.LogWarning("No matching token found for monitor path {Path}. Token name: {TokenName}", monitorPath.SourcePath, monitorPath.Token);
            return monitorPath.Token;
        }

        if (string.IsNullOrWhiteSpace(matchingToken.Value)) {
            _logger.LogWarning("Matching token has no value for monitor path {Path}. Token name: {TokenName}", monitorPath.SourcePath, monitorPath.Token);
            return string.Empty;
        }

        return matchingToken.Value;
    }


    /// <summary>
    /// Callable repeatedly and from several paths; it returns early only when nothing is running,
    /// no watchers or token source remain and both queues are empty, so leftover queued items are
    /// still cleared.
    /// </summary>
    public void Stop() {
        CancellationTokenSource? monitoringCts;

        lock (_lifecycleLock) {
            if (!IsRunning && _fileWatchers.Count == 0 && _monitoringCts == null && _eventArgsQueue.IsEmpty && _syncFilesQueue.IsEmpty) {
                _logger.LogInformation("Stop requested, but monitor core is already stopped.");
                return;
            }

            IsRunning = false;
            // The source is taken out under the lock and cancelled outside it, so a second Stop
            // finds null and neither cancels nor disposes it again.
            monitoringCts = _monitoringCts;
            _monitoringCts = null;
        }

        _logger.LogInformation("*** Stopping Service ***");

        try {
            monitoringCts?.Cancel();
        } catch (ObjectDisposedException) {
            // Already disposed by another stop path.
        }

        // Unsubscribing first means items enqueued while watchers are torn down no longer release
        // the upload signal.
        _eventArgsQueue.ItemEnqueued -= EventArgsQueue_ItemEnqueued;

        foreach (var fileWatcher in _fileWatchers) {
            fileWatcher.Dispose();
        }

        _fileWatchers.Clear();
        // Runs after the watchers are disposed, so items that arrived during shutdown are dropped
        // together with the startup-sync counters.
        ClearPendingUploads();

        monitoringCts?.Dispose();
        _logger.LogInformation("*** Service Stopped ***");
    }

    /// <summary>
    /// The reason is only logged; the core stops, and StartAsync will not restart it while the
    /// remote state keeps uploads disabled.
    /// </summary>
    public void ApplyRemoteUploadDisabled(string reasonCode, string message) {
        _logger.LogWarning("Applying remote upload disabled state. ReasonCode={ReasonCode}, Message={Message}", reasonCode, message);

        Stop();
    }


    /// <summary>
    /// Watchers and folder scans are created under the service identity. Errors are logged and not
    /// rethrown, so Start continues with whatever watchers were added; an error counts as a startup
    /// sync failure, so the missed range is synced again at the next start.
    /// </summary>
    async Task RunImpersonatedSetupAsync(CancellationToken stoppingToken) {
        try {
            // An empty handle when UseCurrentUser is set, otherwise a logon token; a failed logon
            // throws here and lands in the general catch, and the token is disposed when setup
            // ends.
            using var accessToken = LoginWrapper.GetAccessTokenForService(_config.UseCurrentUser);

            await WindowsIdentity.RunImpersonatedAsync(accessToken, async () => {
                // Checked inside the impersonated block, so a cancellation during logon ends setup
                // before any watcher is created.
                stoppingToken.ThrowIfCancellationRequested();

                if (_logger.IsEnabled(LogLevel.Information)) {
                    StartedImpersonationSession(_logger, _config.UseCurrentUser, GetCurrentIdentityName(), null);
                }

                await SetupWatchersAsync(stoppingToken);
            });
        } catch (OperationCanceledException ex) when (stoppingToken.IsCancellationRequested) {
            // Cancellation is logged but not counted as a failure; StartAsync checks the token
            // right afterwards and stops.
            _logger.LogInformation(ex, "Monitor setup canceled.");
        } catch (Exception ex) {
            _logger.LogError(ex, "Failed to start impersonation session. Watchers were not started.");
            Interlocked.Increment(ref _startupSyncFailureCount);
        }
    }

    /// <summary>
    /// Runs synchronously despite its signature; each folder is checked in order (active, non-blank
    /// path, existing directory, non-empty token) and skipped with a warning at the first check it
    /// fails.
    /// </summary>
    async Task SetupWatchersAsync(CancellationToken stoppingToken) {
        foreach (var monitorPath in _config.MonitorPaths) {
            stoppingToken.ThrowIfCancellationRequested();

            if (!monitorPath.Active)
                continue;

            FileWatcherStartingAdd(_logger, monitorPath.SourcePath, null);

            if (string.IsNullOrWhiteSpace(monitorPath.SourcePath)) {
                _logger.LogWarning("File Watcher skipped. Source path is empty.");
                continue;
            }

            if (!Directory.Exists(monitorPath.SourcePath)) {
                _logger.LogWarning("File Watcher skipped. Source path does not exist: {Path}", monitorPath.SourcePath);
                continue;
            }

            var tokenValue = ResolveTokenValue(monitorPath);
            if (string.IsNullOrWhiteSpace(tokenValue)) {
                _logger.LogWarning("File Watcher skipped. Token is missing for path: {Path}", monitorPath.SourcePath);
                continue;
            }

            try {
                // The watcher is given the shared live queue and this folder's resolved token.
                var fileWatcher = new FileWatcher(monitorPath.SourcePath, _eventArgsQueue, tokenValue, _loggerFactory.CreateLogger<FileWatcher>());
                _fileWatchers.Add(fileWatcher);
                FileWatcherAdded(_logger, monitorPath.SourcePath, null);
            } catch (Exception ex) {
                _logger.LogError(ex, "File Watcher - Add Error: {Path}", monitorPath.SourcePath);
                // A folder whose watcher cannot be created is not scanned for startup sync either.
                continue;
            }

            if (monitorPath.SyncOnStart) {
                // Computed here so the scan and CompleteStartupSync address the same MonitorStates
                // entry; for example "d:\logs\" gives "D:\LOGS".
                var monitorKey = SyncStateService.NormalizePath(monitorPath.SourcePath);
                // Raised before the task is queued; if it were raised inside the task, the sync
                // loop could see zero jobs and an empty queue and finish startup sync before the
                // scan began.
                Interlocked.Increment(ref _startupSyncJobCount);
                _ = Task.Run(() => FolderSyncAsync(monitorPath.SourcePath, monitorPath.SyncChoice, tokenValue, monitorPath.ForceSelectedSyncRangeOnce, monitorKey, stoppingToken), stoppingToken);
            }
        }

        await Task.CompletedTask;
    }


    /// <summary>
    /// Drains both queues, resets both startup counters and takes back any pending upload signal,
    /// counting dropped items for the log line.
    /// </summary>
    internal void ClearPendingUploads() {
        var liveUploadCount = 0;
        var startupSyncUploadCount = 0;

        while (_eventArgsQueue.TryDequeue(out _)) {
            liveUploadCount++;
        }

        while (_syncFilesQueue.TryDequeue(out _)) {
            startupSyncUploadCount++;
        }

        Interlocked.Exchange(ref _startupSyncJobCount, 0);
        Interlocked.Exchange(ref _startupSyncFailureCount, 0);

        // Zero-timeout waits take back a pending release, so a restarted QueueHandlerAsync does
        // not wake for discarded items; a disposed semaphore ends the loop.
        while (_uploadSignal.CurrentCount > 0) {
            try {
                _uploadSignal.Wait(0);
            } catch (ObjectDisposedException) {
                break;
            }
        }

        if (liveUploadCount > 0 || startupSyncUploadCount > 0) {
            ClearedPendingUploads(_logger, liveUploadCount, startupSyncUploadCount, null);
        }
    }

    internal int PendingLiveUploadCount => _eventArgsQueue.Count;

    internal int PendingStartupSyncUploadCount => _syncFilesQueue.Count;

    internal int StartupSyncJobCount => Volatile.Read(ref _startupSyncJobCount);

    internal int StartupSyncFailureCount => Volatile.Read(ref _startupSyncFailureCount);

    internal int FileWatcherCount => _fileWatchers.Count;

    internal void EnqueueLiveUpload(FileSystemEventArgs args, string token) {
        _eventArgsQueue.Enqueue(new KeyValuePair<FileSystemEventArgs, string>(args, token));
    }

    internal void EnqueueStartupSyncUpload(FileInfo file, string token) {
        _syncFilesQueue.Enqueue(new KeyValuePair<FileInfo, string>(file, token));
    }

    /// <summary>
    /// Overwrites both counters directly, outside the scan tasks that normally maintain them.
    /// </summary>
    internal void SetStartupSyncCounters(int activeJobs, int failureCount) {
        Interlocked.Exchange(ref _startupSyncJobCount, activeJobs);
        Interlocked.Exchange(ref _startupSyncFailureCount, failureCount);
    }

    void EventArgsQueue_ItemEnqueued(object? sender, EventArgs e) {
        // The count check and the Release are not atomic. When two racing enqueues both call
        // Release, the second finds the signal already set, which is all it needs.
        if (_uploadSignal.CurrentCount == 0) {
            try {
                _uploadSignal.Release();
            } catch (SemaphoreFullException) {
            }
        }
    }

    /// <summary>
    /// Each wake-up drains the whole live queue before waiting again; an item enqueued during a
    /// drain is either taken in the same pass or leaves the signal set for the next one.
    /// </summary>
    internal async Task QueueHandlerAsync(CancellationToken stoppingToken) {
        try {
            while (!stoppingToken.IsCancellationRequested) {
                await _uploadSignal.WaitAsync(stoppingToken);
                await ProcessLiveUploadQueueAsync();
            }
        } catch (OperationCanceledException ex) {
            // Cancelling WaitAsync is the normal way this loop ends.
            _logger.LogInformation(ex, "Upload queue handler stopped.");
        }
    }

    /// <summary>
    /// Items are taken one at a time; a missing file, disabled uploads or a thrown upload skip only
    /// that item, and a skipped item is not put back.
    /// </summary>
    internal async Task ProcessLiveUploadQueueAsync() {
        while (_eventArgsQueue.TryDequeue(out var queuedFile)) {
            try {
                var newFile = new FileInfo(queuedFile.Key.FullPath);

                // The file is looked up when processed, so one deleted or renamed after its event
                // was queued is dropped.
                if (!newFile.Exists) {
                    _logger.LogWarning("Queued file no longer exists: {File}", newFile.FullName);
                    continue;
                }

                // Checked per file, so a remote disable applies mid-drain; files skipped here are
                // discarded, not kept for later.
                if (!UploadsAreEnabled()) {
                    _logger.LogWarning("Live upload skipped because uploads are disabled remotely. File={File}", newFile.FullName);
                    continue;
                }

                // Sequential only (critical)
                await _fileUpload.UploadAsync(newFile.Name, newFile.FullName, queuedFile.Value);
            } catch (Exception ex) {
                _logger.LogError(ex, "Failed processing queued file upload.");
                // continue processing other items
            }
        }
    }

    /// <summary>
    /// Polls instead of waiting on a signal: a dequeued file is processed at once, otherwise the
    /// loop checks for completion and sleeps 100 ms. After completion it returns and is not
    /// restarted until the next StartAsync.
    /// </summary>
    internal async Task SyncQueueHandlerAsync(CancellationToken stoppingToken) {
        try {
            while (!stoppingToken.IsCancellationRequested) {
                if (_syncFilesQueue.TryDequeue(out var file)) {
                    await ProcessSyncFileAsync(file);
                    continue;
                }

                // Reached only when the queue was found empty, so completion waits until every
                // queued file has had its attempt.
                if (TryCompleteStartupSync()) {
                    return;
                }

                // Cancelling the token makes the delay throw, which ends the loop through the
                // catch below.
                await Task.Delay(100, stoppingToken);
            }
        } catch (OperationCanceledException ex) {
            _logger.LogInformation(ex, "Sync queue handler stopped due to cancellation.");
        }
    }

    /// <summary>
    /// Every outcome except success and a missing file raises the failure counter, which blocks the
    /// LastSyncCompletedUtc update.
    /// </summary>
    internal async Task ProcessSyncFileAsync(KeyValuePair<FileInfo, string> file) {
        var syncFile = file.Key;

        try {
            // A file that vanished after the scan is skipped without counting as a failure.
            if (!syncFile.Exists) {
                _logger.LogWarning("Sync file no longer exists: {File}", syncFile.FullName);
                return;
            }

            if (!UploadsAreEnabled()) {
                _logger.LogWarning("Startup sync upload skipped because uploads are disabled remotely. File={File}", syncFile.FullName);
                Interlocked.Increment(ref _startupSyncFailureCount);
                return;
            }

            // sequential only
            var uploadSucceeded = await _fileUpload.UploadAsync(syncFile.Name, syncFile.FullName, file.Value);
            if (!uploadSucceeded) {
                Interlocked.Increment(ref _startupSyncFailureCount);
            }
        } catch (Exception ex) {
            // A thrown upload counts as a failure too, so startup sync is not recorded as complete.
            _logger.LogError(ex, "Failed processing sync file upload: {File}", syncFile.FullName);
            Interlocked.Increment(ref _startupSyncFailureCount);
        }
    }

    /// <summary>
    /// Example: one job still running with an empty queue gives false, since that scan may still
    /// enqueue; zero jobs and an empty queue gives true and runs CompleteStartupSync, so with no
    /// SyncOnStart folders completion happens on the first poll.
    /// </summary>
    internal bool TryCompleteStartupSync() {
        if (_startupSyncJobCount > 0 || !_syncFilesQueue.IsEmpty) {
            return false;
        }

        CompleteStartupSync();
        _logger.LogInformation("Sync queue handler stopped. No startup sync work remains.");
        return true;
    }

    /// <summary>
    /// With any failure both the sync state and the forced ranges stay untouched, so the next start
    /// repeats the same range; otherwise one shared UTC time is stamped on each active SyncOnStart
    /// folder, the state is saved, and one-time forced ranges are cleared.
    /// </summary>
    void CompleteStartupSync() {
        if (_startupSyncFailureCount > 0) {
            _logger.LogWarning("Startup sync completed with {FailureCount} failed uploads. LastSyncCompletedUtc was not updated.", _startupSyncFailureCount);
            return;
        }

        // One timestamp for all folders; the next SinceLastSync scan takes only files written
        // strictly after it.
        var completedUtc = DateTime.UtcNow;

        lock (_syncStateLock) {
            foreach (var monitorPath in _config.MonitorPaths) {
                if (!monitorPath.Active || !monitorPath.SyncOnStart) {
                    continue;
                }

                var monitorKey = SyncStateService.NormalizePath(monitorPath.SourcePath);
                var monitorState = GetMonitorState(monitorKey);
                monitorState.LastSyncCompletedUtc = completedUtc;
            }

            // The whole state is written, including entries for folders not synced in this run.
            _syncStateService.Write(_syncState);
        }

        ResetForcedSyncRanges();

        StartupSyncCompleted(_logger, completedUtc, null);
    }

    /// <summary>
    /// A forced range is one-shot: after a successful startup sync each flagged folder is switched
    /// to SinceLastSync, and the config file is rewritten only if at least one folder changed.
    /// </summary>
    void ResetForcedSyncRanges() {
        var configChanged = false;

        foreach (var monitorPath in _config.MonitorPaths) {
            if (!monitorPath.ForceSelectedSyncRangeOnce) {
                continue;
            }

            monitorPath.ForceSelectedSyncRangeOnce = false;
            monitorPath.SyncChoice = SyncChoices.SinceLastSync;
            configChanged = true;
        }

        if (!configChanged) {
            return;
        }

        ConfigService.WriteConfig(_config, _configPath);
        _logger.LogInformation("Forced sync ranges reset. Future startup syncs will use Since Last Sync.");
    }

    /// <summary>
    /// Scans only the folder's top level and enqueues each monitored file that passes the date
    /// rule; a cancellation between files lands in the general catch and counts as a failure too.
    /// </summary>
    async Task FolderSyncAsync(string folder, SyncChoices syncOption, string token, bool forceSelectedRange, string monitorKey, CancellationToken stoppingToken) {
        try {
            FolderSyncStarted(_logger, folder, null);

            if (!Directory.Exists(folder)) {
                _logger.LogWarning("Folder Sync skipped. Folder does not exist: {Folder}", folder);
                return;
            }

            var monitorState = GetMonitorState(monitorKey);
            // Only logged here; the fallback itself happens in ShouldConsiderFileForStartupSync,
            // which sees the missing timestamp.
            if (syncOption == SyncChoices.SinceLastSync && !monitorState.LastSyncCompletedUtc.HasValue) {
                SinceLastSyncFallback(_logger, folder, FirstSyncFallbackChoice, null);
            }

            var directory = new DirectoryInfo(folder);

            foreach (var file in directory.GetFiles()) {
                stoppingToken.ThrowIfCancellationRequested();
                QueueEligibleFileForStartupSync(file, MonitoredFiletypes, syncOption, forceSelectedRange, monitorKey, token);
            }
        } catch (Exception ex) {
            // A failed scan counts as a failure, so its unscanned files are synced at the next start.
            _logger.LogError(ex, "Folder Sync failed for folder: {Folder}", folder);
            Interlocked.Increment(ref _startupSyncFailureCount);
        } finally {
            // Runs on every exit, including the missing-folder return and errors, so the sync loop
            // is not left waiting on a finished scan.
            var remaining = Interlocked.Decrement(ref _startupSyncJobCount);
            // The count can go below zero if ClearPendingUploads or SetStartupSyncCounters reset
            // it while a scan was running; it is clamped back to zero.
            if (remaining < 0) {
                _logger.LogWarning("Sync job counter went below zero. Resetting to zero.");
                Interlocked.Exchange(ref _startupSyncJobCount, 0);
                remaining = 0;
            }

            FolderSyncFinished(_logger, folder, remaining, null);
        }
    }

    /// <summary>
    /// Checks the extension first, then the date rule; an error on one file is logged and neither
    /// stops the scan nor counts as a failure.
    /// </summary>
    void QueueEligibleFileForStartupSync(FileInfo file, string[] extensions, SyncChoices syncOption, bool forceSelectedRange, string monitorKey, string token) {
        try {
            // FileInfo.Extension includes the dot, matching the list entries; for example
            // "run.STL" gives ".STL", which matches ".stl" ignoring case.
            if (!extensions.Contains(file.Extension, StringComparer.OrdinalIgnoreCase)) {
                return;
            }

            if (!ShouldConsiderFileForStartupSync(file, syncOption, forceSelectedRange, monitorKey)) {
                return;
            }

            FileEnqueuedToSync(_logger, file.FullName, null);
            _syncFilesQueue.Enqueue(new KeyValuePair<FileInfo, string>(file, token));
        } catch (Exception ex) {
            _logger.LogError(ex, "Failed evaluating file for sync: {File}", file.FullName);
        }
    }

    bool ShouldConsiderFileForStartupSync(FileInfo file, SyncChoices syncOption, bool forceSelectedRange, string monitorKey) {
        if (!file.Exists) {
            return false;
        }

        var lastWriteUtc = file.LastWriteTimeUtc;
        var monitorState = GetMonitorState(monitorKey);

        return ShouldConsiderFileForStartupSync(lastWriteUtc, syncOption, forceSelectedRange, monitorState.LastSyncCompletedUtc);
    }

    /// <summary>
    /// A forced range wins over the last sync time, unless the range is SinceLastSync itself. With no
    /// previous sync, the fallback is PastDay.
    /// </summary>
    internal static bool ShouldConsiderFileForStartupSync(DateTime lastWriteUtc, SyncChoices syncOption, bool forceSelectedRange, DateTime? lastSyncCompletedUtc) {
        if (forceSelectedRange && syncOption != SyncChoices.SinceLastSync) {
            return ShouldSyncBySelectedRange(lastWriteUtc, syncOption);
        }

        if (lastSyncCompletedUtc.HasValue) {
            // Strict comparison: with the last sync at 10:00, a file written at 10:05 is taken and
            // one written at exactly 10:00 is not.
            return lastWriteUtc > lastSyncCompletedUtc.Value;
        }

        return ShouldSyncBySelectedRange(lastWriteUtc, FirstSyncFallbackChoice);
    }


    /// <summary>
    /// TimeSpan.Days truncates toward zero, so 23 h gives 0 and 47 h gives 1. The bounds are looser
    /// than the names suggest: "PastWeek" accepts up to 7 days and 23 hours. A future timestamp
    /// gives a negative value and always passes.
    /// </summary>
    internal static bool ShouldSyncBySelectedRange(DateTime fileDateUtc, SyncChoices syncOption) {
        // Example: a file written 30 days and 5 hours ago gives Days 30, which passes PastMonth
        // (under 31) but fails PastWeek.
        var diffDays = (DateTime.UtcNow - fileDateUtc).Days;

        // ShouldConsiderFileForStartupSync never passes SinceLastSync here, since its forced path
        // excludes it and its fallback is PastDay.
        return syncOption switch {
            SyncChoices.All => true,
            SyncChoices.PastDay => diffDays == 0,
            SyncChoices.PastWeek => diffDays < 8,
            SyncChoices.PastMonth => diffDays < 31,
            SyncChoices.PastTwoMonths => diffDays < 62,
            SyncChoices.PastThreeMonths => diffDays < 93,
            SyncChoices.SinceLastSync => false,
            _ => false
        };
    }

    /// <summary>
    /// Creates and stores an empty entry on first use, so the next state write persists an entry
    /// even for a folder that had none.
    /// </summary>
    MonitorSyncState GetMonitorState(string monitorKey) {
        if (!_syncState.MonitorStates.TryGetValue(monitorKey, out var monitorState)) {
            monitorState = new MonitorSyncState();
            _syncState.MonitorStates[monitorKey] = monitorState;
        }

        return monitorState;
    }

    /// <summary>
    /// Zero or negative disables deletion. Example: with 30, a file last written 30 days and 2
    /// hours ago gives Days 30 and is deleted, while 29 days and 23 hours gives 29 and is kept;
    /// unlike the sync ranges, this compares with &gt;=.
    /// </summary>
    internal static bool ShouldDelete(DateTime fileDateUtc, int deleteAfterDays) {
        if (deleteAfterDays <= 0)
            return false;

        var diffDays = (DateTime.UtcNow - fileDateUtc).Days;
        return diffDays >= deleteAfterDays;
    }

    /// <summary>
    /// Every file in the folder's top level is a candidate, not only the monitored types; a failure
    /// on one file is logged and the pass goes on, while a failure listing the folder ends the pass
    /// for that folder.
    /// </summary>
    void TimeBasedDelete(string folder, int deleteAfterDays) {
        try {
            if (!Directory.Exists(folder)) {
                _logger.LogWarning("Delete pass skipped. Folder does not exist: {Folder}", folder);
                return;
            }

            var directory = new DirectoryInfo(folder);

            foreach (var file in directory.GetFiles()) {
                try {
                    if (!ShouldDelete(file.LastWriteTimeUtc, deleteAfterDays))
                        continue;

                    DeletingFile(_logger, file.FullName, file.LastWriteTime, deleteAfterDays, null);
                    file.Delete();
                    FileDeleted(_logger, file.FullName, null);
                } catch (Exception ex) {
                    _logger.LogError(ex, "Failed to delete file: {File}", file.FullName);
                    continue;
                }
            }
        } catch (Exception ex) {
            _logger.LogError(ex, "Delete pass failed for folder: {Folder}", folder);
        }
    }

    /// <summary>
    /// Uses the config from the last ReloadConfig and covers only active folders; it does not check
    /// IsRunning or the remote state.
    /// </summary>
    public void RunDeletePass() {
        if (_config.DeleteAfterDays <= 0) {
            _logger.LogInformation("Delete pass skipped. DeleteAfterDays is disabled.");
            return;
        }

        foreach (var monitorPath in _config.MonitorPaths) {
            if (!monitorPath.Active)
                continue;

            RunningDeletePass(_logger, monitorPath.SourcePath, null);
            TimeBasedDelete(monitorPath.SourcePath, _config.DeleteAfterDays);
        }
    }

    /// <summary>
    /// Reports the identity in effect on the calling thread, which inside RunImpersonatedAsync is
    /// the impersonated user.
    /// </summary>
    static string GetCurrentIdentityName() {
        using var identity = WindowsIdentity.GetCurrent();
        return identity.Name;
    }
}
