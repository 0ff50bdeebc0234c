namespace WatchUI;

partial class AddEditMonitor
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddEditMonitor));
        uxMonitorPath = new GroupBox();
        uxSyncOptions = new ComboBox();
        uxSyncChk = new CheckBox();
        uxActiveChk = new CheckBox();
        uxLabelPath = new Label();
        uxSelectedPathTB = new TextBox();
        uxSelectPathBtn = new Button();
        uxTokenLbl = new Label();
        uxToken = new ComboBox();
        uxDeleteBtn = new Button();
        uxSave = new Button();
        uxCancel = new Button();
        uxMonitorPath.SuspendLayout();
        SuspendLayout();
        // 
        // uxMonitorPath
        // 
        uxMonitorPath.Controls.Add(uxSyncOptions);
        uxMonitorPath.Controls.Add(uxSyncChk);
        uxMonitorPath.Controls.Add(uxActiveChk);
        uxMonitorPath.Location = new Point(13, 20);
        uxMonitorPath.Margin = new Padding(4, 5, 4, 5);
        uxMonitorPath.Name = "uxMonitorPath";
        uxMonitorPath.Padding = new Padding(4, 5, 4, 5);
        uxMonitorPath.Size = new Size(524, 195);
        uxMonitorPath.TabIndex = 0;
        uxMonitorPath.TabStop = false;
        uxMonitorPath.Text = "Monitor Path Options";
        // 
        // uxSyncOptions
        // 
        uxSyncOptions.DropDownStyle = ComboBoxStyle.DropDownList;
        uxSyncOptions.FormattingEnabled = true;
        uxSyncOptions.Location = new Point(160, 123);
        uxSyncOptions.Margin = new Padding(4, 5, 4, 5);
        uxSyncOptions.Name = "uxSyncOptions";
        uxSyncOptions.Size = new Size(341, 33);
        uxSyncOptions.TabIndex = 2;
        // 
        // uxSyncChk
        // 
        uxSyncChk.AutoSize = true;
        uxSyncChk.Location = new Point(24, 123);
        uxSyncChk.Margin = new Padding(4, 5, 4, 5);
        uxSyncChk.Name = "uxSyncChk";
        uxSyncChk.Size = new Size(141, 29);
        uxSyncChk.TabIndex = 1;
        uxSyncChk.Text = "Sync on Start";
        uxSyncChk.UseVisualStyleBackColor = true;
        // 
        // uxActiveChk
        // 
        uxActiveChk.AutoSize = true;
        uxActiveChk.Location = new Point(24, 58);
        uxActiveChk.Margin = new Padding(4, 5, 4, 5);
        uxActiveChk.Name = "uxActiveChk";
        uxActiveChk.Size = new Size(86, 29);
        uxActiveChk.TabIndex = 0;
        uxActiveChk.Text = "Active";
        uxActiveChk.UseVisualStyleBackColor = true;
        // 
        // uxLabelPath
        // 
        uxLabelPath.AutoSize = true;
        uxLabelPath.Location = new Point(13, 243);
        uxLabelPath.Margin = new Padding(4, 0, 4, 0);
        uxLabelPath.Name = "uxLabelPath";
        uxLabelPath.Size = new Size(126, 25);
        uxLabelPath.TabIndex = 1;
        uxLabelPath.Text = "Path to Watch:";
        // 
        // uxSelectedPathTB
        // 
        uxSelectedPathTB.Location = new Point(143, 237);
        uxSelectedPathTB.Margin = new Padding(4, 5, 4, 5);
        uxSelectedPathTB.Name = "uxSelectedPathTB";
        uxSelectedPathTB.ReadOnly = true;
        uxSelectedPathTB.Size = new Size(333, 31);
        uxSelectedPathTB.TabIndex = 2;
        // 
        // uxSelectPathBtn
        // 
        uxSelectPathBtn.Location = new Point(486, 237);
        uxSelectPathBtn.Margin = new Padding(4, 5, 4, 5);
        uxSelectPathBtn.Name = "uxSelectPathBtn";
        uxSelectPathBtn.Size = new Size(43, 38);
        uxSelectPathBtn.TabIndex = 3;
        uxSelectPathBtn.Text = ". . .";
        uxSelectPathBtn.UseVisualStyleBackColor = true;
        uxSelectPathBtn.Click += uxSelectPathBtn_Click;
        // 
        // uxTokenLbl
        // 
        uxTokenLbl.AutoSize = true;
        uxTokenLbl.Location = new Point(50, 308);
        uxTokenLbl.Margin = new Padding(4, 0, 4, 0);
        uxTokenLbl.Name = "uxTokenLbl";
        uxTokenLbl.Size = new Size(58, 25);
        uxTokenLbl.TabIndex = 4;
        uxTokenLbl.Text = "Token";
        uxTokenLbl.Visible = false;
        // 
        // uxToken
        // 
        uxToken.DropDownStyle = ComboBoxStyle.DropDownList;
        uxToken.FormattingEnabled = true;
        uxToken.Location = new Point(143, 303);
        uxToken.Margin = new Padding(4, 5, 4, 5);
        uxToken.Name = "uxToken";
        uxToken.Size = new Size(333, 33);
        uxToken.TabIndex = 5;
        uxToken.Visible = false;
        // 
        // uxDeleteBtn
        // 
        uxDeleteBtn.BackColor = Color.LightCoral;
        uxDeleteBtn.Location = new Point(13, 367);
        uxDeleteBtn.Margin = new Padding(4, 5, 4, 5);
        uxDeleteBtn.Name = "uxDeleteBtn";
        uxDeleteBtn.Size = new Size(126, 58);
        uxDeleteBtn.TabIndex = 6;
        uxDeleteBtn.Text = "Delete";
        uxDeleteBtn.UseVisualStyleBackColor = false;
        uxDeleteBtn.Click += uxDeleteBtn_Click;
        // 
        // uxSave
        // 
        uxSave.BackColor = SystemColors.Control;
        uxSave.Location = new Point(277, 367);
        uxSave.Margin = new Padding(4, 5, 4, 5);
        uxSave.Name = "uxSave";
        uxSave.Size = new Size(126, 58);
        uxSave.TabIndex = 7;
        uxSave.Text = "Save";
        uxSave.UseVisualStyleBackColor = false;
        uxSave.Click += uxSave_Click;
        // 
        // uxCancel
        // 
        uxCancel.BackColor = SystemColors.Control;
        uxCancel.Location = new Point(411, 367);
        uxCancel.Margin = new Padding(4, 5, 4, 5);
        uxCancel.Name = "uxCancel";
        uxCancel.Size = new Size(126, 58);
        uxCancel.TabIndex = 8;
        uxCancel.Text = "Cancel";
        uxCancel.UseVisualStyleBackColor = false;
        uxCancel.Click += uxCancelBtn_Click;
        // 
        // AddEditMonitor
        // 
        AcceptButton = uxSave;
        AutoScaleDimensions = new SizeF(10F, 25F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = uxCancel;
        ClientSize = new Size(551, 447);
        Controls.Add(uxCancel);
        Controls.Add(uxSave);
        Controls.Add(uxDeleteBtn);
        Controls.Add(uxToken);
        Controls.Add(uxTokenLbl);
        Controls.Add(uxSelectPathBtn);
        Controls.Add(uxSelectedPathTB);
        Controls.Add(uxLabelPath);
        Controls.Add(uxMonitorPath);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Icon = (Icon)resources.GetObject("$this.Icon");
        Margin = new Padding(4, 5, 4, 5);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "AddEditMonitor";
        StartPosition = FormStartPosition.CenterParent;
        Text = "AddEditMonitor";
        uxMonitorPath.ResumeLayout(false);
        uxMonitorPath.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    private GroupBox uxMonitorPath;
    private CheckBox uxSyncChk;
    private CheckBox uxActiveChk;
    private ComboBox uxSyncOptions;
    private Label uxLabelPath;
    private TextBox uxSelectedPathTB;
    private Button uxSelectPathBtn;
    private Label uxTokenLbl;
    private ComboBox uxToken;
    private Button uxDeleteBtn;
    private Button uxSave;
    private Button uxCancel;
}
