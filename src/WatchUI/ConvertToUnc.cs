using System.Runtime.InteropServices;
using System.Text;

namespace WatchUI
{
    public static class ConvertToUnc
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPWStr)] string localName,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder remoteName,
            ref int length);

        /// <summary>
        /// Rewrites a path on a mapped drive letter to its share path. For example, if Z: maps to
        /// \\server\share, then "Z:\a\b.txt" becomes "\\server\share\a\b.txt". Any other path,
        /// including a bare "Z:", is returned unchanged.
        /// </summary>
        public static string GetPath(string originalPath)
        {
            StringBuilder remoteName = new StringBuilder(512);
            // This is passed in and out as a character count, matching the 512 capacity.
            int length = remoteName.Capacity;

            //if not the right format of path
            if ((originalPath.Length <= 2) || //the path is too short
                (originalPath[1] != ':') ||   //this path doesn't have a drive name
                !char.IsAsciiLetter(originalPath[0])) //the drive name isn't a letter
            {
                //returning the original path
                return originalPath;
            }

            //it's a local path, try WNetGetConnection
            if (WNetGetConnection(originalPath.Substring(0, 2),
                                  remoteName, ref length) == 0)
            {
                //there was a network connection
                string remainingPath
                    = System.IO.Path.GetFullPath(originalPath).Substring(
                        System.IO.Path.GetPathRoot(originalPath).Length);

                //return the combined path
                return System.IO.Path.Combine(remoteName.ToString().TrimEnd(), remainingPath);
            }

            //return the original
            return originalPath;
        }
    }
}
