using System;
using System.IO;

namespace TALLADEX.Tests
{
    // Creates the data folder that an install creates, and gives each test its own configuration name.
    public static class DataFolder
    {
        /// <summary>
        /// Under CommonApplicationData, so it is shared by every user on the machine.
        /// </summary>
        public static readonly string Path = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cynevel", "SimApi");

        public static string NewName()
        {
            Directory.CreateDirectory(Path);
            // The "N" format has no dashes, giving each test its own configuration and log files.
            return "Test" + Guid.NewGuid().ToString("N");
        }

        public static string File(string name, string extension)
        {
            return System.IO.Path.Combine(Path, "TALLADEX" + name + extension);
        }
    }
}
