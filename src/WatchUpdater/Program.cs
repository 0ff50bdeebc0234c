/*
 * Installs the MSI package named by the first argument, with the WatchUI tray and the watch
 * service stopped around the install. Main fixes a per-run log path in the shared static field and
 * checks the argument. It then stops WatchUI and the service, runs msiexec silently and waits.
 * Both services are started and the tray relaunched before the exit code is judged. Each step
 * writes through Log, and the process exit code reports the outcome: 0, 1, 2, 10 or msiexec's own
 * code.
 */
using System.Diagnostics;
using System.ServiceProcess;

namespace WatchUpdater;

internal static class Program
{
    private const string ServiceName = "CRWatchService";
    private const string LogFolder =
        @"C:\ProgramData\Harborline Systems\Logs";
    private const string BootstrapServiceName = "CRBootstrap";
    private const string WatchUiExeName = "WatchUI.exe";

    /// <summary>
    /// Log appends to a file only once this holds a path, so a message logged before Main sets it
    /// would reach the console only.
    /// </summary>
    private static string? _updaterLogPath;

    private static int Main(string[] args)
    {
        Directory.CreateDirectory(LogFolder);

        // The name uses UTC to the second, so a run starting at 09:30:05 UTC gets a name ending in
        // -093005.log; two runs in the same second share one file, which Log appends to.
        _updaterLogPath = Path.Combine(
            LogFolder,
            $"watchupdater-{DateTime.UtcNow:yyyyMMdd-HHmmss}.log");

        try
        {
            Log("WatchUpdater started.");

            // Only the first argument is read; any others are ignored.
            if (args.Length < 1)
            {
                Log("Missing MSI path argument.");
                return 1;
            }

            var msiPath = args[0];
            Log("MSI path: " + msiPath);

            if (!File.Exists(msiPath))
            {
                Log("MSI not found: " + msiPath);
                return 2;
            }

            var msiLogPath = Path.Combine(
                LogFolder,
                $"update-install-{DateTime.UtcNow:yyyyMMdd-HHmmss}.log");

            Log("MSI install log path: " + msiLogPath);

            // The tray is killed before the service is stopped, and both happen before msiexec
            // starts.
            StopWatchUiIfRunning();
            StopServiceIfRunning(ServiceName);

            var exitCode = RunMsi(msiPath, msiLogPath);
            Log($"msiexec exited with code {exitCode}");

            // The services and the tray are started again whatever the installer answered, so a
            // failed or reboot-pending install does not leave them down.
            StartServiceIfInstalled(ServiceName);
            StartServiceIfInstalled(BootstrapServiceName);

            LaunchWatchUiTrayOnly();

            // A nonzero msiexec code, including 3010 for a required reboot, becomes the process
            // exit code and leaves the MSI file on disk.
            if (exitCode != 0)
                return exitCode;

            TryDeleteMsi(msiPath);
            Log("WatchUpdater completed successfully.");

            return 0;
        }
        catch (Exception ex)
        {
            // WaitForStatus throws when its timeout runs out, and service control calls throw on
            // failure; any such exception ends the run here with code 10.
            Log("Unhandled exception:");
            Log(ex.ToString());
            return 10;
        }
    }

    /// <summary>
    /// A failed delete is only logged, so a successful install still returns 0 even when the MSI
    /// remains.
    /// </summary>
    private static void TryDeleteMsi(string msiPath)
    {
        try
        {
            if (File.Exists(msiPath))
            {
                File.Delete(msiPath);
                Log("Deleted MSI: " + msiPath);
            }
        }
        catch (Exception ex)
        {
            Log($"Could not delete MSI {msiPath}: {ex}");
        }
    }

    private static void StopWatchUiIfRunning()
    {
        // The name is matched without the .exe extension. Each process is handled in its own try,
        // so one that cannot be killed is logged and the rest are still stopped.
        foreach (var proc in Process.GetProcessesByName("WatchUI"))
        {
            try
            {
                Log($"Stopping WatchUI.exe PID {proc.Id}");
                proc.Kill();
                proc.WaitForExit(10000);
                Log($"Stopped WatchUI.exe PID {proc.Id}");
            }
            catch (Exception ex)
            {
                Log($"Failed to stop WatchUI.exe PID {proc.Id}: {ex}");
            }
        }
    }

