namespace WatchLib
{
    /// <summary>
    /// Command names sent over the control pipe; both ends must use the same strings.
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
        /// Client and service must agree on this name to connect.
        /// </summary>
        public const string ControlPipe = "CRWatchControlPipe";
    }
}
