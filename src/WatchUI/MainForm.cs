/*
 * A window that shows whether the watch service is monitoring and lists the monitored paths,
 * reaching the service only through PipeClient commands. On load it fetches the config, repairs
 * token references, fills two collections with the same MonitorPath objects, then queries status
 * to set the label and the Start/Stop buttons. Adding, editing or deleting a path is refused while
 * monitoring runs. Otherwise it reloads the config, changes both collections in step, and sends
 * the whole config back through SaveConfigAsync. Failures from pipe commands are shown in message
 * boxes, while a failing status query shows "Service Offline" instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.ObjectModel;                          
using System.Threading.Tasks;
using System.Net.Http;
using WatchLib;
using System.IO;
using System.Net.Http.Json;
namespace WatchUI
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Caption for the error dialogs raised from the handlers' catch blocks.
        /// </summary>
        private const string AppTitle = "CR Watch";

        /// <summary>
        /// Last config received from the service, replaced on each LoadConfigAsync and sent back
        /// whole by SaveConfigAsync, so fields this form does not edit, such as Tokens and Version,
        /// go back as they were loaded.
        /// </summary>
        private Config _config = new Config();

        private LogViewer _logViewer;
        /// <summary>
        /// Set by every status query and false when the status is null or the query throws; add and
        /// edit are refused while it is true.
        /// </summary>
        private bool _watchServiceRunning;

        /// <summary>
        /// MonitorPaths and _monitors hold the same objects: MonitorPaths is what SaveConfigAsync
        /// sends, and _monitors is the grid's data source, a BindingList so the grid redraws on add
        /// and remove. Every change goes to both, or the grid and the saved config drift apart.
        /// </summary>
        public ObservableCollection<MonitorPath> MonitorPaths { get; } = new ObservableCollection<MonitorPath>();
        private readonly BindingList<MonitorPath> _monitors = new BindingList<MonitorPath>();

        /// <summary>
        /// Lets code outside the form re-read the service status; failures are caught inside
        /// UpdateServiceStatusAsync and shown as "Service Offline".
        /// </summary>
        public async Task RefreshServiceStatusFromTray()
        {
            await UpdateServiceStatusAsync();
        }
        public MainForm()
        {
            InitializeComponent();

            // Config and status come from awaited pipe calls, which a constructor cannot await, so
            // they run in the Load handler.
            Load += MainForm_Load;
        }

        private async void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Config is loaded before status; the try/catch keeps a failed load from escaping
                // this async void handler.
                await LoadConfigAsync();
                await UpdateServiceStatusAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Could not load CR Watch:\r\n\r\n" + ex.Message,
                    AppTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// A path's Token should name a token. If it matches no token name (case-insensitive) but
        /// exactly matches a token's Value (ordinal), it is rewritten to that token's Name.
        /// Example: tokens [{Name "Prod", Value "abc"}]; Token "abc" becomes "Prod" and the method
        /// returns true, "prod" is kept because it matches a name, and "xyz" is left as it is. It
        /// returns false when nothing changed or when Tokens or MonitorPaths is null.
        /// </summary>
        private bool RepairMonitorPathTokenNames()
        {
            if (_config.Tokens == null || _config.MonitorPaths == null)
                return false;

            bool changed = false;

            foreach (var monitorPath in _config.MonitorPaths)
            {
                if (string.IsNullOrWhiteSpace(monitorPath.Token))
                    continue;

                bool tokenExistsByName = _config.Tokens.FirstOrDefault(t =>
                    string.Equals(t.Name, monitorPath.Token, StringComparison.OrdinalIgnoreCase)) != null;

                if (tokenExistsByName)
                    continue;

                var tokenByValue = _config.Tokens.FirstOrDefault(t =>
                    string.Equals(t.Value, monitorPath.Token, StringComparison.Ordinal));

                if (tokenByValue == null)
                    continue;

                string tokenName = tokenByValue.Name;

                // A token with a blank name is not used as a replacement.
                if (string.IsNullOrWhiteSpace(tokenName))
                    continue;

                monitorPath.Token = tokenName;
                changed = true;
            }

            return changed;
        }

        private async Task LoadConfigAsync()
        {
            // A null payload becomes an empty Config, so _config is never null, although its
            // MonitorPaths may still be null, which is checked below.
            _config = await PipeClient.SendForPayloadAsync<Config>(PipeCommands.GetConfig) ?? new Config();

            bool repaired = RepairMonitorPathTokenNames();

            MonitorPaths.Clear();
            _monitors.Clear();

            if (_config.MonitorPaths != null)
            {
                foreach (var monitor in _config.MonitorPaths)
                {
                    MonitorPaths.Add(monitor);
                    _monitors.Add(monitor);
                }
            }

            if (repaired)
            {
                // Saves the repaired token names back through the service, once MonitorPaths
                // holds the paths that SaveConfigAsync sends.
                await SaveConfigAsync();
            }

            uxVersion.Text = _config.Version;
            // Binding straight to _monitors replaces the designer's BindingSource; the columns
            // still map by DataPropertyName because AutoGenerateColumns is false.
            uxMonitoredPathDG.DataSource = _monitors;
        }

        /// <summary>
        /// A failed response becomes an InvalidOperationException carrying the service's error,
        /// which the caller's catch shows.
        /// </summary>
        private async Task SaveConfigAsync()
        {
            _config.MonitorPaths = MonitorPaths.ToList();

            var response = await PipeClient.SendAsync(PipeCommands.SaveConfig, _config);

            if (!response.Success)
                throw new InvalidOperationException(response.Error);
        }

        /// <summary>
        /// There are four outcomes. A null status shows "Unknown" with both buttons off. Upload
        /// disabled remotely turns Start off and leaves Stop on only while running, so monitoring
        /// can still be stopped. Otherwise Start is on only when stopped and Stop only when
        /// running. Any exception shows "Service Offline" with both buttons off.
        /// </summary>
        private async Task UpdateServiceStatusAsync()
        {
            try
            {
                var status = await PipeClient.SendForPayloadAsync<MonitorStatusDto>(PipeCommands.GetStatus);

                if (status == null)
                {
                    _watchServiceRunning = false;
                    uxStatus.Text = "Unknown";

                    SetButtonState(uxStart, false, Color.LimeGreen);
                    SetButtonState(uxStop, false, Color.Red);
                    return;
                }

                _watchServiceRunning = status.MonitoringRunning;

                if (!status.UploadEnabled)
                {
                    uxStatus.Text = "Disabled\r\nRemotely";
                    uxStatus.TextAlign = ContentAlignment.MiddleRight;

                    uxStatus.ForeColor = Color.DarkRed;

                    SetButtonState(uxStart, false, Color.LimeGreen);
                    SetButtonState(uxStop, _watchServiceRunning, Color.Red);

                    return;
                }

                uxStatus.Text = status.StatusText ?? "Unknown";
                uxStatus.ForeColor = SystemColors.ControlText;

                SetButtonState(uxStart, !_watchServiceRunning, Color.LimeGreen);
                SetButtonState(uxStop, _watchServiceRunning, Color.Red);
            }
            catch
            {
                _watchServiceRunning = false;
                uxStatus.Text = "Service Offline";
                uxStatus.ForeColor = Color.DarkRed;

                SetButtonState(uxStart, false, Color.LimeGreen);
                SetButtonState(uxStop, false, Color.Red);
            }
        }
        /// <summary>
        /// One LogViewer is reused until it has been disposed, then a new one is made. RefreshLog
        /// runs before Show so it opens with current content, and resetting WindowState and
        /// activating bring a minimized window back to the front.
        /// </summary>
        private void ShowLogViewer()
        {
            if (_logViewer == null || _logViewer.IsDisposed)
            {
                _logViewer = new LogViewer();
            }

            _logViewer.RefreshLog();
            _logViewer.Show();

            _logViewer.WindowState = FormWindowState.Normal;
            _logViewer.Activate();
        }

        /// <summary>
        /// Visual styles are turned off and a flat style is used so that BackColor actually paints;
        /// a disabled button is grey whatever enabledColor is.
        /// </summary>
        private static void SetButtonState(Button button, bool enabled, Color enabledColor)
        {
            button.Enabled = enabled;
            button.UseVisualStyleBackColor = false;
            button.FlatStyle = FlatStyle.Flat;

            if (enabled)
            {
                button.BackColor = enabledColor;
                button.ForeColor = Color.Black;
            }
            else
            {
                button.BackColor = Color.LightGray;
                button.ForeColor = Color.DarkGray;
            }
        }

        private async void uxStart_Click(object sender, EventArgs e)
        {
            try
            {
                // Both buttons are off while the command is in flight so a second click cannot
                // send another; the status refresh then sets them from the service's real state,
                // on success and on failure alike.
                SetButtonState(uxStart, false, Color.LimeGreen);
                SetButtonState(uxStop, false, Color.Red);

                uxStatus.Text = "Starting...";

                var response = await PipeClient.SendAsync(PipeCommands.StartMonitoring);

                if (!response.Success)
                    throw new InvalidOperationException(response.Error);

                await UpdateServiceStatusAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Could not start monitoring: " + ex.Message,
                    AppTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                await UpdateServiceStatusAsync();
            }
        }

        private async void uxStop_Click(object sender, EventArgs e)
        {
            try
            {
                // Same flow as uxStart_Click, with the stop command.
                SetButtonState(uxStart, false, Color.LimeGreen);
                SetButtonState(uxStop, false, Color.Red);

                uxStatus.Text = "Stopping...";

                var response = await PipeClient.SendAsync(PipeCommands.StopMonitoring);

                if (!response.Success)
                    throw new InvalidOperationException(response.Error);

                await UpdateServiceStatusAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Could not stop monitoring: " + ex.Message,
                    AppTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                await UpdateServiceStatusAsync();
            }
        }

        private async void uxSettings_Click(object sender, EventArgs e)
        {
            try
            {
                using var settings = new Settings();

                await settings.ShowDialogAsync();

                // Config and status are read again after the dialog closes, so the grid and
                // buttons show what the service now holds.
                await LoadConfigAsync();
                await UpdateServiceStatusAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Could not reload the settings:\r\n\r\n" + ex.Message,
                    AppTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private async void uxAddPath_Click(object sender, EventArgs e)
        {
            try
            {
                // Status is re-read first so the check uses the service's current state, not the
                // last one shown.
                await UpdateServiceStatusAsync();

                if (_watchServiceRunning)
                {
                    MessageBox.Show("Stop Directory Monitor before changing settings.");
                    return;
                }

                // Reloading first means the new ID is computed against, and saved alongside, the
                // service's latest paths, not a stale copy.
                await LoadConfigAsync();

                using var dialog = new AddEditMonitor(_config.Tokens);

                if (await dialog.ShowDialogAsync() == DialogResult.OK)
                {
                    var monitorPath = dialog.MonitorPath;
                    // The ID is one more than the highest ID in use, so a path added after a delete
                    // never takes an ID that another path still holds. The first path gets ID 0.
                    monitorPath.ID = MonitorPaths.Count == 0 ? 0 : MonitorPaths.Max(m => m.ID) + 1;

                    MonitorPaths.Add(monitorPath);
                    _monitors.Add(monitorPath);

                    await SaveConfigAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Could not add monitor path:\r\n\r\n" + ex.Message,
                    AppTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void uxHide_Click(object sender, EventArgs e)
        {
            // CancelButton is uxHide, so Esc also reaches this Close.
            Close();
        }

        private void uxLogviewer_Click(object sender, EventArgs e)
        {
            ShowLogViewer();
        }

        private async void uxMonitoredPathDG_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // A negative row index is the header row.
                if (e.RowIndex < 0)
                    return;

                if (uxMonitoredPathDG.Rows[e.RowIndex].IsNewRow)
                    return;

                await UpdateServiceStatusAsync();

                if (_watchServiceRunning)
                {
                    MessageBox.Show("Stop Directory Monitor before changing settings.");
                    return;
                }

                await LoadConfigAsync();

                // The row is read after the reload, so DataBoundItem is the freshly loaded object
                // at that position, the same one MonitorPaths holds, which lets the Remove calls
                // below find it.
                var row = uxMonitoredPathDG.Rows[e.RowIndex];

                if (row.DataBoundItem is not MonitorPath monitorPath)
                    return;

                using var edit = new AddEditMonitor(monitorPath, _config.Tokens);
                var result = await edit.ShowDialogAsync();

                // Abort from the dialog means delete: the path leaves both collections and the
                // config is saved.
                if (result == DialogResult.Abort)
                {
                    MonitorPaths.Remove(monitorPath);
                    _monitors.Remove(monitorPath);

                    await SaveConfigAsync();
                    return;
                }

                // On OK the old object is swapped for the dialog's result in both collections, so
                // the edited path moves to the end of the list.
                if (result == DialogResult.OK)
                {
                    _monitors.Remove(monitorPath);
                    _monitors.Add(edit.MonitorPath);

                    MonitorPaths.Remove(monitorPath);
                    MonitorPaths.Add(edit.MonitorPath);

                    await SaveConfigAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Could not edit monitor path:\r\n\r\n" + ex.Message,
                    AppTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
    }
}
