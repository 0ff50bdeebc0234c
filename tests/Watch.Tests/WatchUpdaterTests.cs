/*
 * Runs the built WatchUpdater as a separate dotnet process in a temp folder and checks its exit
 * codes, the service states, the package file and its log. PATH is prefixed with the repository's
 * "stubs" folder so its msiexec.exe is found first. SERVICE_STATE_DIR points at a "services"
 * folder where each file holds one service's state text. WithRunningServices marks both services
 * "Running" before each run.
 */
using System.Diagnostics;
using Xunit;

namespace Watch.Tests;

public class WatchUpdaterTests {
    const string LogFolder = @"C:\ProgramData\Harborline Systems\Logs";

    // Runs the built updater in the temp folder with the service manager and installer stand-ins.
    static int RunUpdater(TempFolder temp, params string[] args) {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output directory until it reaches the folder that holds
        // stubs/msiexec.exe.
        while (!File.Exists(Path.Combine(root.FullName, "stubs", "msiexec.exe"))) {
            root = root.Parent!;
        }

        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = temp.Path };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WatchUpdater.dll"));
        foreach (var arg in args) {
            start.ArgumentList.Add(arg);
        }

        start.Environment["SERVICE_STATE_DIR"] = temp.File("services");
        // Placed ahead of the inherited PATH so the updater starts this msiexec.exe.
        start.Environment["PATH"] = Path.Combine(root.FullName, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        using var process = Process.Start(start)!;
        process.WaitForExit();
        return process.ExitCode;
    }

    static TempFolder WithRunningServices() {
        var temp = new TempFolder();
        Directory.CreateDirectory(temp.File("services"));
        File.WriteAllText(temp.File("services/CRWatchService"), "Running");
        File.WriteAllText(temp.File("services/CRBootstrap"), "Running");
        return temp;
    }

    [Fact]
    public void InstallRestartsTheServicesAndDeletesThePackage() {
        using var temp = WithRunningServices();
        File.WriteAllBytes(temp.File("update.msi"), [0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0]);

        Assert.Equal(0, RunUpdater(temp, "update.msi"));

        Assert.Equal("Running", File.ReadAllText(temp.File("services/CRWatchService")));
        Assert.Equal("Running", File.ReadAllText(temp.File("services/CRBootstrap")));
        Assert.False(File.Exists(temp.File("update.msi")));
        // Path.Combine returns LogFolder unchanged where it is a rooted path; Single expects
        // exactly one updater log in that folder.
        var log = Directory.GetFiles(temp.File(LogFolder), "watchupdater-*.log").Single();
        Assert.Contains("WatchUpdater completed successfully.", File.ReadAllText(log));
    }

    [Fact]
    public void MissingArgumentMissingPackageAndFailedInstallExitWithTheirCodes() {
        using var temp = WithRunningServices();
        File.WriteAllText(temp.File("notes.msi"), "not an installer package");

        // Exit codes: 1 when no argument is given, 2 when the package does not exist.
        Assert.Equal(1, RunUpdater(temp));
        Assert.Equal(2, RunUpdater(temp, "missing.msi"));
        // The installer answers 1620; an exit code here keeps its low 8 bits.
        Assert.Equal(1620 & 0xFF, RunUpdater(temp, "notes.msi"));
        // The failed package is left in place.
        Assert.True(File.Exists(temp.File("notes.msi")));
        // The service stopped for the install runs again after the failed one.
        Assert.Equal("Running", File.ReadAllText(temp.File("services/CRWatchService")));
    }
}
