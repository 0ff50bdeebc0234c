/*
 * A modal form creates or edits a MonitorPath. The chosen constructor fills the controls, then
 * EventInitialize hooks up change tracking, and Save copies the controls back into MonitorPath and
 * closes with OK. A confirmed Delete closes with Abort and Cancel closes with Cancel. The
 * FormClosing handler asks before discarding edits unless Save or a confirmed Delete closed the
 * form. Token names fill the token list, and in edit mode the stored token is matched first by
 * name, then by value.
 */
using System.ComponentModel;
using WatchLib;

namespace WatchUI;

public partial class AddEditMonitor : Form
{
    /// <summary>
    /// Kept so SelectMonitorToken can look up a token's value and name after LoadTokens has put
    /// only names into the list.
    /// </summary>
    private readonly IList<Token> tokens;

    /// <summary>
    /// In add mode this is a fresh instance that only Save fills. In edit mode it is the caller's
    /// object, so Save changes it in place.
    /// </summary>
    public MonitorPath MonitorPath { get; private set; } = new();
    /// <summary>
    /// Set by any tracked control event and read only by the closing handler to decide whether to
    /// ask before discarding.
    /// </summary>
    private bool _propertyChanged;
    private bool _saveClicked;

    /// <summary>
    /// SinceLastSync is added first. Save only goes on when the selected item is a SyncChoices
    /// value, so the stored choice must be one of these items.
    /// </summary>
    private void LoadSyncChoices()
    {
        uxSyncOptions.Items.Clear();
        uxSyncOptions.Items.Add(SyncChoices.SinceLastSync);   // option 4 - default for new monitor
        uxSyncOptions.Items.Add(SyncChoices.All);    // option 0
        uxSyncOptions.Items.Add(SyncChoices.PastDay);  // option 1
        uxSyncOptions.Items.Add(SyncChoices.PastWeek);   // option 2
        uxSyncOptions.Items.Add(SyncChoices.PastMonth);  // option 3
        uxSyncOptions.Items.Add(SyncChoices.PastTwoMonths);              // option 5
        uxSyncOptions.Items.Add(SyncChoices.PastThreeMonths);          // option 6
    }

    /// <summary>
    /// Constructor for adding a new watch path.
    /// </summary>
    public AddEditMonitor(IList<Token> tokens)
    {
        InitializeComponent();
        uxDeleteBtn.Visible = false;
        Text = "Add Watch Path";
        LoadSyncChoices();
        uxSyncOptions.SelectedItem = SyncChoices.SinceLastSync;
        uxActiveChk.Checked = true;
        uxSyncChk.Checked = true;
        this.tokens = tokens;
        uxToken.Visible = true;
        uxTokenLbl.Visible = true;
        LoadTokens(tokens);
        // Hooked last so the values set above do not count as user changes and trigger the discard
        // prompt.
        EventInitialize();
    }

    /// <summary>
    /// Constructor for editing an existing watch path.
    /// </summary>
    public AddEditMonitor(MonitorPath monitorPath, IList<Token> tokens)
    {
        InitializeComponent();
        Text = "Edit Watch Path";
        MonitorPath = monitorPath;
        uxDeleteBtn.Visible = true;   // show Delete button
        LoadSyncChoices();
        uxSyncOptions.SelectedItem = MonitorPath.SyncChoice;
        uxActiveChk.Checked = MonitorPath.Active;
        uxSyncChk.Checked = MonitorPath.SyncOnStart;
        uxSelectedPathTB.Text = MonitorPath.SourcePath;
        uxSelectedPathTB.SelectionStart = uxSelectedPathTB.Text.Length;
        uxSelectedPathTB.ScrollToCaret();

        this.tokens = tokens;
        uxToken.Visible = true;
        uxTokenLbl.Visible = true;
        LoadTokens(tokens);
        SelectMonitorToken(monitorPath);

        // Hooked only after the controls and the token selection are filled, so loading an
        // existing monitor leaves the form unchanged.
        EventInitialize();
    }

