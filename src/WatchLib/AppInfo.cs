/*
 * Holds the program's version number as a compile-time string constant.
 */
namespace WatchLib
{
    public static class AppInfo
    {
        public const string Version = "3.1.2";
    }
}