    /// <summary>
    /// A service that is not installed is skipped; otherwise the method returns once the service is
    /// Stopped, waiting up to 60 seconds whether it was already stopping or is told to stop here.
    /// </summary>
    private static void StopServiceIfRunning(string serviceName)
    {
        using var controller = GetService(serviceName);

        if (controller is null)
        {
            Log($"Service {serviceName} was not found. Nothing to stop.");
            return;
        }

        // Refresh makes Status report the current state rather than a value cached when the
        // controller was created.
        controller.Refresh();

        Log($"Service {serviceName} current status: {controller.Status}");

        if (controller.Status == ServiceControllerStatus.Stopped)
            return;

        if (controller.Status == ServiceControllerStatus.StopPending)
        {
            controller.WaitForStatus(
                ServiceControllerStatus.Stopped,
                TimeSpan.FromSeconds(60));
            Log($"Service {serviceName} stopped.");
            return;
        }

        controller.Stop();
        controller.WaitForStatus(
            ServiceControllerStatus.Stopped,
            TimeSpan.FromSeconds(60));

        Log($"Service {serviceName} stopped.");
    }

    /// <summary>
    /// Mirrors the stop helper: a StartPending service is only waited on, any other non-running
    /// state gets Start, and both paths wait up to 60 seconds for Running.
    /// </summary>
    private static void StartServiceIfInstalled(string serviceName)
    {
        using var controller = GetService(serviceName);

        if (controller is null)
        {
            Log($"Service {serviceName} was not found. Nothing to start.");
            return;
        }

        controller.Refresh();

        Log($"Service {serviceName} current status: {controller.Status}");

        if (controller.Status == ServiceControllerStatus.Running)
            return;

        if (controller.Status == ServiceControllerStatus.StartPending)
        {
            controller.WaitForStatus(
                ServiceControllerStatus.Running,
                TimeSpan.FromSeconds(60));
            Log($"Service {serviceName} running.");
            return;
        }

        controller.Start();
        controller.WaitForStatus(
            ServiceControllerStatus.Running,
            TimeSpan.FromSeconds(60));

        Log($"Service {serviceName} running.");
    }

    /// <summary>
    /// Failures here are logged only, so a missing or unstartable tray never changes the exit code.
    /// </summary>
    private static void LaunchWatchUiTrayOnly()
    {
        try
        {
            var installFolder = GetInstallFolder();
            var watchUiPath = Path.Combine(
                installFolder,
                WatchUiExeName);

            if (!File.Exists(watchUiPath))
            {
                Log("WatchUI.exe was not found at: " + watchUiPath);
                return;
            }

            Log("Launching WatchUI tray: " + watchUiPath);

            // Started through the shell with --tray and the install folder as working directory;
            // the updater does not wait for it.
            var psi = new ProcessStartInfo
            {
                FileName = watchUiPath,
                Arguments = "--tray",
                WorkingDirectory = installFolder,
                UseShellExecute = true
            };

            Process.Start(psi);
        }
        catch (Exception ex)
        {
            Log($"Could not launch WatchUI: {ex}");
        }
    }

    private static string GetInstallFolder()
    {
        var programFiles = Environment.GetFolderPath(
            Environment.SpecialFolder.ProgramFiles);

        return Path.Combine(
            programFiles,
            "Harborline Systems",
            "CR Watch");
    }

    /// <summary>
    /// Matches the name ignoring case and returns null when no service has it, which both service
    /// helpers treat as not installed.
    /// </summary>
    private static ServiceController? GetService(string serviceName)
    {
        return ServiceController.GetServices()
            .FirstOrDefault(s =>
                string.Equals(
                    s.ServiceName,
                    serviceName,
                    StringComparison.OrdinalIgnoreCase));
    }

    private static int RunMsi(string msiPath, string logPath)
    {
        var msiexec = Path.Combine(
            Environment.SystemDirectory,
            "msiexec.exe");

        // /i installs, /qn shows no UI, /norestart suppresses a reboot and /l*v writes a verbose
        // log; both paths are quoted so spaces in them survive.
        var args =
            $"/i \"{msiPath}\" /qn /norestart /l*v \"{logPath}\"";

        Log("Running: " + msiexec + " " + args);

        using var process = new Process();

        process.StartInfo = new ProcessStartInfo
        {
            FileName = msiexec,
            Arguments = args,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        process.Start();
        // The wait has no timeout, so the updater blocks for as long as msiexec runs.
        process.WaitForExit();

        return process.ExitCode;
    }

    private static void Log(string message)
    {
        // Log lines carry local time with milliseconds, while the log file names use UTC.
        var line =
            $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {message}";

        Console.WriteLine(line);

        if (!string.IsNullOrWhiteSpace(_updaterLogPath))
        {
            File.AppendAllText(
                _updaterLogPath,
                line + Environment.NewLine);
        }
    }
}
