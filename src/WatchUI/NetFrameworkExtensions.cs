namespace WatchUI;

/// <summary>
/// Members the forms use that .NET Framework 4.8 does not have.
/// </summary>
internal static class NetFrameworkExtensions
{
    extension(char)
    {
        public static bool IsAsciiLetter(char c) => (uint)((c | 0x20) - 'a') <= 'z' - 'a';
    }

    /// <summary>
    /// Shows the form modally; the task holds the result once the form has closed.
    /// </summary>
    public static Task<DialogResult> ShowDialogAsync(this Form form)
    {
        return Task.FromResult(form.ShowDialog());
    }
}
