/*
 * Shows the service log in a read-only style window and reads it again once a second while the
 * window is open. LoadLog uses the fixed service log path if that file exists; otherwise it takes
 * the most recently written rotated servicelogfile*.txt in the logs folder. A read is skipped when
 * the chosen file and its last write time are the same as last time. Problems such as a missing
 * file, an empty file or a read error are written into the text box as messages rather than
 * thrown. The view stays scrolled to the end if the caret was already near the end.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using WatchLib;

namespace WatchUI
{
    public class LogViewer : Form
    {
        /// <summary>
        /// This is the file shown last, compared with the next pick so that a switch to another
        /// rotated file forces a reload.
        /// </summary>
        private string _currentLogPath;
        private readonly System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The path is read once for the whole type, so later changes to AppPaths.ServiceLogPath
        /// are not picked up.
        /// </summary>
        private static readonly string _logPath = AppPaths.ServiceLogPath;
        private readonly System.Windows.Forms.Timer _refreshTimer = new System.Windows.Forms.Timer();
        private RichTextBox log;
        /// <summary>
        /// MinValue guarantees that the first real write time differs from it, so the first load
        /// always reads the file.
        /// </summary>
        private DateTime _lastWriteTime = DateTime.MinValue;

        public LogViewer()
        {
            InitializeComponent();
            Load += LogViewer_Load;
            FormClosed += LogViewer_FormClosed;

            // A Windows Forms timer ticks on the UI thread, so LoadLog can change the text box
            // without marshalling; 1000 ms means one check per second.
            _refreshTimer.Interval = 1000;
            _refreshTimer.Tick += RefreshTimer_Tick;
        }

        private void LogViewer_Load(object sender, EventArgs e)
        {
            LoadLog();
            // The first load runs at once, so the window does not stay blank for the first second.
            _refreshTimer.Start();
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            LoadLog();
        }

        private void LogViewer_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The timer is stopped and released when the window closes, so ticks cannot reach a
            // closed form.
            _refreshTimer.Stop();
            _refreshTimer.Tick -= RefreshTimer_Tick;
            _refreshTimer.Dispose();
        }

        public void RefreshLog()
        {
            LoadLog();
        }

        private void LoadLog()
        {
            try
            {
                // This creates the logs directory even when the window only views logs, so the
                // existence checks below work against a real folder.
                Directory.CreateDirectory(Path.GetDirectoryName(_logPath));

                var currentLogPath = GetCurrentLogPath();

                if (currentLogPath == null)
                {
                    log.Text =
                        "Log file does not exist yet.\r\n\r\n" +
                        "Expected path:\r\n" + _logPath + "\r\n\r\n" +
                        "Also checked for rotated logs:\r\n" +
                        Path.Combine(AppPaths.LogsFolder, "servicelogfile*.txt");

                    return;
                }

                var fileInfo = new FileInfo(currentLogPath);
                var lastWriteTime = fileInfo.LastWriteTime;

                // Same path, compared without regard to case, and same write time means the file
                // is unchanged, so the text and scroll position are left as they are.
                if (string.Equals(_currentLogPath, currentLogPath, StringComparison.OrdinalIgnoreCase) &&
                    lastWriteTime == _lastWriteTime)
                {
                    return;
                }

                // Both values are stored before the empty and blank checks, so an unchanged empty
                // file is not reported again on every tick.
                _lastWriteTime = lastWriteTime;
                _currentLogPath = currentLogPath;

                if (fileInfo.Length == 0)
                {
                    log.Text = "Log file exists, but it is empty.\r\n\r\nPath:\r\n" + currentLogPath;
                    return;
                }

                var contents = ReadLogText(currentLogPath);

                if (string.IsNullOrWhiteSpace(contents))
                {
                    log.Text =
                        "Log file was read, but no text was found.\r\n\r\n" +
                        "Path:\r\n" + currentLogPath + "\r\n" +
                        "Size:\r\n" + fileInfo.Length + " bytes";

                    return;
                }

                // Keep view pinned to latest logs while refreshing.
                var isAtEnd = log.SelectionStart >= log.TextLength - 5;
                // Setting Text moves the caret back to the start, which is why the end position is
                // checked first. For example, with 1000 characters and the caret at 996, 996 >=
                // 995 keeps the view at the end.
                log.Text = contents;

                if (isAtEnd)
                {
                    log.SelectionStart = log.Text.Length;
                    log.ScrollToCaret();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in the box rather than thrown, because this also runs from
                // every timer tick.
                // The file is forgotten, so the next tick reads it again instead of skipping it.
                _currentLogPath = null;
                log.Text =
                    "Unable to load log file.\r\n\r\n" +
                    "Path:\r\n" + _logPath + "\r\n\r\n" +
                    "Error:\r\n" + ex;
            }
        }

        private static string GetCurrentLogPath()
        {
            // The fixed log path wins even if a rotated file is newer.
            if (File.Exists(_logPath))
                return _logPath;

            if (!Directory.Exists(AppPaths.LogsFolder))
                return null;

            // The newest file by UTC write time is chosen; ties go to the name that sorts later.
            // If no file matches, FirstOrDefault gives null and the caller shows the not-found
            // message.
            return Directory
                .EnumerateFiles(AppPaths.LogsFolder, "servicelogfile*.txt")
                .Select(path => new FileInfo(path))
                .Where(file => file.Exists)
                .OrderByDescending(file => file.LastWriteTimeUtc)
                .ThenByDescending(file => file.Name)
                .FirstOrDefault()?.FullName;
        }

        private static string ReadLogText(string logPath)
        {
            // FileShare.ReadWrite lets the file open while another process still has it open for
            // writing, which a default read-only share would refuse.
            using var stream = new FileStream(
                logPath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite);

            // UTF-8 is only the fallback; a byte order mark at the start of the file chooses the
            // encoding instead.
            using var reader = new StreamReader(stream, Encoding.UTF8, true);
            return reader.ReadToEnd();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LogViewer));
            log = new RichTextBox();
            SuspendLayout();
            // 
            // log
            // 
            log.Dock = DockStyle.Fill;
            log.Location = new Point(0, 0);
            log.Name = "log";
            log.Size = new Size(800, 450);
            log.TabIndex = 0;
            log.Text = "";
            log.WordWrap = false;
            // 
            // LogViewer
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Controls.Add(log);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "LogViewer";
            StartPosition = FormStartPosition.Manual;
            Text = "LogViewer";
            ResumeLayout(false);

        }



        #endregion





    }
}
