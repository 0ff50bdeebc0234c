/*
 * Drives MainForm and the tray context against FakeService over the control pipe. The tests cover
 * the status text, button states, the path grid, start and stop from both the window and the tray,
 * deleting a path, and rewriting tokens to names. Private click handlers are called by reflection,
 * and any modal dialog they open is answered by Ui.OnModal handlers registered before the call.
 * The form's requests are read back from FakeService's command list.
 */
using WatchLib;
using Xunit;

namespace WatchUI.Tests;

public class MainFormTests
{
    /// <summary>
    /// Returns once the form has asked for the status and its label has moved past "Starting...".
    /// </summary>
    private static MainForm ShowMainForm(FakeService service)
    {
        var form = new MainForm();
        form.Show();
        Ui.PumpUntil(() => service.Commands.Contains(PipeCommands.GetStatus) && Ui.Find<Label>(form, "uxStatus").Text != "Starting...");
        return form;
    }

    [Fact]
    public void MainWindowShowsTheServicePathsVersionAndStatus()
    {
        Ui.UseUiThread();
        using var service = new FakeService();
        service.Config = new Config { Version = "9.9.9", Tokens = { new Token { Name = "Prod", Value = "v" } }, MonitorPaths = { new MonitorPath { SourcePath = "/data/scans", Token = "Prod" } } };
        using var form = new MainForm();
        form.Show();

        var status = Ui.Find<Label>(form, "uxStatus");
        // FakeService reports "Stopped" with uploads enabled by default.
        Ui.PumpUntil(() => status.Text == "Stopped");

        var grid = Ui.Find<DataGridView>(form, "uxMonitoredPathDG");
        Assert.Equal("/data/scans", grid.Rows[0].Cells[0].Value);
        Assert.Equal("9.9.9", Ui.Find<Label>(form, "uxVersion").Text);
        Assert.True(Ui.Find<Button>(form, "uxStart").Enabled);
        // The path already names its token, so loading it sends no save.
        Assert.DoesNotContain(PipeCommands.SaveConfig, service.Commands);
    }

    [Fact]
    public void StatusShowsAnOfflineOrRemotelyDisabledService()
    {
        Ui.UseUiThread();
        using var form = new MainForm();
        var status = Ui.Find<Label>(form, "uxStatus");
        var start = Ui.Find<Button>(form, "uxStart");
        var stop = Ui.Find<Button>(form, "uxStop");

        // No FakeService exists yet, so the pipe is unanswered and both buttons are disabled.
        _ = form.RefreshServiceStatusFromTray();
        Ui.PumpUntil(() => status.Text == "Service Offline");
        Assert.False(start.Enabled);
        Assert.False(stop.Enabled);

        using var service = new FakeService { Status = new MonitorStatusDto { UploadEnabled = false, MonitoringRunning = true } };
        _ = form.RefreshServiceStatusFromTray();
        // While uploads are disabled remotely, starting is blocked but stopping a running monitor
        // is still allowed.
        Ui.PumpUntil(() => status.Text == "Disabled\r\nRemotely");
        Assert.False(start.Enabled);
        Assert.True(stop.Enabled);
    }

