/*
 * Builds fixed file and folder locations under the machine-wide common application data folder,
 * and names the local control pipe and the command strings sent over it. Every path is computed
 * once, when the class is first used, and is then read-only.
 */
using System;
using System.IO;

namespace WatchLib
{
    /// <summary>
    /// Where the service, the UI and the updater keep their files, under the machine-wide data
    /// folder.
    /// </summary>
    public static class AppPaths
    {
        /// <summary>
        /// Shared parent of both the data folder and the logs folder.
        /// </summary>
        private static readonly string CompanyFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Harborline Systems");

        private static readonly string DataFolder = Path.Combine(CompanyFolder, "CR Watch");

        public static readonly string ConfigPath = Path.Combine(DataFolder, "config.json");
        public static readonly string SyncStatePath = Path.Combine(DataFolder, "syncstate.json");
        public static readonly string RemoteControlStatePath = Path.Combine(DataFolder, "remotecontrol.json");
        public static readonly string UpdatesFolder = Path.Combine(DataFolder, "Updates");
        /// <summary>
        /// Logs sit beside the data folder, not inside it.
        /// </summary>
        public static readonly string LogsFolder = Path.Combine(CompanyFolder, "Logs");
        public static readonly string ServiceLogPath = Path.Combine(LogsFolder, "servicelogfile.txt");
    }

    /// <summary>
    /// Command names are plain strings, so both ends must use these exact spellings.
    /// </summary>
    public static class PipeCommands
    {
        public const string StartMonitoring = "StartMonitoring";
        public const string StopMonitoring = "StopMonitoring";
        public const string GetStatus = "GetStatus";
        public const string GetConfig = "GetConfig";
        public const string SaveConfig = "SaveConfig";
    }

    public static class PipeNames
    {
        /// <summary>
        /// Only the pipe's name is given; its server and clients agree by using this constant.
        /// </summary>
        public const string ControlPipe = "CRWatchControlPipe";
    }
}
