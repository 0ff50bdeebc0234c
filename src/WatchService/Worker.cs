namespace WatchService;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// The service's lifetime: starts the core and the control pipe, runs the delete pass after the
/// start and then once a day, and stops the core at shutdown.
/// </summary>
public sealed class Worker : BackgroundService {
    readonly WatchServiceCore _core;
    readonly ControlPipeServer _pipeServer;
    readonly ILogger<Worker> _logger;

    public Worker(WatchServiceCore core, ControlPipeServer pipeServer, ILogger<Worker> logger) {
        _core = core;
        _pipeServer = pipeServer;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken) {
        var pipeTask = _pipeServer.RunAsync(stoppingToken);

        try {
            await _core.StartAsync(stoppingToken);
        } catch (Exception ex) {
            _logger.LogError(ex, "Monitor core failed to start.");
        }

        try {
            while (!stoppingToken.IsCancellationRequested) {
                _core.RunDeletePass();
                await Task.Delay(TimeSpan.FromDays(1), stoppingToken);
            }
        } catch (OperationCanceledException) {
        }

        await pipeTask;
    }

    public override async Task StopAsync(CancellationToken cancellationToken) {
        await base.StopAsync(cancellationToken);
        _core.Stop();
    }
}
