/*
 * Drives the WinForms dialogs on the test thread: AddEditMonitor, Settings with its AddEditToken
 * children, and LogViewer. Controls are looked up by name, clicked directly, and message boxes or
 * modal dialogs are answered by Ui helpers that are registered before the click that opens them.
 * Settings loads and saves its tokens over the control pipe, which FakeService answers while
 * recording every request.
 */
using System.Reflection;
using WatchLib;
using Xunit;

namespace WatchUI.Tests;

public class DialogTests
{
    /// <summary>
    /// One token shared by the tests, named "Prod" with the value "prod-value", so paths can refer
    /// to it either by name or by value.
    /// </summary>
    private static readonly List<Token> Tokens = new List<Token> { new Token { Name = "Prod", Value = "prod-value" } };

    [Fact]
    public void AddMonitorPathSavesTheChosenFieldsAndNeedsAToken()
    {
        Ui.UseUiThread();
        using var dialog = new AddEditMonitor(Tokens);
        dialog.Show();
        var save = Ui.Find<Button>(dialog, "uxSave");

        // The answer is registered before the click, because the message box is modal and blocks
        // until it is answered. Saving the empty form shows a message and leaves the dialog open.
        Ui.AnswerMessageBox(DialogResult.OK);
        save.PerformClick();
        Assert.True(dialog.Visible);

        Ui.Find<CheckBox>(dialog, "uxActiveChk").Checked = false;
        Ui.Find<ComboBox>(dialog, "uxSyncOptions").SelectedItem = SyncChoices.PastWeek;
        Ui.Find<TextBox>(dialog, "uxSelectedPathTB").Text = "/data/in";
        Ui.Find<ComboBox>(dialog, "uxToken").SelectedItem = "Prod";
        // With every field filled in, the save closes the dialog with OK.
        save.PerformClick();

        Assert.Equal(DialogResult.OK, dialog.DialogResult);
        var saved = dialog.MonitorPath;
        Assert.False(saved.Active);
        // Choosing a past range turns on sync-on-start and marks the range to be forced once.
        Assert.True(saved.SyncOnStart);
        Assert.Equal(SyncChoices.PastWeek, saved.SyncChoice);
        Assert.True(saved.ForceSelectedSyncRangeOnce);
        Assert.Equal("/data/in", saved.SourcePath);
        Assert.Equal("Prod", saved.Token);
    }

    [Fact]
    public void EditMonitorPathShowsATokenValueByNameAndDeleteAborts()
    {
        Ui.UseUiThread();
        // The path holds the token's value, not its name, and its range is set to be forced.
        var path = new MonitorPath { SourcePath = "/data/in", Token = "prod-value", SyncChoice = SyncChoices.SinceLastSync, ForceSelectedSyncRangeOnce = true };
        using (var dialog = new AddEditMonitor(path, Tokens))
        {
            dialog.Show();
            Assert.Equal("Prod", Ui.Find<ComboBox>(dialog, "uxToken").SelectedItem);
            Ui.Find<Button>(dialog, "uxSave").PerformClick();
        }

        // Saving writes the name back in place of the value and clears the forced flag, since
        // Since Last Sync has no range to force.
        Assert.Equal("Prod", path.Token);
        Assert.False(path.ForceSelectedSyncRangeOnce);

        using var deleting = new AddEditMonitor(path, Tokens);
        deleting.Show();
        Ui.AnswerMessageBox(DialogResult.Yes);
        Ui.Find<Button>(deleting, "uxDeleteBtn").PerformClick();
        // A delete confirmed with Yes closes the dialog with Abort, which tells the caller to
        // remove the path.
        Assert.Equal(DialogResult.Abort, deleting.DialogResult);
    }

    [Fact]
    public void SettingsAddsAndDeletesTokensThenSavesThem()
    {
        Ui.UseUiThread();
        // FakeService has to be listening before Settings opens, so that Settings' config request
        // is answered.
        using var service = new FakeService();
        service.Config = new Config { Tokens = { new Token { Name = "Old", Value = "old-value" } } };
        using var settings = new Settings();
        settings.Show();
        var list = Ui.Find<ListBox>(settings, "uxTokens");
        // The wait lasts until the single "Old" token has arrived from the pipe.
        Ui.PumpUntil(() => list.Items.Count == 1);

        // AddEditToken opens modally from uxAdd, so the handler is registered first and runs from
        // a timer inside the modal loop.
        Ui.OnModal<AddEditToken>(dialog =>
        {
            Ui.Find<TextBox>(dialog, "uxName").Text = "New";
            Ui.Find<TextBox>(dialog, "uxToken").Text = "new-value";
            Ui.Find<Button>(dialog, "uxSave").PerformClick();
        });
        Ui.Find<Button>(settings, "uxAdd").PerformClick();

        // Selecting index 0 picks "Old", which is then deleted through the edit dialog.
        list.SelectedIndex = 0;
        Ui.OnModal<AddEditToken>(dialog =>
        {
            Ui.AnswerMessageBox(DialogResult.Yes);
            Ui.Find<Button>(dialog, "uxDelete").PerformClick();
        });
        Ui.Find<Button>(settings, "uxEdit").PerformClick();

        Ui.Find<Button>(settings, "uxSave").PerformClick();
        Ui.PumpUntil(() => service.Commands.Contains(PipeCommands.SaveConfig));
        // The saved config carries only the token that was added.
        var token = Assert.Single(service.SavedConfig.Tokens);
        Assert.Equal("New", token.Name);
        Assert.Equal("new-value", token.Value);
    }

    [Fact]
    public void LogViewerShowsTheNewestServiceLogOrTheExpectedPath()
    {
        Ui.UseUiThread();
        var folder = Path.Combine(Path.GetTempPath(), "crwatch-logs-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        try
        {
            // The viewer reads the machine-wide log folder; the test points it at its own.
            var logPath = Path.Combine(folder, "servicelogfile.txt");
            // The static log folder and the private static log path are redirected by reflection
            // to a folder owned by the test.
            typeof(AppPaths).GetField(nameof(AppPaths.LogsFolder)).SetValue(null, folder);
            typeof(LogViewer).GetField("_logPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, logPath);
            using var viewer = new LogViewer();
            var log = Ui.Find<RichTextBox>(viewer, "log");

            viewer.RefreshLog();
            // With no log file present, the viewer shows the path it expected.
            Assert.Contains("Expected path:\r\n" + logPath, log.Text);

            File.WriteAllText(Path.Combine(folder, "servicelogfile20260101.txt"), "older entry");
            // The older file is set a day back, so the viewer is expected to show the newest file
            // by write time.
            File.SetLastWriteTimeUtc(Path.Combine(folder, "servicelogfile20260101.txt"), DateTime.UtcNow.AddDays(-1));
            File.WriteAllText(Path.Combine(folder, "servicelogfile20260102.txt"), "newest entry");
            viewer.RefreshLog();
            Assert.Equal("newest entry", log.Text);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
