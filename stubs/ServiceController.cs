// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController), compiled into
// WatchUpdater only off Windows. Each service is a file in the folder named by SERVICE_STATE_DIR:
// the file's name is the service's name and it holds its state, Running or Stopped.
namespace System.ServiceProcess;

using System;
using System.IO;
using System.Linq;
using System.Threading;

public enum ServiceControllerStatus {
    Stopped = 1,
    StartPending = 2,
    StopPending = 3,
    Running = 4
}

public sealed class ServiceController : IDisposable {
    readonly string _stateFile;

    ServiceController(string stateFile) {
        _stateFile = stateFile;
        ServiceName = Path.GetFileName(stateFile);
        Refresh();
    }

    public string ServiceName { get; }

    public ServiceControllerStatus Status { get; private set; }

    public static ServiceController[] GetServices() {
        var folder = Environment.GetEnvironmentVariable("SERVICE_STATE_DIR");
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) {
            return [];
        }

        return Directory.GetFiles(folder).Select(file => new ServiceController(file)).ToArray();
    }

    public void Refresh() {
        Status = Enum.Parse<ServiceControllerStatus>(File.ReadAllText(_stateFile).Trim(), true);
    }

    public void Start() {
        File.WriteAllText(_stateFile, nameof(ServiceControllerStatus.Running));
    }

    public void Stop() {
        File.WriteAllText(_stateFile, nameof(ServiceControllerStatus.Stopped));
    }

    public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout) {
        var until = DateTime.UtcNow + timeout;
        for (Refresh(); Status != desiredStatus; Refresh()) {
            if (DateTime.UtcNow >= until) {
                throw new TimeoutException($"Service {ServiceName} did not reach {desiredStatus}.");
            }

            Thread.Sleep(250);
        }
    }

    public void Dispose() {
    }
}