    private void EventInitialize()
    {
        uxActiveChk.CheckedChanged += OnFieldChanged;
        uxSyncChk.CheckedChanged += OnFieldChanged;
        uxSyncOptions.SelectedIndexChanged += OnFieldChanged;
        // Any click marks the form changed, even if the folder dialog is then cancelled.
        uxSelectPathBtn.Click += OnFieldChanged;
        FormClosing += AddEditMonitor_Closing;
        uxToken.SelectedIndexChanged += OnFieldChanged;
        uxSelectedPathTB.TextChanged += OnFieldChanged;
    }

    private void AddEditMonitor_Closing(object? sender, CancelEventArgs e)
    {
        // Delete sets Abort before closing, so a confirmed delete never also asks about discarding
        // changes; Save is exempted through _saveClicked instead.
        if (_propertyChanged && !_saveClicked && DialogResult != DialogResult.Abort)
        {
            if (MessageBox.Show("Do you want to discard your changes?", "Discard Changes", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            {
                e.Cancel = true;
            }
        }
    }

    private void OnFieldChanged(object? sender, EventArgs e)
    {
        _propertyChanged = true;
    }

    private void uxCancelBtn_Click(object? sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void uxDeleteBtn_Click(object? sender, EventArgs e)
    {
        if (MessageBox.Show("Are you sure you want to delete this?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
        {
            DialogResult = DialogResult.Abort;
            Close();
        }
    }

    private void uxSave_Click(object? sender, EventArgs e)
    {
        // The list holds token names as strings, so this reads a name, not the token value.
        string? selectedToken = uxToken.SelectedItem as string;
        if (selectedToken == null || string.IsNullOrWhiteSpace(selectedToken))
        {
            MessageBox.Show("Please select a token.", "CR Watch", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // Besides guarding the type, this binds the choice to selected for use below.
        if (uxSyncOptions.SelectedItem is not SyncChoices selected)
        {
            return;
        }

    MonitorPath.Active = uxActiveChk.Checked;
    MonitorPath.SyncOnStart = uxSyncChk.Checked;
    MonitorPath.SyncChoice = selected;
    // The chosen range is forced once for any choice other than SinceLastSync; for
    // SinceLastSync the flag is always cleared.
    MonitorPath.ForceSelectedSyncRangeOnce = MonitorPath.SyncChoice != SyncChoices.SinceLastSync;
    MonitorPath.SourcePath = ConvertToUnc.GetPath(uxSelectedPathTB.Text);
    MonitorPath.Token = selectedToken;
        // Set before Close so the closing handler skips the discard prompt.
        _saveClicked = true;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void uxSelectPathBtn_Click(object? sender, EventArgs e)
    {
        using var dialog = new FolderBrowserDialog();
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            uxSelectedPathTB.Text = dialog.SelectedPath;
            uxSelectedPathTB.SelectionStart = uxSelectedPathTB.Text.Length;
            uxSelectedPathTB.ScrollToCaret();
        }
    }

    private void LoadTokens(IList<Token> tokens)
    {
        uxToken.Items.Clear();
        // Tokens with blank names are left out and cannot be chosen.
        foreach (var token in tokens.Where(token => !string.IsNullOrWhiteSpace(token.Name)))
        {
            uxToken.Items.Add(token.Name);
        }
    }

    /// <summary>
    /// For example, if the stored Token equals some token's Value, that token's name is selected
    /// and written back to monitorPath.Token. This runs before EventInitialize, so the rewrite
    /// neither marks the form changed nor needs a Save.
    /// </summary>
    private void SelectMonitorToken(MonitorPath monitorPath)
    {
        if (string.IsNullOrWhiteSpace(monitorPath.Token))
        {
            return;
        }

        // The name match ignores case, but the list entry is selected by its own stored casing.
        var matchedByName = tokens.FirstOrDefault(t => string.Equals(t.Name, monitorPath.Token, StringComparison.OrdinalIgnoreCase));
        if (matchedByName != null)
        {
            uxToken.SelectedItem = matchedByName.Name;
            return;
        }

        // The value match is exact and case-sensitive, unlike the name match above.
        var matchedByValue = tokens.FirstOrDefault(t => string.Equals(t.Value, monitorPath.Token, StringComparison.Ordinal));
        if (matchedByValue != null)
        {
            uxToken.SelectedItem = matchedByValue.Name;

            if (!string.IsNullOrWhiteSpace(matchedByValue.Name))
            {
                monitorPath.Token = matchedByValue.Name;
            }
        }
    }
}
