/*
 * Dialog for adding, editing or deleting a Token given by a name and a value. The parameterless
 * constructor opens in add mode with a new Token and hides Delete. The other constructor takes an
 * existing Token and fills both boxes from it. Save copies the boxes into Token and closes with
 * OK, and Delete closes with Abort after a confirmation. Closing in any other way after an edit
 * asks before the changes are discarded.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WatchLib;

namespace WatchUI
{
    public class AddEditToken : Form
    {
        private readonly System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set only by Save, so that the closing check does not ask about discarding changes that
        /// were just stored.
        /// </summary>
        private bool saveClicked = false;
        /// <summary>
        /// Becomes true on the first text change in either box and is never reset, so typing a
        /// value and then restoring it still counts as a change.
        /// </summary>
        private bool propertyChanged = false;
        #region Form Code
        //Form Code Below.

        #region Constructor

        public Token Token { get; private set; } = new Token();

        public AddEditToken()
        {
            InitializeComponent();

            uxDelete.Visible = false;
            Text = "Add Token";
            EventInitialize();
        }

        public AddEditToken(Token token)
        {
            InitializeComponent();

            // The caller's own object is kept, not a copy, so Save writes the new name and value
            // straight into the instance that was passed in.
            Token = token;
            uxName.Text = Token.Name;
            uxToken.Text = Token.Value;
            Text = "Edit Token";
            // Handlers are attached only after the boxes are filled; attached earlier, loading the
            // existing name and value would set propertyChanged and the prompt would appear even
            // when nothing was edited.
            EventInitialize();
        }

        #endregion Constructor

        #region Events
        private void EventInitialize()
        {
            uxToken.TextChanged += (OnFieldChanged);
            uxName.TextChanged += (OnFieldChanged);
            FormClosing += AddEditToken_Closing;
        }

        private void AddEditToken_Closing(object sender, CancelEventArgs e)
        {
            // The prompt appears only when something was typed, Save was not used and Delete was
            // not confirmed; Cancel, Escape and the title-bar close all reach this check.
            if (propertyChanged && !saveClicked && DialogResult != DialogResult.Abort)
            {
                if (MessageBox.Show("Do you want to discard your changes?", "Discard Changes", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                {
                    // if they don't want to discard the changes. the close won't happen
                    e.Cancel = true;
                }
            }
        }

        private void OnFieldChanged(object sender, EventArgs e)
        {
            propertyChanged = true;
        }

        private void uxDelete_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete this?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                // Abort marks the close as a delete and also lets the closing check skip the
                // discard prompt.
                DialogResult = DialogResult.Abort;
                Close();
            }
        }

        private void uxSave_Click(object sender, EventArgs e)
        {
            // The Token is changed in place before the dialog closes, so it already holds the new
            // values even if the caller then ignores the OK result.
            Token.Name = uxName.Text;
            Token.Value = uxToken.Text;
            saveClicked = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void uxCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion Events

        // IDE MADE CODE BELOW!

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddEditToken));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.uxName = new System.Windows.Forms.TextBox();
            this.uxToken = new System.Windows.Forms.TextBox();
            this.uxCancel = new System.Windows.Forms.Button();
            this.uxSave = new System.Windows.Forms.Button();
            this.uxDelete = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.uxName);
            this.groupBox1.Controls.Add(this.uxToken);
            this.groupBox1.Location = new System.Drawing.Point(13, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(645, 210);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Token Options";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 14F);
            this.label2.Location = new System.Drawing.Point(16, 114);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 25);
            this.label2.TabIndex = 3;
            this.label2.Text = "Token";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 14F);
            this.label1.Location = new System.Drawing.Point(16, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 25);
            this.label1.TabIndex = 2;
            this.label1.Text = "Name";
            // 
            // uxName
            // 
            this.uxName.Location = new System.Drawing.Point(16, 57);
            this.uxName.Multiline = true;
            this.uxName.Name = "uxName";
            this.uxName.Size = new System.Drawing.Size(612, 43);
            this.uxName.TabIndex = 1;
            // 
            // uxToken
            // 
            this.uxToken.Location = new System.Drawing.Point(16, 142);
            this.uxToken.Multiline = true;
            this.uxToken.Name = "uxToken";
            this.uxToken.Size = new System.Drawing.Size(612, 43);
            this.uxToken.TabIndex = 0;
            // 
            // uxCancel
            // 
            this.uxCancel.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.uxCancel.Location = new System.Drawing.Point(563, 248);
            this.uxCancel.Name = "uxCancel";
            this.uxCancel.Size = new System.Drawing.Size(95, 39);
            this.uxCancel.TabIndex = 3;
            this.uxCancel.Text = "Cancel";
            this.uxCancel.UseVisualStyleBackColor = true;
            this.uxCancel.Click += new System.EventHandler(this.uxCancel_Click);
            // 
            // uxSave
            // 
            this.uxSave.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.uxSave.Location = new System.Drawing.Point(462, 249);
            this.uxSave.Name = "uxSave";
            this.uxSave.Size = new System.Drawing.Size(95, 39);
            this.uxSave.TabIndex = 4;
            this.uxSave.Text = "Save";
            this.uxSave.UseVisualStyleBackColor = true;
            this.uxSave.Click += new System.EventHandler(this.uxSave_Click);
            // 
            // uxDelete
            // 
            this.uxDelete.BackColor = System.Drawing.Color.LightCoral;
            this.uxDelete.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.uxDelete.Location = new System.Drawing.Point(12, 249);
            this.uxDelete.Name = "uxDelete";
            this.uxDelete.Size = new System.Drawing.Size(95, 39);
            this.uxDelete.TabIndex = 5;
            this.uxDelete.Text = "Delete";
            this.uxDelete.UseVisualStyleBackColor = false;
            this.uxDelete.Click += new System.EventHandler(this.uxDelete_Click);
            // 
            // AddEditToken
            // 
            this.AcceptButton = this.uxSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.uxCancel;
            this.ClientSize = new System.Drawing.Size(670, 300);
            this.Controls.Add(this.uxDelete);
            this.Controls.Add(this.uxSave);
            this.Controls.Add(this.uxCancel);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddEditToken";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Token";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox uxName;
        private System.Windows.Forms.TextBox uxToken;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button uxCancel;
        private System.Windows.Forms.Button uxSave;
        private System.Windows.Forms.Button uxDelete;

        #endregion
        #endregion
        #endregion
    }
}
