/*
 * Copies default resources into the per-user resources path when they are missing. The user
 * stylesheet and a fixed list of font and hyphenation dictionary files are copied from
 * ResourcesFolderPath into ResourcesPath. Existing files are never overwritten, and any failure to
 * create a folder or copy a file is swallowed, so the check never throws for I/O errors.
 */
using System;
using System.IO;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Interop
{
    internal class ResourceFolderCopier
    {
        /// <summary>
        /// Only these file names are checked; other files in the source folder are not copied.
        /// </summary>
        private static readonly string[] s_fontsFiles = { "CourierStd-Bold.otf", "CourierStd-BoldOblique.otf", "CourierStd-Oblique.otf", "CourierStd.otf", 
            "MinionPro-Bold.otf", "MinionPro-BoldIt.otf", "MinionPro-It.otf", "MinionPro-Regular.otf", 
			"MyriadPro-Bold.otf", "MyriadPro-BoldIt.otf", "MyriadPro-It.otf", "MyriadPro-Regular.otf", "SymbolStd.otf" };

		private static readonly string[] s_hyphenDictFiles = { "hyph_de.dic", "hyph_en.dic", "hyph_es.dic", "hyph_fr.dic", "hyph_it.dic", "hyph_pt.dic" };

        private const string c_fontsFolder = "fonts";
        private const string c_hyphenDictsFolder = "hyphenDicts";

        public void CheckResourceFiles()
        {
            string resourceFolderPath = AppSettings.ResourcesFolderPath;
            // The copy happens only when the user file is absent, so a user's edited stylesheet is
            // kept.
            if (!File.Exists(AppSettings.UserStylePath))
            {
                string currentPath = Path.Combine(resourceFolderPath, AppSettings.UserStyleFilename);
                // A missing source file or a denied copy is ignored and leaves the user stylesheet
                // absent.
                try
                {
                    File.Copy(currentPath, AppSettings.UserStylePath);
                }
                catch (Exception)
                {
                }
            }

            CheckResourceFolder(resourceFolderPath, c_fontsFolder, s_fontsFiles);
            CheckResourceFolder(resourceFolderPath, c_hyphenDictsFolder, s_hyphenDictFiles);
        }

        /// <summary>
        /// Source files come from commonDataFolderPath/folderName, and targets go to
        /// AppSettings.ResourcesPath/folderName.
        /// </summary>
        private void CheckResourceFolder(string commonDataFolderPath, string folderName, string[] folderFiles)
        {
            string currentFolderPath = Path.Combine(AppSettings.ResourcesPath, folderName);
            if (!Directory.Exists(currentFolderPath))
            {
                try
                {
                    // If creating the folder fails, each copy into it fails as well, and those
                    // failures are ignored below.
                    Directory.CreateDirectory(currentFolderPath);
                }
                catch (Exception)
                {
                }
            }

            foreach (string fileName in folderFiles)
            {
                string currentPath = Path.Combine(currentFolderPath, fileName);
                // Files already present are skipped, which makes repeated runs cheap and leaves
                // user copies untouched.
                if (!File.Exists(currentPath))
                {
                    string commonDataPath = Path.Combine(commonDataFolderPath, folderName, fileName);
                    try
                    {
                        File.Copy(commonDataPath, currentPath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }        
    }
}
