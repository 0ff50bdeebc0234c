/*
 * Serves the UI's control pipe for the service. RunAsync accepts connections in a loop and hands
 * each one to ServeClientAsync without waiting for it, so several clients can be served at once.
 * ServeClientAsync reads the request line, HandleAsync maps the command onto the core, the remote
 * control state file or config.json, and the result travels back as the response payload. Config
 * and upload state are read from disk on each request.
 */
namespace WatchService;

using Microsoft.Extensions.Logging;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using WatchLib;

/// <summary>
/// Answers the UI's commands on the control pipe: one JSON request line, one JSON response line
/// per connection. An unknown or failing command answers Success false with the message.
/// </summary>
public sealed class ControlPipeServer {
    static readonly UTF8Encoding Utf8 = new(false);

    readonly WatchServiceCore _core;
    readonly RemoteControlStateService _remoteControlStateService;
    readonly ILogger<ControlPipeServer> _logger;
    readonly string _configPath;

    public ControlPipeServer(WatchServiceCore core, RemoteControlStateService remoteControlStateService, ILogger<ControlPipeServer> logger)
        : this(core, remoteControlStateService, logger, AppPaths.ConfigPath) {
    }

    public ControlPipeServer(WatchServiceCore core, RemoteControlStateService remoteControlStateService, ILogger<ControlPipeServer> logger, string configPath) {
        _core = core;
        _remoteControlStateService = remoteControlStateService;
        _logger = logger;
        _configPath = configPath;
    }

    /// <summary>
    /// Serves until stoppingToken is canceled; StartMonitoring starts the core with that token.
    /// </summary>
    public async Task RunAsync(CancellationToken stoppingToken) {
        var server = NewServer();
        while (!stoppingToken.IsCancellationRequested) {
            try {
                // Cancellation ends the loop here; the instance still waiting is disposed after
                // the loop.
                await server.WaitForConnectionAsync(stoppingToken);
            } catch (OperationCanceledException) {
                break;
            }

            // The next instance listens before this client is answered. Off Windows the pipe is a
            // socket that closes with its last instance, which would reset a client connecting
            // right after an answer.
            var client = server;
            server = NewServer();
            // Not awaited, so a slow client does not hold up the next accept; ServeClientAsync
            // logs its own failures.
            _ = ServeClientAsync(client, stoppingToken);
        }

        await server.DisposeAsync();
    }

    static NamedPipeServerStream NewServer() {
        // The maximum instance count lets a fresh listener exist while earlier clients are still
        // being answered.
        return new NamedPipeServerStream(PipeNames.ControlPipe, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    }

    async Task ServeClientAsync(NamedPipeServerStream server, CancellationToken stoppingToken) {
        await using (server) {
            try {
                // Reader and writer leave the pipe open when they are disposed; the await using
                // above owns it.
                using var reader = new StreamReader(server, Utf8, false, 1024, true);
                await using var writer = new StreamWriter(server, Utf8, 1024, true) { AutoFlush = true };
                // A client that closes without sending gives null, which becomes an empty string
                // and fails to parse, so it is answered as a failed command.
                var line = await reader.ReadLineAsync(stoppingToken);

                PipeResponse response;
                try {
                    var request = JsonSerializer.Deserialize<PipeRequest>(line ?? string.Empty)!;
                    response = new PipeResponse { Success = true, Payload = await HandleAsync(request, stoppingToken) };
                } catch (Exception ex) {
                    _logger.LogError(ex, "Control pipe command failed.");
                    response = new PipeResponse { Success = false, Error = ex.Message };
                }

                await writer.WriteLineAsync(JsonSerializer.Serialize(response));
            } catch (Exception ex) {
                _logger.LogWarning(ex, "Control pipe client was lost.");
            }
        }
    }

    async Task<object?> HandleAsync(PipeRequest request, CancellationToken stoppingToken) {
        switch (request.Command) {
            case PipeCommands.StartMonitoring:
                await _core.StartAsync(stoppingToken);
                return null;
            case PipeCommands.StopMonitoring:
                _core.Stop();
                return null;
            case PipeCommands.GetStatus:
                // UploadEnabled is read fresh from the state file on every GetStatus.
                return new MonitorStatusDto {
                    MonitoringRunning = _core.IsRunning,
                    UploadEnabled = _remoteControlStateService.Read().UploadEnabled,
                    StatusText = _core.IsRunning ? "Running" : "Stopped"
                };
            case PipeCommands.GetConfig:
                return ConfigService.ReadConfig(_configPath);
            case PipeCommands.SaveConfig:
                // Only a JsonElement payload is accepted; a missing payload or JSON null gives
                // null and the command fails.
                var config = request.Payload is JsonElement payload ? payload.Deserialize<Config>() : null;
                // WriteConfig uses ConfigService's options, so token values are protected again as
                // they are written.
                ConfigService.WriteConfig(config ?? throw new InvalidOperationException("SaveConfig needs a config."), _configPath);
                return null;
            default:
                // The message reaches the client as the response's Error.
                throw new InvalidOperationException($"Unknown command: {request.Command}");
        }
    }
}
