using System.IO.Pipes;

namespace WatchUI;

internal static class Program
{
    /// <summary>
    /// A second start connects here to ask the running one to show its window.
    /// </summary>
    private const string ShowWindowPipe = "CRWatchUIShowWindow";

    /// <summary>
    /// "--tray" starts with the tray icon only; otherwise the main window opens too.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        if (AskRunningInstanceToShowWindow())
            return;

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        var context = new HiddenContext(!args.Contains("--tray"));
        _ = Task.Run(() => ListenForShowRequestsAsync(context));
        Application.Run(context);
    }

    private static bool AskRunningInstanceToShowWindow()
    {
        try
        {
            using var pipe = new NamedPipeClientStream(".", ShowWindowPipe, PipeDirection.Out);
            pipe.Connect(500);
            return true;
        }
        catch (Exception ex) when (ex is TimeoutException || ex is IOException)
        {
            return false;
        }
    }

    private static async Task ListenForShowRequestsAsync(HiddenContext context)
    {
        while (true)
        {
            using var pipe = new NamedPipeServerStream(ShowWindowPipe, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            await pipe.WaitForConnectionAsync();
            context.PostShowMainForm();
        }
    }
}
