using WatchLib;
using Xunit;

namespace WatchUI.Tests;

public class MainFormTests
{
    [Fact]
    public void MainWindowShowsTheServicePathsVersionAndStatus()
    {
        Ui.UseUiThread();
        using var service = new FakeService();
        service.Config = new Config { Version = "9.9.9", Tokens = { new Token { Name = "Prod", Value = "v" } }, MonitorPaths = { new MonitorPath { SourcePath = "/data/scans", Token = "Prod" } } };
        using var form = new MainForm();
        form.Show();

        var status = Ui.Find<Label>(form, "uxStatus");
        Ui.PumpUntil(() => status.Text == "Stopped");

        var grid = Ui.Find<DataGridView>(form, "uxMonitoredPathDG");
        Assert.Equal("/data/scans", grid.Rows[0].Cells[0].Value);
        Assert.Equal("9.9.9", Ui.Find<Label>(form, "uxVersion").Text);
        Assert.True(Ui.Find<Button>(form, "uxStart").Enabled);
    }
}
