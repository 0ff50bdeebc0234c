namespace WatchUI
{
    partial class MainForm
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            uxHide = new System.Windows.Forms.Button();
            uxSettings = new System.Windows.Forms.Button();
            uxLogviewer = new System.Windows.Forms.Button();
            uxVersion = new System.Windows.Forms.Label();
            uxStatus = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            uxAddPath = new System.Windows.Forms.Button();
            uxStart = new System.Windows.Forms.Button();
            uxStop = new System.Windows.Forms.Button();
            folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            uxMonitoredPathDG = new System.Windows.Forms.DataGridView();
            monitorPathBindingSource = new System.Windows.Forms.BindingSource(components);
            label3 = new System.Windows.Forms.Label();
            sourcePathDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            activeDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            syncOnStartDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            tokenDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            Edit = new System.Windows.Forms.DataGridViewButtonColumn();
            ((System.ComponentModel.ISupportInitialize)uxMonitoredPathDG).BeginInit();
            ((System.ComponentModel.ISupportInitialize)monitorPathBindingSource).BeginInit();
            SuspendLayout();
            // 
            // uxHide
            // 
            uxHide.Font = new System.Drawing.Font("Segoe UI", 14F);
            uxHide.Location = new System.Drawing.Point(651, 389);
            uxHide.Name = "uxHide";
            uxHide.Size = new System.Drawing.Size(137, 49);
            uxHide.TabIndex = 0;
            uxHide.Text = "Hide";
            uxHide.UseVisualStyleBackColor = true;
            uxHide.Click += uxHide_Click;
            // 
            // uxSettings
            // 
            uxSettings.Font = new System.Drawing.Font("Segoe UI", 14F);
            uxSettings.Location = new System.Drawing.Point(508, 389);
            uxSettings.Name = "uxSettings";
            uxSettings.Size = new System.Drawing.Size(137, 49);
            uxSettings.TabIndex = 1;
            uxSettings.Text = "Settings";
            uxSettings.UseVisualStyleBackColor = true;
            uxSettings.Click += uxSettings_Click;
            // 
            // uxLogviewer
            // 
            uxLogviewer.Font = new System.Drawing.Font("Segoe UI", 14F);
            uxLogviewer.Location = new System.Drawing.Point(365, 389);
            uxLogviewer.Name = "uxLogviewer";
            uxLogviewer.Size = new System.Drawing.Size(137, 49);
            uxLogviewer.TabIndex = 2;
            uxLogviewer.Text = "Log Viewer";
            uxLogviewer.UseVisualStyleBackColor = true;
            uxLogviewer.Click += uxLogviewer_Click;
            // 
            // uxVersion
            // 
            uxVersion.AutoSize = true;
            uxVersion.Font = new System.Drawing.Font("Segoe UI", 14F);
            uxVersion.Location = new System.Drawing.Point(83, 403);
            uxVersion.Name = "uxVersion";
            uxVersion.Size = new System.Drawing.Size(127, 25);
            uxVersion.TabIndex = 3;
            uxVersion.Text = "<<Version>>";
            // 
            // uxStatus
            // 
            uxStatus.AutoSize = true;
            uxStatus.Font = new System.Drawing.Font("Segoe UI", 16F);
            uxStatus.Location = new System.Drawing.Point(304, 21);
            uxStatus.Name = "uxStatus";
            uxStatus.Size = new System.Drawing.Size(130, 30);
            uxStatus.TabIndex = 5;
            uxStatus.Text = "<<Status>>";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Bold);
            label1.Location = new System.Drawing.Point(12, 21);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(277, 30);
            label1.TabIndex = 6;
            label1.Text = "Directory Monitor Status:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            label2.Location = new System.Drawing.Point(12, 114);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(166, 25);
            label2.TabIndex = 7;
            label2.Text = "Monitored Paths:";
            // 
            // uxAddPath
            // 
            uxAddPath.Location = new System.Drawing.Point(632, 118);
            uxAddPath.Name = "uxAddPath";
            uxAddPath.Size = new System.Drawing.Size(156, 23);
            uxAddPath.TabIndex = 8;
            uxAddPath.Text = "Add Monitor Path";
            uxAddPath.UseVisualStyleBackColor = true;
            uxAddPath.Click += uxAddPath_Click;
            // 
            // uxStart
            // 
            uxStart.BackColor = System.Drawing.Color.FromArgb(0, 213, 21);
            uxStart.Font = new System.Drawing.Font("Segoe UI", 16F);
            uxStart.Location = new System.Drawing.Point(454, 9);
            uxStart.Name = "uxStart";
            uxStart.Size = new System.Drawing.Size(164, 55);
            uxStart.TabIndex = 9;
            uxStart.Text = "Start Monitor";
            uxStart.UseVisualStyleBackColor = false;
            uxStart.Click += uxStart_Click;
            // 
            // uxStop
            // 
            uxStop.BackColor = System.Drawing.Color.FromArgb(250, 31, 31);
            uxStop.Font = new System.Drawing.Font("Segoe UI", 16F);
            uxStop.Location = new System.Drawing.Point(624, 9);
            uxStop.Name = "uxStop";
            uxStop.Size = new System.Drawing.Size(164, 55);
            uxStop.TabIndex = 10;
            uxStop.Text = "Stop Monitor";
            uxStop.UseVisualStyleBackColor = false;
            uxStop.Click += uxStop_Click;
            // 
            // uxMonitoredPathDG
            // 
            uxMonitoredPathDG.AllowUserToAddRows = false;
            uxMonitoredPathDG.AllowUserToDeleteRows = false;
            uxMonitoredPathDG.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            uxMonitoredPathDG.AutoGenerateColumns = false;
            uxMonitoredPathDG.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            uxMonitoredPathDG.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            uxMonitoredPathDG.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { sourcePathDataGridViewTextBoxColumn, activeDataGridViewCheckBoxColumn, syncOnStartDataGridViewCheckBoxColumn, tokenDataGridViewTextBoxColumn, Edit });
            uxMonitoredPathDG.DataSource = monitorPathBindingSource;
            uxMonitoredPathDG.Location = new System.Drawing.Point(15, 147);
            uxMonitoredPathDG.Name = "uxMonitoredPathDG";
            uxMonitoredPathDG.RowHeadersVisible = false;
            uxMonitoredPathDG.RowHeadersWidth = 62;
            uxMonitoredPathDG.RowTemplate.Height = 30;
            uxMonitoredPathDG.RowTemplate.ReadOnly = true;
            uxMonitoredPathDG.Size = new System.Drawing.Size(773, 236);
            uxMonitoredPathDG.TabIndex = 11;
            uxMonitoredPathDG.CellContentClick += uxMonitoredPathDG_CellContentClick;
            // 
            // monitorPathBindingSource
            // 
            monitorPathBindingSource.DataSource = typeof(WatchLib.MonitorPath);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new System.Drawing.Font("Segoe UI", 14F);
            label3.Location = new System.Drawing.Point(10, 403);
            label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(79, 25);
            label3.TabIndex = 12;
            label3.Text = "Version:";
            // 
            // sourcePathDataGridViewTextBoxColumn
            // 
            sourcePathDataGridViewTextBoxColumn.DataPropertyName = "SourcePath";
            sourcePathDataGridViewTextBoxColumn.FillWeight = 50F;
            sourcePathDataGridViewTextBoxColumn.HeaderText = "Monitored Path";
            sourcePathDataGridViewTextBoxColumn.MinimumWidth = 250;
            sourcePathDataGridViewTextBoxColumn.Name = "sourcePathDataGridViewTextBoxColumn";
            sourcePathDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // activeDataGridViewCheckBoxColumn
            // 
            activeDataGridViewCheckBoxColumn.DataPropertyName = "Active";
            activeDataGridViewCheckBoxColumn.FillWeight = 10F;
            activeDataGridViewCheckBoxColumn.HeaderText = "Active";
            activeDataGridViewCheckBoxColumn.MinimumWidth = 60;
            activeDataGridViewCheckBoxColumn.Name = "activeDataGridViewCheckBoxColumn";
            activeDataGridViewCheckBoxColumn.ReadOnly = true;
            // 
            // syncOnStartDataGridViewCheckBoxColumn
            // 
            syncOnStartDataGridViewCheckBoxColumn.DataPropertyName = "SyncOnStart";
            syncOnStartDataGridViewCheckBoxColumn.FillWeight = 10F;
            syncOnStartDataGridViewCheckBoxColumn.HeaderText = "Sync";
            syncOnStartDataGridViewCheckBoxColumn.MinimumWidth = 70;
            syncOnStartDataGridViewCheckBoxColumn.Name = "syncOnStartDataGridViewCheckBoxColumn";
            syncOnStartDataGridViewCheckBoxColumn.ReadOnly = true;
            // 
            // tokenDataGridViewTextBoxColumn
            // 
            tokenDataGridViewTextBoxColumn.DataPropertyName = "Token";
            tokenDataGridViewTextBoxColumn.FillWeight = 20F;
            tokenDataGridViewTextBoxColumn.HeaderText = "Token Name";
            tokenDataGridViewTextBoxColumn.MinimumWidth = 150;
            tokenDataGridViewTextBoxColumn.Name = "tokenDataGridViewTextBoxColumn";
            tokenDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // Edit
            // 
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            Edit.DefaultCellStyle = dataGridViewCellStyle1;
            Edit.FillWeight = 5F;
            Edit.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            Edit.HeaderText = "Edit";
            Edit.MinimumWidth = 60;
            Edit.Name = "Edit";
            Edit.Text = "Edit";
            Edit.UseColumnTextForButtonValue = true;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = uxHide;
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(label3);
            Controls.Add(uxMonitoredPathDG);
            Controls.Add(uxStop);
            Controls.Add(uxStart);
            Controls.Add(uxAddPath);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(uxStatus);
            Controls.Add(uxVersion);
            Controls.Add(uxLogviewer);
            Controls.Add(uxSettings);
            Controls.Add(uxHide);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MainForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "CR Watch Program";
            ((System.ComponentModel.ISupportInitialize)uxMonitoredPathDG).EndInit();
            ((System.ComponentModel.ISupportInitialize)monitorPathBindingSource).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button uxHide;
        private System.Windows.Forms.Button uxSettings;
        private System.Windows.Forms.Button uxLogviewer;
        private System.Windows.Forms.Label uxVersion;
        private System.Windows.Forms.Label uxStatus;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button uxAddPath;
        private System.Windows.Forms.Button uxStart;
        private System.Windows.Forms.Button uxStop;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.DataGridView uxMonitoredPathDG;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.DataGridViewTextBoxColumn sourcePathDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn activeDataGridViewCheckBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn syncOnStartDataGridViewCheckBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tokenDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewButtonColumn Edit;
        private System.Windows.Forms.BindingSource monitorPathBindingSource;
    }
}
