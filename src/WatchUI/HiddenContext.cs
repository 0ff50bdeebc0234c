/*
 * Runs the program as a tray icon with no main window of its own. The tray menu can open the main
 * form, start or stop monitoring through pipe commands, and quit the program. The start and stop
 * items are enabled from the reported status at startup, each time the menu opens, and after each
 * start or stop attempt. The main form is created on demand and created again after it is closed.
 * A hidden control created on the constructing thread lets PostShowMainForm be called from other
 * threads.
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using WatchLib;

namespace WatchUI;

public class HiddenContext : ApplicationContext
{
    private readonly NotifyIcon _trayIcon;
    private readonly ToolStripMenuItem _startServiceMenuItem;
    private readonly ToolStripMenuItem _stopServiceMenuItem;
    private MainForm _mainForm;
    /// <summary>
    /// Has no window of its own; it exists only to give a UI-thread handle for InvokeRequired and
    /// BeginInvoke in PostShowMainForm.
    /// </summary>
    private readonly Control _uiInvoker = new Control();

    #region constructor

    public HiddenContext(bool showUiOnStart)
    {
        // Forces the handle to be created now on this thread; without a handle, InvokeRequired
        // cannot tell which thread owns the control.
        _uiInvoker.CreateControl();

        var trayMenu = new ContextMenuStrip();
        trayMenu.Items.Add("Show UI", null, ShowUI);
        trayMenu.Items.Add(new ToolStripSeparator());

        _startServiceMenuItem = new ToolStripMenuItem("Start Service", null, StartService);
        _stopServiceMenuItem = new ToolStripMenuItem("Stop Service", null, StopService);
        trayMenu.Items.Add(_startServiceMenuItem);
        trayMenu.Items.Add(_stopServiceMenuItem);

        trayMenu.Items.Add(new ToolStripSeparator());
        trayMenu.Items.Add("Quit Watch Monitor", null, ExitApp);
        // The status is fetched again each time the menu opens, so the item states follow changes
        // made elsewhere.
        trayMenu.Opening += async (_, _) => await RefreshTrayServiceItemsAsync();

        _trayIcon = new NotifyIcon
        {
            Icon = new Icon(Path.Combine(AppContext.BaseDirectory, "CRASWatch.ico")),
            Visible = true,
            ContextMenuStrip = trayMenu,
            Text = "CRWatch Program"
        };

        _trayIcon.DoubleClick += ShowUI;
        // The task is discarded on purpose because the constructor cannot await it; the items stay
        // enabled as built until the first status arrives.
        _ = RefreshTrayServiceItemsAsync();

        if (showUiOnStart)
        {
            // Showing the form is put off until the message loop goes idle for the first time, and
            // the handler removes itself so this happens only once.
            EventHandler idleHandler = null;
            idleHandler = (_, _) =>
            {
                Application.Idle -= idleHandler;
                ShowMainForm();
            };

            Application.Idle += idleHandler;
        }
    }

    #endregion constructor

    private void EnsureMainForm()
    {
        // A form closed by the user is disposed, so a new one is built in place of the old
        // reference.
        if (_mainForm == null || _mainForm.IsDisposed)
        {
            _mainForm = new MainForm();
            _mainForm.FormClosed += (_, _) =>
            {
                _mainForm = null;
            };
        }
    }

    private void ShowUI(object sender, EventArgs e)
    {
        EnsureMainForm();

        _mainForm.Show();
        // This restores a minimized form, and Activate brings an already open form to the front.
        _mainForm.WindowState = FormWindowState.Normal;
        _mainForm.Activate();
        RefreshOpenMainForm();
    }

    public void PostShowMainForm()
    {
        if (_uiInvoker.InvokeRequired)
        {
            _uiInvoker.BeginInvoke(new Action(ShowMainForm));
            return;
        }

        ShowMainForm();
    }

    public void ShowMainForm()
    {
        ShowUI(this, EventArgs.Empty);
    }

    private async void StartService(object sender, EventArgs e)
    {
        try
        {
            // Both items are disabled while the command is pending, which stops a second click
            // from sending another command; the finally block sets them again from the real
            // status.
            _startServiceMenuItem.Enabled = false;
            _stopServiceMenuItem.Enabled = false;

            var response = await PipeClient.SendAsync(PipeCommands.StartMonitoring, null, 3000);
            if (!response.Success)
                throw new InvalidOperationException(response.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Could not start monitoring: " + ex.Message,
                "CR Watch",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
        finally
        {
            await RefreshTrayServiceItemsAsync();
            RefreshOpenMainForm();
        }
    }

    private async void StopService(object sender, EventArgs e)
    {
        try
        {
            _startServiceMenuItem.Enabled = false;
            _stopServiceMenuItem.Enabled = false;

            var response = await PipeClient.SendAsync(PipeCommands.StopMonitoring, null, 3000);
            if (!response.Success)
                throw new InvalidOperationException(response.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "Could not stop monitoring: " + ex.Message,
                "CR Watch",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
        finally
        {
            await RefreshTrayServiceItemsAsync();
            RefreshOpenMainForm();
        }
    }

    private async Task RefreshTrayServiceItemsAsync()
    {
        try
        {
            var status = await PipeClient.SendForPayloadAsync<MonitorStatusDto>(PipeCommands.GetStatus);

            // A null or failed status counts as not running and upload disabled, which leaves
            // Start disabled.
            var serviceRunning = status?.MonitoringRunning == true;
            var uploadEnabled = status?.UploadEnabled == true;

            // For example, stopped with upload enabled gives Start on and Stop off, while running
            // gives Start off and Stop on whatever the upload setting is.
            _startServiceMenuItem.Enabled = !serviceRunning && uploadEnabled;
            _stopServiceMenuItem.Enabled = serviceRunning;
        }
        catch
        {
            // If the service is not running, we cannot start from this UI yet.
            _startServiceMenuItem.Enabled = false;
            _stopServiceMenuItem.Enabled = false;
        }
    }

    private void RefreshOpenMainForm()
    {
        if (_mainForm == null || _mainForm.IsDisposed)
            return;

        // The form is updated only if it is currently open; a closed form is not created just to
        // refresh it.
        _mainForm.RefreshServiceStatusFromTray();
    }

    private void ExitApp(object sender, EventArgs e)
    {
        // The icon is hidden before it is disposed, so it leaves the notification area when the
        // program exits.
        _trayIcon.Visible = false;
        _trayIcon.Dispose();
        Application.Exit();
    }
}
