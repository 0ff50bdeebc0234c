namespace WatchLib;

using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

/// <summary>
/// Sends one command to the service over the control pipe: one JSON line each way.
/// </summary>
public static class PipeClient {
    static readonly UTF8Encoding Utf8 = new(false);

    /// <summary>
    /// timeoutMs bounds the wait for the service to accept the connection.
    /// </summary>
    public static async Task<PipeResponse> SendAsync(string command, object? payload = null, int timeoutMs = 5000) {
        using var pipe = new NamedPipeClientStream(".", PipeNames.ControlPipe, PipeDirection.InOut, PipeOptions.Asynchronous);
        await pipe.ConnectAsync(timeoutMs);

        using var reader = new StreamReader(pipe, Utf8, false, 1024, true);
        using var writer = new StreamWriter(pipe, Utf8, 1024, true) { AutoFlush = true };
        await writer.WriteLineAsync(JsonSerializer.Serialize(new PipeRequest { Command = command, Payload = payload }));

        var line = await reader.ReadLineAsync() ?? throw new IOException("The service closed the pipe without an answer.");
        return JsonSerializer.Deserialize<PipeResponse>(line) ?? throw new IOException("The service sent an empty answer.");
    }

    /// <summary>
    /// A failed command throws with the service's error text.
    /// </summary>
    public static async Task<T?> SendForPayloadAsync<T>(string command) {
        var response = await SendAsync(command);
        if (!response.Success) {
            throw new InvalidOperationException(response.Error);
        }

        return response.Payload is JsonElement payload ? payload.Deserialize<T>() : default;
    }
}

/// <summary>
/// Payload arrives as a JsonElement; the receiver knows its type from the command.
/// </summary>
public sealed class PipeRequest {
    public string Command { get; set; } = string.Empty;

    public object? Payload { get; set; }
}

public sealed class PipeResponse {
    public bool Success { get; set; }

    public string? Error { get; set; }

    public object? Payload { get; set; }
}

public sealed class MonitorStatusDto {
    public bool MonitoringRunning { get; set; }

    public bool UploadEnabled { get; set; }

    public string? StatusText { get; set; }
}
