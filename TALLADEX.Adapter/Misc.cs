using System;
using System.IO;

namespace TALLADEX.Adapter
{
    internal sealed class Misc
    {
        /// <summary>
        /// Get the file path of the indicated file in the appropriate application folder.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>The full file path.</returns>
        public static string GetFilePath(string fileName)
        {
            // If fileName is an absolute path, Path.Combine returns it unchanged and the shared
            // data folder is ignored.
            return Path.Combine(Path.Combine(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Cynevel"), "SimApi"), fileName);
        }

        /// <summary>
        /// Get the full path name of the indicated file in the appropriate application folder for log files.
        /// </summary>
        /// <param name="name">The unique name of the file.</param>
        /// <returns>The full log file path name.</returns>
        public static string GetLogFilePath(string name)
        {
            // No separator is added, so "Main" gives "TALLADEXMain.log"; a null or empty name both
            // give "TALLADEX.log", so those callers share one file.
            return Misc.GetFilePath(string.Format("TALLADEX{0}.log", name));
        }
    }
}
