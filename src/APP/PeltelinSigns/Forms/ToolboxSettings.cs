/*
 * Builds a settings panel: browse buttons put chosen files and folders into text boxes, diagnostic
 * buttons pass application paths to Process.Start, and the alignment combo moves the host form's
 * tab strip. ValidateCellsAvailable reads the signs XML twice with forward-only readers. The first
 * pass checks that each panel's cell exists in its cell library, the second does the same for each
 * post, and both passes feed one text report that is written to disk and then opened. The host
 * form and the isInitialized flag are set only by the constructor that takes a form, and the
 * alignment handler depends on both.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace APP.PeltelinSigns.Forms
{
    /// <summary>
    /// Interaction logic for ToolboxSettings.xaml
    /// </summary>
    public partial class ToolboxSettings : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Becomes true only in the constructor that takes a form, after m_frm is assigned;
        /// cboAlignment_SelectionChanged returns early while it is false, so it never touches a
        /// null m_frm.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// The hosting form whose tabMain alignment the alignment combo changes; it stays null when
        /// the parameterless constructor is used.
        /// </summary>
        BraviLia.MainForm m_frm = null;
        public ToolboxSettings(BraviLia.MainForm frm)
        {
            // XAML controls must exist before InitializeUI touches them; any SelectionChanged
            // raised while they load still sees isInitialized false.
            InitializeComponent();
            m_frm = frm;
            isInitialized = true;

            // Initialize UI
            InitializeUI();
        }

        /// <summary>
        /// With this constructor m_frm stays null and isInitialized stays false, so the alignment
        /// combo has no effect.
        /// </summary>
        public ToolboxSettings()
        {
            InitializeComponent();

            // Initialize UI
            InitializeUI();
        }

        /// <summary>
        /// Initialize UI
        /// </summary>
        private void InitializeUI()
        {
            // The theme is applied before the visibility and label changes below.
            SignsCommon.UserControlUtility.SetTheme(this);

            // Collapsed, rather than Hidden, so these unused options take no layout space.
            borderUserTwist.Visibility = System.Windows.Visibility.Collapsed;
            borderUserAlignmentMove.Visibility = System.Windows.Visibility.Collapsed;
            borderAlignmentRemove.Visibility = System.Windows.Visibility.Collapsed;
            labelDecimalPlaces.Visibility = System.Windows.Visibility.Collapsed;
            cbDecimalPlaces.Visibility = System.Windows.Visibility.Collapsed;
            labelSorting.Visibility = System.Windows.Visibility.Collapsed;
            cbSorting.Visibility = System.Windows.Visibility.Collapsed;

            // Replaces the label text set in XAML.
            labelPanelBlockFolder.Content = "Panel Cell Folder:";
            labelPostBlockLib.Content = "Post Cell Library:";
        }

        #region Properties

        /// <summary>
        /// These properties read the global application settings on every access, so a path changed
        /// elsewhere is seen the next time it is used.
        /// </summary>
        string SignsAppLogFileSpec
        {
            get
            {
                // ValidateCellsAvailable treats this as a folder and appends "\\" plus
                // CellsLogFileName to it, while btnErrorLog_Click passes it to Process.Start as
                // is.
                return BraviLia.ORDSignsApp.log.SignsAppLogFileSpec;
            }
        }
        string CellsLogFileName
        {
            get
            {
                // Name of the validation report written under SignsAppLogFileSpec.
                return "Cells.txt";
            }
        }
        string PeltelinSignsXmlDocPath
        {
            get
            {
                return BraviLia.ORDSignsApp.appSettings.peltelinXmlDoc.PeltelinSignsXmlDocPath;
            }
        }
        string DocFolder
        {
            get
            {
                return BraviLia.ORDSignsApp.appSettings.DocFolder;
            }
        }
        string DefaultsPath
        {
            get
            {
                return BraviLia.ORDSignsApp.appSettings.DefaultsPath;
            }
        }
        #endregion

        /// <summary>
        /// Lets the user pick a single file; Cancel leaves tbCustom as it was, and the WinForms
        /// dialog is used, so its result is compared with DialogResult.
        /// </summary>
        private void btnCustom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

                dlg.Multiselect = false;

                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // Only the text box is updated here; nothing is saved to settings in this handler.
                tbCustom.Text = dlg.FileName;
            }
            catch (Exception ex)
            {
                SignsCommon.AppLogger.Log("ToolboxSettings - btnCustom_Click: " + ex.Message);
            }
        }

        /// <summary>
        /// Folder picker for tbBrowseFolder; a Cancel or an exception leaves the box unchanged.
        /// </summary>
        private void btnBrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string folder = dlg.SelectedPath;

                // Ensures a trailing backslash so a file name can be appended by plain
                // concatenation, e.g. "C:\Cells" becomes "C:\Cells\", while a drive root such as
                // "C:\" already ends with one and is left alone.
                if (folder.Length > 0 && folder[folder.Length - 1] != '\\')
                {
                    folder += "\\";
                }
                tbBrowseFolder.Text = folder;
            }
            catch (Exception ex)
            {
                SignsCommon.AppLogger.Log("ToolboxSettings - btnBrowseFolder_Click: " + ex.Message);
            }
        }

        /// <summary>
        /// Same single-file pick as btnCustom_Click, filling the post cell library box.
        /// </summary>
        private void btnPostBlockLib_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

                dlg.Multiselect = false;

                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                tbPostBlockLib.Text = dlg.FileName;
            }
            catch (Exception ex)
            {
                SignsCommon.AppLogger.Log("ToolboxSettings - btnPostBlockLib_Click: " + ex.Message);
            }
        }

        /// <summary>
        /// Same folder pick and trailing-backslash rule as btnBrowseFolder_Click, filling the panel
        /// cell folder box.
        /// </summary>
        private void btnPanelBlockFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string folder = dlg.SelectedPath;

                // ValidateCellsAvailable builds panel library paths as userPanelBlockFolder +
                // library name with no separator, which is why folders are stored ending in a
                // backslash.
                if (folder.Length > 0 && folder[folder.Length-1] != '\\')
                {
                    folder += "\\";
                }
                tbPanelBlockFolder.Text = folder;
            }
            catch (Exception ex)
            {
                SignsCommon.AppLogger.Log("ToolboxSettings - btnPanelBlockFolder_Click: " + ex.Message);
            }
        }

        private void cbSorting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Delegates to SettingsUtility: folder settings are loaded first, then the default toolbox
        /// settings; the meaning of the true arguments is defined in that class.
        /// </summary>
        private void btnDefaults_Click(object sender, RoutedEventArgs e)
        {
            BraviLia.SettingsUtility su = new BraviLia.SettingsUtility(true);
            su.LoadFolderSettings();
            su.LoadDefaultToolboxSettings(true);
        }

        private void tbCustom_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #region Diagnostic Settings

        /// <summary>
        /// Each diagnostic button passes one path to Process.Start; a missing path or a failed
        /// start is only written to the application log.
        /// </summary>
        private void btnApplication_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(DocFolder);
            }
            catch (Exception ex)
            {
                SignsCommon.AppLogger.Log("ToolboxSettings.cs - btnApplication_Click" + ex.Message);
            }
        }

        private void btnPELTELINSignsXml_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(PeltelinSignsXmlDocPath);
            }
            catch (Exception ex)
            {
                SignsCommon.AppLogger.Log("ToolboxSettings.cs - btnPELTELINSignsXml_Click" + ex.Message);
            }
        }

        private void btnSettingsDefaultXml_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(DefaultsPath);
            }
            catch (Exception ex)
            {
                SignsCommon.AppLogger.Log("ToolboxSettings.cs - btnSettingsDefaultXml_Click" + ex.Message);
            }
        }

        private void btnErrorLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(SignsAppLogFileSpec);
            }
            catch (Exception ex)
            {
                SignsCommon.AppLogger.Log("ToolboxSettings.cs - btnErrorLog_Click" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns 1 after the report is written and opened; it returns 0 when the XML is missing,
        /// when the user cancels the prompt, or when any exception is caught.
        /// </summary>
        private int ValidateCellsAvailable()
        {
            try
            {
                // Without the signs XML there is nothing to validate, so the user is told and no
                // report is written.
                if (!File.Exists(PeltelinSignsXmlDocPath))
                {
                    System.Windows.MessageBox.Show("PELTELIN.Signs.xml not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return 0;
                }

                // Any answer other than OK, including closing the box, aborts before any library
                // is attached.
                if (System.Windows.MessageBox.Show("Cell validation will take several minutes to generate report." + Environment.NewLine + "Continue?", "Cell Validation", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return 0;
                }

                // Shows which XML file is being validated in the MicroStation Message Center.
                BraviLia.ORDSignsApp.microstation.MessageCenter.AddMessage(PeltelinSignsXmlDocPath, "",
                Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);

                var logSB = new StringBuilder();
                int cellCount = 0, cellsPassed = 0;
                // Each depthNName keeps the name of the most recent start element at that depth,
                // so a deeper element can check its ancestors' path; className and classLibrary
                // carry a depth-2 Class's attributes down to its Panels.
                string depth1Name = string.Empty, depth2Name = string.Empty,
                    depth3Name = string.Empty, depth4Name = string.Empty,
                    depth5Name = string.Empty, depth6Name = string.Empty,
                    className = string.Empty, classLibrary = string.Empty;
 
                // Counters are reset before each pass, since each pass reports its own
                // passed/total figure.
                cellCount = 0;
                cellsPassed = 0;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(PeltelinSignsXmlDocPath))
                {
                    // Supplies the line numbers quoted in the report.
                    System.Xml.IXmlLineInfo xmlLineInfo = reader as System.Xml.IXmlLineInfo;

                    while (reader.Read())
                    {
                        // Only start elements are handled; end elements and text leave the tracked
                        // names untouched until the next sibling or parent replaces them.
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            // Depth 0 is the root element and is not tracked.
                            if (reader.Depth == 1)
                            {
                                depth1Name = reader.Name;
                            }
                            else if (reader.Depth == 2)
                            {
                                depth2Name = reader.Name;
                                // GetAttribute returns null when an attribute is absent; these
                                // values apply to every Panel read until the next depth-2 element.
                                className = reader.GetAttribute("name");
                                classLibrary = reader.GetAttribute("library");
                            }
                            else if (reader.Depth == 3)
                            {
                                // Only the path root > SignPanels > Class > Panel is validated,
                                // e.g. <Class name="X" library="L.cel"><Panel block="B"/></Class>
                                // under SignPanels.
                                if (depth1Name != "SignPanels")
                                    continue;

                                if (depth2Name != "Class")
                                    continue;

                                if (reader.Name != "Panel")
                                    continue;

                                // The panel is counted before its attribute is checked, so a panel
                                // without a block counts toward the total but never toward passed.
                                cellCount++;

                                if (string.IsNullOrEmpty(reader.GetAttribute("block")))
                                {
                                    logSB.AppendLine("Line " + xmlLineInfo.LineNumber + ": Panel missing \"block\" attribute.");
                                    continue;
                                }

                                string panelBlockLibraryName = string.Empty;

                                var blockName = reader.GetAttribute("block");
                                // Classes for which UseGuideSign is true use the userCustomGuide
                                // setting as the complete library path; other classes use folder +
                                // library, e.g. "C:\Cells\" + "Panels.cel" gives
                                // "C:\Cells\Panels.cel".
                                if (BraviLia.ORDSignsApp.appSettings.UseGuideSign(className))
                                {
                                    panelBlockLibraryName = Dralelin.Properties.Settings.Default.userCustomGuide;
                                }
                                else
                                {
                                    panelBlockLibraryName = Dralelin.Properties.Settings.Default.userPanelBlockFolder + classLibrary;
                                }
                                
                                // A missing library is logged without a line number and the panel
                                // counts as not passed.
                                if (!File.Exists(panelBlockLibraryName))
                                {
                                    logSB.AppendLine(":Library: " + panelBlockLibraryName + ": is missing.");
                                    continue;
                                }

                                // The library is attached again for every panel, even when
                                // consecutive panels share one library.
                                BraviLia.ORDSignsApp.microstation.AttachCellLibrary(panelBlockLibraryName,
                                    Bentley.Interop.MicroStationDGN.MsdConversionMode.msdConversionModePrompt);

                                // If the attach does not succeed, the panel is neither logged nor
                                // passed, so it only shows up in the passed/total gap.
                                if (BraviLia.ORDSignsApp.microstation.IsCellLibraryAttached == true)
                                {
  
                                    // Builds a cell library collection and looks for a cell whose
                                    // Name equals the block name exactly; finding none is a
                                    // failure.
                                    if (new Bentley.MstnPlatformNET.CellLibraryCollection(
                                        Bentley.MstnPlatformNET.CellLibraryOptions.ForeignFiles |
                                        Bentley.MstnPlatformNET.CellLibraryOptions.Sort |
                                        Bentley.MstnPlatformNET.CellLibraryOptions.AddReferences)
                                        .FirstOrDefault(a => a.Name == blockName) == null)
                                    {
                                        // The message names the class's library attribute, not the
                                        // full path that was built above.
                                        logSB.AppendLine("Line " + xmlLineInfo.LineNumber + ": Panel \"" + blockName + "\" not found in \"" + classLibrary + "\".");
                                    }
                                    else
                                    {
                                        cellsPassed++;
                                    }
                                }
                            }
                        }
                    }
                }
                // E.g. "Panel cells passed: 40/42"; the blank line separates the panel section
                // from the post section.
                logSB.AppendLine("Panel cells passed: " + cellsPassed + "/" + cellCount);
                logSB.AppendLine("");

                cellCount = 0;
                cellsPassed = 0;
                // A fresh reader is opened because XmlReader is forward-only and the first one was
                // disposed at the end of its using block.
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(PeltelinSignsXmlDocPath))
                {
                    System.Xml.IXmlLineInfo xmlLineInfo = reader as System.Xml.IXmlLineInfo;

                    while (reader.Read())
                    {
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            // Names are tracked down to depth 6, so a depth-7 element can check
                            // its six ancestors.
                            if (reader.Depth == 1)
                            {
                                depth1Name = reader.Name;
                            }
                            else if (reader.Depth == 2)
                            {
                                depth2Name = reader.Name;
                            }
                            else if (reader.Depth == 3)
                            {
                                depth3Name = reader.Name;
                            }
                            else if (reader.Depth == 4)
                            {
                                depth4Name = reader.Name;
                            }
                            else if (reader.Depth == 5)
                            {
                                depth5Name = reader.Name;
                            }
                            else if (reader.Depth == 6)
                            {
                                depth6Name = reader.Name;
                            }
                            else if (reader.Depth == 7)
                            {
                                // Counts every depth-7 element, whatever its name, under SignPosts
                                // > Options > InstallationMethod > Mounting > State > SignType.
                                if (depth1Name != "SignPosts")
                                    continue;

                                if (depth2Name != "Options")
                                    continue;

                                if (depth3Name != "InstallationMethod")
                                    continue;

                                if (depth4Name != "Mounting")
                                    continue;

                                if (depth5Name != "State")
                                    continue;

                                if (depth6Name != "SignType")
                                    continue;

                                cellCount++;

                                // A post without block_name is logged with its line number and
                                // counted as not passed.
                                if (string.IsNullOrEmpty(reader.GetAttribute("block_name")))
                                {
                                    logSB.AppendLine("Line " + xmlLineInfo.LineNumber + ": Post missing \"block_name\" attribute.");
                                    continue;
                                }

                                var blockName = reader.GetAttribute("block_name");

                                // Every post is checked against the single library named in
                                // userPostBlockLib.
                                var postBlockLibraryName = Dralelin.Properties.Settings.Default.userPostBlockLib;

                                if (!File.Exists(postBlockLibraryName))
                                {
                                    logSB.AppendLine(":Library: " + postBlockLibraryName + ": is missing.");
                                    continue;
                                }

                                // As with panels, the library is attached once per post.
                                BraviLia.ORDSignsApp.microstation.AttachCellLibrary(postBlockLibraryName,
                                    Bentley.Interop.MicroStationDGN.MsdConversionMode.msdConversionModePrompt);

                                if (BraviLia.ORDSignsApp.microstation.IsCellLibraryAttached == true)
                                {
                                    if (new Bentley.MstnPlatformNET.CellLibraryCollection(
                                        Bentley.MstnPlatformNET.CellLibraryOptions.ForeignFiles |
                                        Bentley.MstnPlatformNET.CellLibraryOptions.Sort |
                                        Bentley.MstnPlatformNET.CellLibraryOptions.AddReferences)
                                        .FirstOrDefault(a => a.Name == blockName) == null)
                                    {
                                        logSB.AppendLine("Line " + xmlLineInfo.LineNumber + ": Post \"" + blockName + "\" not found in \"" + Dralelin.Properties.Settings.Default.userPostBlockLib + "\".");
                                    }
                                    else
                                    {
                                        // Each post that is found is also echoed to the Message
                                        // Center as the pass runs.
                                        BraviLia.ORDSignsApp.microstation.MessageCenter.AddMessage("Post = " + blockName, "",
                                               Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);

                                        cellsPassed++;
                                    }
                                }
                            }
                        }
                    }
                    // Unlike the panel summary, this line is appended inside the reader's using
                    // block; the resulting text is the same.
                    logSB.AppendLine("Post cells passed: " + cellsPassed + "/" + cellCount);
                }

                // StreamWriter replaces any existing Cells.txt; if writing or opening the report
                // throws, the catch below makes the method return 0.
                StreamWriter logFile = new StreamWriter(SignsAppLogFileSpec + "\\" + CellsLogFileName);
                logFile.Write(logSB.ToString());
                logFile.Close();
                System.Diagnostics.Process.Start(SignsAppLogFileSpec + "\\" + CellsLogFileName);
                return 1;
            }
            catch (Exception ex)
            {
                // The whole exception goes to the application log; the user sees only the code
                // that the caller reports.
                SignsCommon.AppLogger.LogEx(ex);
            }
            return 0;
        }

        /// <summary>
        /// Runs validation and posts its result code to the Message Center: 1 means a report was
        /// produced, 0 means it stopped early or failed.
        /// </summary>
        private void btnValidateBlocks_Click(object sender, RoutedEventArgs e)
        {
            int res = ValidateCellsAvailable();
            BraviLia.ORDSignsApp.microstation.MessageCenter.AddMessage("FINISHED WITH CODE = " + res.ToString(), "",
                Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
        }

        private void cbTheme_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cboAlignment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before the form constructor finishes, or when the parameterless constructor was
            // used, m_frm is not available.
            if (isInitialized == false)
            {
                return;
            }

            // Any item without "Right" falls back to Top. The combo only offers "Top" and "Right".
            // The selected item is read: the combo's text still shows the previous one here.
            if ((cboAlignment.SelectedItem as ComboBoxItem)?.Content.ToString().Contains("Right") == true)
            {
                // tabMain is a WinForms TabControl on the host form, so the change shows at once
                // on that form.
                m_frm.tabMain.Alignment = System.Windows.Forms.TabAlignment.Right;
            }
            else
            {
                m_frm.tabMain.Alignment = System.Windows.Forms.TabAlignment.Top;
            }
        }
    }
}
