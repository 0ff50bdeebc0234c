/*
 * Edits the token list of the service's config. The config is fetched from the service over the
 * pipe on load, edits change that local copy in place, and Save sends the whole copy back with its
 * other settings as loaded. The list shows tokens in list order, so a selected index is also an
 * index into _config.Tokens.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WatchLib;

namespace WatchUI
{
    /// <summary>
    /// Lists the service's tokens by name. Add and Edit go through AddEditToken; Save sends the
    /// changed config to the service and Cancel drops every change.
    /// </summary>
    public class Settings : Form
    {
        private Config _config = new Config();

        public Settings()
        {
            InitializeComponent();
            Load += Settings_Load;
        }

        private async void Settings_Load(object sender, EventArgs e)
        {
            try
            {
                // A null payload gives an empty Config; on failure _config keeps the value it had.
                _config = await PipeClient.SendForPayloadAsync<Config>(PipeCommands.GetConfig) ?? new Config();
                LoadTokens();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not load the settings: " + ex.Message, "CR Watch", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void LoadTokens()
        {
            uxTokens.Items.Clear();
            // A token with no name still gets a row, keeping rows and list indexes aligned.
            uxTokens.Items.AddRange(_config.Tokens.Select(token => token.Name ?? string.Empty).ToArray());
        }

        private void uxAdd_Click(object sender, EventArgs e)
        {
            using var dialog = new AddEditToken();

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // Added at the end, matching the last row after the reload.
                _config.Tokens.Add(dialog.Token);
                LoadTokens();
            }
        }

        private void uxEdit_Click(object sender, EventArgs e)
        {
            // Also reached by a double-click on the list, where nothing may be selected.
            if (uxTokens.SelectedIndex < 0)
                return;

            // AddEditToken writes an OK edit into this same token; Abort means delete.
            var token = _config.Tokens[uxTokens.SelectedIndex];
            using var dialog = new AddEditToken(token);
            var result = dialog.ShowDialog(this);

            // Cancel leaves the token as it is; the list reloads in every case so a renamed token
            // shows.
            if (result == DialogResult.Abort)
                _config.Tokens.Remove(token);

            LoadTokens();
        }

        private async void uxSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The whole config is sent, and the service overwrites config.json with it.
                var response = await PipeClient.SendAsync(PipeCommands.SaveConfig, _config);

                if (!response.Success)
                    throw new InvalidOperationException(response.Error);

                // Closes only on success; on failure the form stays open with the edits kept.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not save the settings: " + ex.Message, "CR Watch", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void uxCancel_Click(object sender, EventArgs e)
        {
            // CancelButton makes Escape run this too.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #region Form layout

        private void InitializeComponent()
        {
            uxTokens = new ListBox();
            uxAdd = new Button();
            uxEdit = new Button();
            uxSave = new Button();
            uxCancel = new Button();
            SuspendLayout();
            // 
            // uxTokens
            // 
            uxTokens.Font = new System.Drawing.Font("Segoe UI", 12F);
            uxTokens.Location = new System.Drawing.Point(12, 12);
            uxTokens.Name = "uxTokens";
            uxTokens.Size = new System.Drawing.Size(440, 220);
            uxTokens.TabIndex = 0;
            uxTokens.DoubleClick += uxEdit_Click;
            // 
            // uxAdd
            // 
            uxAdd.Font = new System.Drawing.Font("Segoe UI", 12F);
            uxAdd.Location = new System.Drawing.Point(12, 245);
            uxAdd.Name = "uxAdd";
            uxAdd.Size = new System.Drawing.Size(95, 39);
            uxAdd.TabIndex = 1;
            uxAdd.Text = "Add";
            uxAdd.Click += uxAdd_Click;
            // 
            // uxEdit
            // 
            uxEdit.Font = new System.Drawing.Font("Segoe UI", 12F);
            uxEdit.Location = new System.Drawing.Point(113, 245);
            uxEdit.Name = "uxEdit";
            uxEdit.Size = new System.Drawing.Size(95, 39);
            uxEdit.TabIndex = 2;
            uxEdit.Text = "Edit";
            uxEdit.Click += uxEdit_Click;
            // 
            // uxSave
            // 
            uxSave.Font = new System.Drawing.Font("Segoe UI", 12F);
            uxSave.Location = new System.Drawing.Point(256, 245);
            uxSave.Name = "uxSave";
            uxSave.Size = new System.Drawing.Size(95, 39);
            uxSave.TabIndex = 3;
            uxSave.Text = "Save";
            uxSave.Click += uxSave_Click;
            // 
            // uxCancel
            // 
            uxCancel.Font = new System.Drawing.Font("Segoe UI", 12F);
            uxCancel.Location = new System.Drawing.Point(357, 245);
            uxCancel.Name = "uxCancel";
            uxCancel.Size = new System.Drawing.Size(95, 39);
            uxCancel.TabIndex = 4;
            uxCancel.Text = "Cancel";
            uxCancel.Click += uxCancel_Click;
            // 
            // Settings
            // 
            CancelButton = uxCancel;
            ClientSize = new System.Drawing.Size(464, 296);
            Controls.Add(uxTokens);
            Controls.Add(uxAdd);
            Controls.Add(uxEdit);
            Controls.Add(uxSave);
            Controls.Add(uxCancel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Settings";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Settings";
            ResumeLayout(false);
        }

        private ListBox uxTokens;
        private Button uxAdd;
        private Button uxEdit;
        private Button uxSave;
        private Button uxCancel;

        #endregion Form layout
    }
}
