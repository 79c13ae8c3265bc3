/*
 * Central place for the app's file locations, registry keys and a few conversions. Per-user data
 * folders sit under LocalApplicationData, in a folder named by the DataFolder resource. Each data
 * path property builds and creates its folder on first use and caches it in a static field, while
 * DocumentsPath is recomputed on every read. Registry access goes through one cached key under
 * HKEY_CURRENT_USER\Software. Other helpers turn files into res URIs relative to the resources
 * folder, load packaged images and convert dates.
 */
namespace Fennovan.JalsaVel.Settings
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Windows.Media.Imaging;
    using System.Text;

    using Microsoft.Win32;

    using Fennovan.JalsaVel.Reader;

    public static class AppSettings
    {
        private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Cloud server list, split from a resource string on first request.
        /// </summary>
        private static string[] s_cloudServers;
        /// <summary>
        /// Pack URI prefix for the Assets folder of the JalsaVel assembly; asset names are appended
        /// to it.
        /// </summary>
        private const string c_assetPath = "pack://application:,,,/JalsaVel;component/Assets/";
        private const string c_annotationsFolder = "Annotations";
        private const string c_contentRecordsFolder = "Records";
        private const string c_coversFolder = "Covers";
        private const string c_settingsFolder = "Settings";
        private const string c_traceFolder = "Traces";
        private const string c_analyticsDataFolder = "Data";
        private const string c_resourcesFolder = "resources";
        private const string c_extraCommonFilesFolder = "extra";
        private const string c_extraRecordsFolder = "ExtraRecords";
        private const string c_workingFolder = "Working";
        private const string c_temporaryFolder = "Temporary";
        private const string c_parentFolderIndicator = "..";
        private const int c_leftPanelAnimationDuration = 250;
        private const string c_baseRegistryPath = @"Software\";
        private const string c_appRegistryKey = @"App";
        /// <summary>
        /// Appended directly after the app path, so its leading backslash supplies the separator:
        /// the path is Software\ + app path + \A.
        /// </summary>
        private const string c_activationRegistryKey = @"\A";
        private const string c_userStyleFilename = "userStyle.css";

        private static string s_annotationsPath;
        private static string s_contentRecordsPath;
        private static string s_extraRecordsPath;
        private static string s_coversPath;
        private static string s_settingsPath;
        private static string s_tracePath;
        private static string s_workingPath;
        private static string s_temporaryPath;
        private static string s_analyticsDataPath;
        private static string s_resourcesPath;
        /// <summary>
        /// Cached by ConvertFileToResUri together with the next field: the drive letter of
        /// ResourcesPath and the parent-folder chain that climbs from it to the drive root.
        /// </summary>
        private static char s_resourcesDrive;
        private static string s_resourcesPrefixPath;
        /// <summary>
        /// Opened once by GetGeneralRegistryKey and reused afterwards.
        /// </summary>
        private static RegistryKey s_appRegistryKey;
        private static string s_userStylePath;

        public static string BaseDataFolder
        {
            get
            {
                return App.GetString("DataFolder");

            }
        }

        public static string ResourcesFolder
        {
            get
            {
                // A relative path with no root; ResourcesFolderPath and ResourcesPath are rooted
                // forms of the same name.
                return Path.Combine(BaseDataFolder, c_resourcesFolder);
            }
        }

        public static string ResourcesFolderPath
        {
            get
            {
                // Rooted under the all-users application data folder, unlike ResourcesPath, which
                // CreateDataFolder puts under per-user local application data. This property does
                // not create the folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BaseDataFolder, c_resourcesFolder);
            }
        }

        public static string ExtraCommonFilesFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BaseDataFolder, c_extraCommonFilesFolder);
            }
        }

        public static int LeftPanelAnimationDuration
        {
            get { return c_leftPanelAnimationDuration; }
        }

        public static string ActivationRegistryPath
        {
            get { return c_baseRegistryPath + App.GetString("AppRegistryPath") + c_activationRegistryKey; }
        }

        public static string DefaultDialogCaption
        {
            get { return App.GetString("DefaultDialogCaption"); }
        }

        public static string AnnotationsPath
        {
            get
            {
                // An empty cache triggers creation; each data folder property below follows the
                // same lazy pattern.
                if (String.IsNullOrEmpty(s_annotationsPath))
                {
                    s_annotationsPath = CreateDataFolder(c_annotationsFolder);
                }
                return s_annotationsPath;
            }
        }

        public static string ContentRecordsPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_contentRecordsPath))
                {
                    s_contentRecordsPath = CreateDataFolder(c_contentRecordsFolder);
                }
                return s_contentRecordsPath;
            }
        }

        public static string ExtraRecordsPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_extraRecordsPath))
                {
                    s_extraRecordsPath = CreateDataFolder(c_extraRecordsFolder);
                }
                return s_extraRecordsPath;
            }
        }

        public static string CoversPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_coversPath))
                {
                    s_coversPath = CreateDataFolder(c_coversFolder);
                }
                return s_coversPath;
            }
        }
        public static string SettingsPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_settingsPath))
                {
                    s_settingsPath = CreateDataFolder(c_settingsFolder);
                }
                return s_settingsPath;
            }
        }

        public static string TracePath
        {
            get
            {
                if (String.IsNullOrEmpty(s_tracePath))
                {
                    s_tracePath = CreateDataFolder(c_traceFolder);
                }
                return s_tracePath;
            }
        }


        public static string AnalyticsDataPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_analyticsDataPath))
                {
                    s_analyticsDataPath = CreateDataFolder(c_analyticsDataFolder);
                }
                return s_analyticsDataPath;
            }
        }

        public static string WorkingPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_workingPath))
                {
                    s_workingPath = CreateDataFolder(c_workingFolder);
                }
                return s_workingPath;
            }
        }

        public static string TemporaryPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_temporaryPath))
                {
                    s_temporaryPath = CreateDataFolder(c_temporaryFolder);
                }
                return s_temporaryPath;
            }
        }

        /// <summary>
        /// Determine the current Documents folder for this instance of the app
        /// </summary>
        /// <returns>Creates the selected folder if it doesn't exist</returns>
        public static string DocumentsPath
        {
            get
            {
                string path = string.Empty;
                // An empty user setting falls back to the subfolder named by the DocumentsFolder
                // resource inside the user's Personal folder.
                if (string.IsNullOrEmpty(PersistentSettings.Instance.UserDocumentFolder))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        App.GetString("DocumentsFolder"));
                }
                else
                {
                    path = PersistentSettings.Instance.UserDocumentFolder;
                }
                // Checked on every read, so a changed user folder is created on its next access.
                if(!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string ResourcesPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_resourcesPath))
                {
                    s_resourcesPath = CreateDataFolder(c_resourcesFolder);
                }
                return s_resourcesPath;
            }
        }

        public static string UserStylePath
        {
            get
            {
                if (String.IsNullOrEmpty(s_userStylePath))
                {
                    // Only the path is built here; the stylesheet file itself is not created.
                    s_userStylePath = Path.Combine(ResourcesPath, c_userStyleFilename);
                }
                return s_userStylePath;
            }
        }

        public static string UserStyleFilename
        {
            get { return c_userStyleFilename; }
        }

        public static DateTime UnixEpoch
        {
            get { return s_unixEpoch; }
        }

        public static string ConvertDateTimeToFormattedString(DateTime date)
        {
            // Format "M" is the current culture's month-and-day pattern; a comma and the year
            // follow it.
            return String.Format("{0}, {1}", date.ToString("M"), date.Year);
        }
        public static long ConvertDateTimeToUnixTimestamp(DateTime dateTime)
        {
            // Returns milliseconds, not seconds: one second after the epoch gives 1000. The cast
            // drops any fraction of a millisecond.
            return (long)((dateTime - UnixEpoch).TotalMilliseconds);
        }

        /// <summary>
        /// Creates LocalApplicationData\&lt;DataFolder&gt;\&lt;folder&gt; when missing, including
        /// any missing parent folders, and returns that path.
        /// </summary>
        private static string CreateDataFolder(string folder)
        {
            string baseFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BaseDataFolder);
            string folderPath = Path.Combine(baseFolderPath, folder);

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return folderPath;
        }

        public static string GetCloudServer(int index)
        {
            // Filled on first use from the ';'-separated CloudServers setting.
            s_cloudServers = s_cloudServers ?? App.GetString("CloudServers").Split(';');
            // index must fall within the split list. An empty segment, such as one after a
            // trailing ';', still counts as an entry.
            return s_cloudServers[index];
        }

        public static string ConvertFileToResUri(string filename)
        {
            if (String.IsNullOrEmpty(s_resourcesPrefixPath))
            {
                // Only the first character is kept, which for a rooted path is the drive letter
                // compared below.
                s_resourcesDrive = ResourcesPath[0];
                StringBuilder sb = new StringBuilder();
                int levelsAbove = ResourcesPath.Split(Path.DirectorySeparatorChar).Length - 1;
                for (int i = 0; i < levelsAbove; i++)
                {
                    sb.Append(c_parentFolderIndicator);
                    sb.Append(Path.DirectorySeparatorChar);
                }

                s_resourcesPrefixPath = sb.ToString();
            }

            // If the path isn't on the drive that we expected we can't address it via a relative path
            if (filename[0] != s_resourcesDrive)
            {
                return string.Empty;
            }

            // Substring(3) drops the drive letter, colon and separator of a rooted path.
            string initialPath = s_resourcesPrefixPath + filename.Substring(3);
            return "res:///" + initialPath.Replace(Path.DirectorySeparatorChar, '/');
        }

        public static BitmapImage GetBitmapFromAssets(string assetName)
        {
            BitmapImage image = new BitmapImage();
            // UriSource may only be set between BeginInit and EndInit.
            image.BeginInit();
            image.UriSource = new Uri(c_assetPath + assetName);
            image.EndInit();
            return image;
        }

        public static RegistryKey GetGeneralRegistryKey(string path)
        {
            if (s_appRegistryKey == null)
            {
                string appRegistryPath = c_baseRegistryPath + App.GetString("AppRegistryPath");
                // CreateSubKey opens the key if it exists and creates it otherwise, returning it
                // writable; it stays open for reuse.
                s_appRegistryKey = Registry.CurrentUser.CreateSubKey(appRegistryPath);
            }

            // Each call opens or creates a subkey under the cached app key and returns a new key
            // object.
            return s_appRegistryKey.CreateSubKey(path);
        }

        public static RegistryKey GetAppRegistrykey()
        {
            // Resolves to HKCU\Software\<AppRegistryPath>\App.
            return GetGeneralRegistryKey(c_appRegistryKey);
        }
    }
}
