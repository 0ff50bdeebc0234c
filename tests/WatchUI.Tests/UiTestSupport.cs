using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Text.Json;
using WatchLib;
using Xunit;

// The tests share the control pipe's name, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WatchUI.Tests;

/// <summary>
/// Answers the control pipe as the service does: one JSON request line, one JSON response line.
/// </summary>
public sealed class FakeService : IDisposable
{
    private readonly CancellationTokenSource _stop = new CancellationTokenSource();
    private NamedPipeServerStream _listening;

    public ConcurrentQueue<PipeRequest> Requests { get; } = new ConcurrentQueue<PipeRequest>();

    public Config Config { get; set; } = new Config();

    public MonitorStatusDto Status { get; set; } = new MonitorStatusDto { UploadEnabled = true, StatusText = "Stopped" };

    public FakeService()
    {
        _ = Task.Run(ServeAsync);
    }

    public IEnumerable<string> Commands => Requests.Select(request => request.Command);

    public Config SavedConfig => ((JsonElement)Requests.Last(request => request.Command == PipeCommands.SaveConfig).Payload).Deserialize<Config>();

    private async Task ServeAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            // A new instance waits before the last one is answered, so the pipe is never closed
            // while a client connects. Mono does not end the wait on cancellation, so Dispose
            // closes the waiting instance.
            var pipe = _listening = new NamedPipeServerStream(PipeNames.ControlPipe, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            if (_stop.IsCancellationRequested)
            {
                pipe.Dispose();
                return;
            }

            try
            {
                await pipe.WaitForConnectionAsync();
            }
            catch (Exception) when (_stop.IsCancellationRequested)
            {
                return;
            }

            _ = Task.Run(() => AnswerAsync(pipe));
        }
    }

    private async Task AnswerAsync(NamedPipeServerStream pipe)
    {
        using (pipe)
        {
            using var reader = new StreamReader(pipe, new UTF8Encoding(false), false, 1024, true);
            using var writer = new StreamWriter(pipe, new UTF8Encoding(false), 1024, true) { AutoFlush = true };
            var request = JsonSerializer.Deserialize<PipeRequest>(await reader.ReadLineAsync());
            Requests.Enqueue(request);

            object payload = null;
            if (request.Command == PipeCommands.GetConfig)
                payload = Config;
            else if (request.Command == PipeCommands.GetStatus)
                payload = Status;
            else if (request.Command == PipeCommands.StartMonitoring || request.Command == PipeCommands.StopMonitoring)
                Status = new MonitorStatusDto { UploadEnabled = true, MonitoringRunning = request.Command == PipeCommands.StartMonitoring, StatusText = "Changed" };
            else if (request.Command == PipeCommands.SaveConfig)
                Config = ((JsonElement)request.Payload).Deserialize<Config>();

            await writer.WriteLineAsync(JsonSerializer.Serialize(new PipeResponse { Success = true, Payload = payload }));
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listening?.Dispose();
    }
}

public static class Ui
{
    /// <summary>
    /// Runs the handlers' awaits on this thread, as the UI thread does.
    /// </summary>
    public static void UseUiThread()
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    }

    public static void PumpUntil(Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(15);
        while (!condition() && DateTime.UtcNow < until)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }

        Assert.True(condition());
    }

    /// <summary>
    /// Acts on the next modal form that satisfies match, once it shows.
    /// </summary>
    public static void OnModal(Func<Form, bool> match, Action<Form> act)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal && match(f));
            if (form == null)
                return;

            timer.Dispose();
            act(form);
        };
        timer.Start();
    }

    public static void OnModal<T>(Action<T> act) where T : Form => OnModal(form => form is T, form => act((T)form));

    /// <summary>
    /// Answers the next message box.
    /// </summary>
    public static void AnswerMessageBox(DialogResult answer) =>
        OnModal(form => form.GetType().Name == "MessageBoxForm", form => form.DialogResult = answer);

    public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
}
