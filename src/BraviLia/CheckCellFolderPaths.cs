/*
 * Derives the expected workspace locations of the sign app folder, the panel cell folder, the post
 * cell library and the guide sign library from the add-in's location. Compares the user's saved
 * settings with those locations. Reads and writes the updateCellPaths flag and the post cell name
 * list in SettingsDefault.xml. The static constructor fixes the workspace root before any member
 * is used. PostCellNames also attaches the post cell library in MicroStation while collecting
 * names.
 */
using Bentley.Interop.MicroStationDGN;

using Dralelin.Properties;

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;

using System.Windows;
using System.Xml.Linq;
using SignsCommon;

namespace BraviLia
{
    public static class CheckCellFolderPaths
    {
        static ApplicationFolders af;

        static CheckCellFolderPaths()
        {
            af = new ApplicationFolders();
            af.AssemblyLocation = typeof(CheckCellFolderPaths).Assembly.Location;
            // The root is two levels above AppExecutable, which is used as a folder since
            // SettingsDefault.xml is appended to it. For example C:\WS\APPS\X gives C:\WS, so
            // ExpectedPanelPath becomes C:\WS\Cell\.
            workspacepath = Directory.GetParent(Directory.GetParent(af.AppExecutable).FullName).FullName;
        }

        private static string workspacepath { get; set; }
        public static string SettingsDefaultLocation { get { return af.AppExecutable + "\\SettingsDefault.xml"; } }
        public static string ExpectedBrowsePath { get { return workspacepath + @"\APPS\PeltelinSigns\"; } }
        /// <summary>
        /// Ends with a separator, matching how SetFields in FieldSetters appends a library file
        /// name directly to the panel folder setting.
        /// </summary>
        public static string ExpectedPanelPath { get { return workspacepath + @"\Cell\"; } }
        public static string ExpectedPostPath { get { return workspacepath + @"\Cell\PavementMarkings.cel"; } }
        public static string ExpectedGuideSignsPath { get { return workspacepath + @"\Cell\mutcd.cel"; } }


        public static bool GetUpdateCellPathsValue
        {
            get
            {
                // A missing file, root or element and any load error all yield true, so cell path
                // updating stays on unless the file says otherwise.
                if (!File.Exists(SettingsDefaultLocation))
                {
                    return true;
                }

                try
                {
                    XDocument xmldoc = XDocument.Load(SettingsDefaultLocation);

                    if (xmldoc == null)
                    {
                        return true;
                    }

                    XElement root = xmldoc.Root;

                    if (root == null)
                    {
                        return true;
                    }

                    if (root.Element("updateCellPaths") != null)
                    {
                        // Only the text "true" in any letter case gives true; surrounding spaces
                        // or any other value give false.
                        return root.Element("updateCellPaths").Value.ToLower() == "true" ? true : false;
                    }
                }
                catch (Exception oErr)
                {
                    ORDSignsApp.LogEx(oErr);
                }

                return true;
            }
        }

        public static void SaveUpdateCellPathsValue()
        {

            if (!File.Exists(SettingsDefaultLocation))
            {
                return;
            }

            try
            {
                XDocument xmldoc = XDocument.Load(SettingsDefaultLocation);

                if (xmldoc == null)
                {
                    return;
                }

                XElement root = xmldoc.Root;

                if (root == null)
                {
                    return;
                }

                // The value is only replaced, never added, so a file without updateCellPaths stays
                // unchanged. bool.ToString writes "True" or "False", which the getter reads back
                // through ToLower.
                if (root.Element("updateCellPaths") != null)
                {
                    root.SetElementValue("updateCellPaths", Settings.Default.updateCellPaths.ToString());
                    xmldoc.Save(SettingsDefaultLocation);
                }
            }
            catch (Exception oErr)
            {
                ORDSignsApp.LogEx(oErr);
            }

        }

        public static bool IsCustomGuidePathDefault
        {
            get
            {
                // Both sides are trimmed and lowercased, so the match ignores case and outer
                // spaces but not differing separators or relative forms.
                if (Settings.Default.userCustomGuide.Trim().ToLower().Equals(ExpectedGuideSignsPath.Trim().ToLower()))
                {
                    return true;
                }
                return false;
            }
        }

        public static bool IsPostBlockPathDefault
        {
            get
            {
                if (Settings.Default.userPostBlockLib.Trim().ToLower().Equals(ExpectedPostPath.Trim().ToLower()))
                {
                    return true;
                }

                return false;
            }
        }

        public static bool IsPanelBlockPathDefault
        {
            get
            {
                if (Settings.Default.userPanelBlockFolder.Trim().ToLower().Equals(ExpectedPanelPath.Trim().ToLower()))
                {
                    return true;
                }


                return false;
            }
        }

        /// <summary>
        /// Gets names of cells in the post library
        /// </summary>
        /// <returns>List of strings containing cell names</returns>
        private static List<string> GetAllCellNames()
        {
            List<string> postCellNameList = new List<string>();

            if (string.IsNullOrWhiteSpace(Settings.Default.userPostBlockLib))
            {
                return postCellNameList;
            }

            // Attaching makes this library the one MicroStation's cell enumerator lists; this
            // method does not detach it afterwards.
            ORDSignsApp.microstation.AttachCellLibrary(Settings.Default.userPostBlockLib, MsdConversionMode.msdConversionModeDefault);

            CellInformationEnumerator cellEnum = ORDSignsApp.microstation.GetCellInformationEnumerator(true, false);

            while (cellEnum.MoveNext())
            {
                postCellNameList.Add(cellEnum.Current.Name);
            }

            return postCellNameList;
        }

        /// <summary>
        /// Gets the post cell names listed in the default settings file that exist in the post cell library
        /// </summary>
        public static List<string> PostCellNames
        {
            get
            {
                List<string> postCellNamesList = new List<string>();

                if (!File.Exists(SettingsDefaultLocation))
                {
                    return postCellNamesList;
                }

                XmlDocument xmldoc = new XmlDocument();

                xmldoc.Load(SettingsDefaultLocation);

                // Names come in file order from the name elements under Settings/postCells. Unlike
                // GetUpdateCellPathsValue, load errors here are not caught and reach the caller.
                XmlNodeList postCellList = xmldoc.SelectNodes("Settings/postCells/name");

                if (postCellList.Count == 0)
                {
                    return postCellNamesList;
                }

                List<string> cellList = GetAllCellNames();

                foreach (XmlNode node in postCellList)
                {
                    string postName = node.InnerText;
                    // List.Contains is case-sensitive, so a kept name must match a library cell
                    // exactly; a name repeated in the file is kept each time.
                    if (cellList.Contains(postName))
                    {
                        postCellNamesList.Add(postName);
                    }
                }

                return postCellNamesList;
            }
        }
    }
}
