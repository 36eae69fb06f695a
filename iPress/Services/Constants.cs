/*
 * Builds the paths of the settings file, the SQLite database and named PDF files, all inside the
 * app's local application data folder.
 */
using System;
using System.IO;

namespace iPress.Services
{
    /// <summary>
    /// Files the app keeps in its local data folder.
    /// </summary>
    public static class Constants
    {
        static string DataFolder
        {
            get
            {
                // The folder is made on every access, so a returned path can be written at once;
                // CreateDirectory does nothing when the folder exists.
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string ConfigPath => Path.Combine(DataFolder, "settings.json");

        public static string DatabasePath => Path.Combine(DataFolder, "zendelor.db3");

        public static string GetPdfPath(string fileName) => Path.Combine(DataFolder, fileName);
    }
}
