/*
 * Provides fixed paths for four settings XML files in the user's temp folder, helpers to delete
 * them, and a Yes/No prompt that asks whether saved values should be reloaded. Each path is
 * rebuilt on every read from Path.GetTempPath plus a constant file name, so all callers share the
 * same files. The prompt only appears when the given file exists.
 */
using System.IO;
using System.Linq.Expressions;
using System.Windows.Controls;

namespace SoldaTix
{
    public class AppConfig
    {
        public static string TempSerialSettingXml
        {
            // GetTempPath returns a path ending in a directory separator, so plain concatenation
            // gives a valid file path.
            get { return Path.GetTempPath() + "AllSettings_Serial.xml"; }
        }

        public static string TempLanSettingXml
        {
            get { return Path.GetTempPath() + "AllSettings_LAN.xml"; }
        }

        public static string TempEcoXml
        {
            get { return Path.GetTempPath() + "AllSettings_Eco.xml"; }
        }

        public static string TempConfigXml
        {
            get { return Path.GetTempPath() + "AllSettings_Config.xml"; }
        }

        /// <summary>
        /// Checks existence first, so a missing file is skipped quietly.
        /// </summary>
        public static void DeleteFile(string FileName)
        {
            if (File.Exists(FileName))
            {
                File.Delete(FileName);
            }
        }

        /// <summary>
        /// Removes whichever of the four temp settings files exist; any that are absent are
        /// skipped.
        /// </summary>
        public static void DeleteTempSettingFile()
        {
            if (File.Exists(TempSerialSettingXml))
            {
                File.Delete(TempSerialSettingXml);
            }

            if (File.Exists(TempLanSettingXml))
            {
                File.Delete(TempLanSettingXml);
            }

            if (File.Exists(TempEcoXml))
            {
                File.Delete(TempEcoXml);
            }

            if (File.Exists(TempConfigXml))
            {
                File.Delete(TempConfigXml);
            }
        }

        /// <summary>
        /// Returns true only when FileSource exists and the user answers Yes; a missing file
        /// returns false without showing a dialog.
        /// </summary>
        public static bool LoadPrevSettingsConfirmation(string FileSource)
        {
            if (!File.Exists(FileSource))
            {
                return false;
            }

            if (System.Windows.MessageBox.Show("Do you want to load previous setting values ?", "Confirmation",
                                               System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation)
                == System.Windows.MessageBoxResult.Yes)
            {
                return true;
            }

            return false;
        }
    }
}