    [Fact]
    public void SettingsClosedWhileTheServiceIsOfflineShowsTheError()
    {
        Ui.UseUiThread();
        using var form = new MainForm();
        var errorShown = false;
        // Settings cannot load its tokens and is closed; the main window's reload then fails too.
        Ui.OnModal(box => box.GetType().Name == "MessageBoxForm", box =>
        {
            box.DialogResult = DialogResult.OK;
            Ui.OnModal<Settings>(settings =>
            {
                Ui.OnModal(next => next.GetType().Name == "MessageBoxForm", next => { errorShown = true; next.DialogResult = DialogResult.OK; });
                Ui.Find<Button>(settings, "uxCancel").PerformClick();
            });
        });
        // The private handler is invoked with a null sender, since it runs as though the button
        // had been clicked.
        typeof(MainForm).GetMethod("uxSettings_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(form, new object[] { null, EventArgs.Empty });

        Ui.PumpUntil(() => errorShown);
    }

    [Fact]
    public void StartAndStopFromTheWindowAndTheTray()
    {
        Ui.UseUiThread();
        using var service = new FakeService();
        using var form = ShowMainForm(service);
        var start = Ui.Find<Button>(form, "uxStart");
        var stop = Ui.Find<Button>(form, "uxStop");

        start.PerformClick();
        Ui.PumpUntil(() => service.Status.MonitoringRunning && stop.Enabled);
        stop.PerformClick();
        Ui.PumpUntil(() => !service.Status.MonitoringRunning && start.Enabled);

        // The tray menu items are reached through their private fields and must send the same
        // commands as the window buttons.
        var tray = new HiddenContext(false);
        var startItem = Ui.Field<ToolStripMenuItem>(tray, "_startServiceMenuItem");
        var stopItem = Ui.Field<ToolStripMenuItem>(tray, "_stopServiceMenuItem");
        Ui.PumpUntil(() => startItem.Enabled);
        startItem.PerformClick();
        Ui.PumpUntil(() => service.Status.MonitoringRunning && stopItem.Enabled && !startItem.Enabled);
        stopItem.PerformClick();
        Ui.PumpUntil(() => !service.Status.MonitoringRunning && startItem.Enabled);
        Ui.Field<NotifyIcon>(tray, "_trayIcon").Dispose();

        // Two starts and two stops are counted, one pair from the window and one from the tray.
        Assert.Equal(2, service.Commands.Count(command => command == PipeCommands.StartMonitoring));
        Assert.Equal(2, service.Commands.Count(command => command == PipeCommands.StopMonitoring));
    }

    [Fact]
    public void DeletingAPathFromTheGridSavesTheShorterList()
    {
        Ui.UseUiThread();
        using var service = new FakeService();
        service.Config = new Config { Tokens = { new Token { Name = "Prod", Value = "v" } }, MonitorPaths = { new MonitorPath { SourcePath = "/data/a", Token = "Prod" }, new MonitorPath { SourcePath = "/data/b", Token = "Prod" } } };
        using var form = ShowMainForm(service);
        var grid = Ui.Find<DataGridView>(form, "uxMonitoredPathDG");

        Ui.OnModal<AddEditMonitor>(dialog =>
        {
            Ui.AnswerMessageBox(DialogResult.Yes);
            Ui.Find<Button>(dialog, "uxDeleteBtn").PerformClick();
        });
        // Clicking column 4 of row 0 opens the edit dialog for "/data/a", where the delete is
        // confirmed.
        typeof(MainForm).GetMethod("uxMonitoredPathDG_CellContentClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(form, new object[] { grid, new DataGridViewCellEventArgs(4, 0) });
        Ui.PumpUntil(() => service.Commands.Contains(PipeCommands.SaveConfig));

        Assert.Equal("/data/b", Assert.Single(service.SavedConfig.MonitorPaths).SourcePath);
    }

    [Fact]
    public void PathsHoldingATokenValueAreRewrittenToItsNameOnLoad()
    {
        Ui.UseUiThread();
        using var service = new FakeService();
        service.Config = new Config { Tokens = { new Token { Name = "Prod", Value = "prod-value" } }, MonitorPaths = { new MonitorPath { SourcePath = "/data/a", Token = "prod-value" } } };
        using var form = ShowMainForm(service);

        // Loading a path that holds a token's value saves once with the token's name, and the
        // grid's column 3 shows that name.
        Assert.Single(service.Commands, PipeCommands.SaveConfig);
        Assert.Equal("Prod", service.SavedConfig.MonitorPaths[0].Token);
        Assert.Equal("Prod", Ui.Find<DataGridView>(form, "uxMonitoredPathDG").Rows[0].Cells[3].Value);
    }
}
