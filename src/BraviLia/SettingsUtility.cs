using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using Dralelin.Properties;

namespace BraviLia
{
    /// <summary>
    /// Loads the user settings from SettingsDefault.xml beside the add-in: the four folder
    /// settings on first start (or when asked to reset) and the toolbox settings.
    /// </summary>
    public class SettingsUtility
    {
        private static readonly string[] FolderSettingNames = { "userBrowse", "userPanelBlockFolder", "userPostBlockLib", "userCustomGuide" };

        private readonly bool resetToDefaults;

        public SettingsUtility(bool resetToDefaults)
        {
            this.resetToDefaults = resetToDefaults;
        }

        /// <summary>
        /// The flag is the updateCellPaths element of SettingsDefault.xml: true (or missing) until
        /// AddDefaultsLoadedFlag clears it.
        /// </summary>
        public bool FolderSettingsWasLoaded()
        {
            return !CheckCellFolderPaths.GetUpdateCellPathsValue;
        }

        /// <summary>
        /// Each folder takes its value from the file; an empty or missing value takes the folder
        /// expected in the workspace.
        /// </summary>
        public void LoadFolderSettings()
        {
            XElement root = LoadDefaultsRoot();
            Settings.Default.userBrowse = GetValue(root, "userBrowse", CheckCellFolderPaths.ExpectedBrowsePath);
            Settings.Default.userPanelBlockFolder = GetValue(root, "userPanelBlockFolder", CheckCellFolderPaths.ExpectedPanelPath);
            Settings.Default.userPostBlockLib = GetValue(root, "userPostBlockLib", CheckCellFolderPaths.ExpectedPostPath);
            Settings.Default.userCustomGuide = GetValue(root, "userCustomGuide", CheckCellFolderPaths.ExpectedGuideSignsPath);
            Settings.Default.Save();
        }

        public void AddDefaultsLoadedFlag()
        {
            Settings.Default.updateCellPaths = false;
            Settings.Default.Save();
            CheckCellFolderPaths.SaveUpdateCellPathsValue();
        }

        /// <summary>
        /// Every other setting the file names takes the file's value; without resetAll only the
        /// settings that are still empty do. The flag, the folders and the post cell list are not
        /// toolbox settings.
        /// </summary>
        public void LoadDefaultToolboxSettings(bool resetAll)
        {
            XElement root = LoadDefaultsRoot();
            if (root == null)
            {
                return;
            }

            foreach (XElement element in root.Elements())
            {
                string name = element.Name.LocalName;
                if (name == "updateCellPaths" || Array.IndexOf(FolderSettingNames, name) >= 0 || Settings.Default.Properties[name] == null)
                {
                    continue;
                }
                if (!resetAll && !string.IsNullOrEmpty(Convert.ToString(Settings.Default[name])))
                {
                    continue;
                }
                try
                {
                    Type type = Settings.Default.Properties[name].PropertyType;
                    Settings.Default[name] = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(element.Value.Trim());
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
            }
            Settings.Default.Save();
        }

        private static XElement LoadDefaultsRoot()
        {
            if (!File.Exists(CheckCellFolderPaths.SettingsDefaultLocation))
            {
                return null;
            }
            return XDocument.Load(CheckCellFolderPaths.SettingsDefaultLocation).Root;
        }

        private static string GetValue(XElement root, string name, string emptyValue)
        {
            string value = root?.Element(name)?.Value.Trim();
            return string.IsNullOrEmpty(value) ? emptyValue : value;
        }
    }
}
