/*
 * Settings for update checks, with defaults: enabled, a 24-hour interval, 60 minutes of jitter,
 * and folders taken from AppPaths.
 */
namespace WatchLib
{
    public class UpdateSettings
    {
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Empty by default, so no manifest address exists until one is set.
        /// </summary>
        public string ManifestUrl { get; set; } = string.Empty;
        public int CheckIntervalHours { get; set; } = 24;
        public int CheckJitterMinutes { get; set; } = 60;
        public string DownloadFolder { get; set; } = AppPaths.UpdatesFolder;
        public string LogFolder { get; set; } = AppPaths.LogsFolder;
    }
}
