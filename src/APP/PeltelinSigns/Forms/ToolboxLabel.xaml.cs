/*
 * Backs a WPF toolbox that places sign labels in MicroStation. The constructor fills three level
 * combo boxes from the active DGN file's level cache and a text style combo box from the active
 * design file's text styles, preselecting saved user settings where they match, then shows the
 * MicroStation controls and hides the ACAD ones. Each label button reads the saved
 * userLabelTextStyle setting rather than the combo box selection, posts it to the message center,
 * activates it with a key-in and starts a locate command. The post and panel buttons first require
 * at least one field checkbox and pass the checked flags in a SignLabelSetting. Most failures are
 * caught and logged rather than rethrown.
 */
using BraviLia;
using SignsCommon;
using System;
using System.Windows.Controls;

namespace APP.PeltelinSigns.Forms
{
    public partial class ToolboxLabel
    {
        #region CONSTRUCTORS
        /// <summary>
        /// InitializeComponent must run first because SetLayers and SetTextStyles fill named
        /// controls it creates. An exception at any step skips every later step, including the
        /// theme, and is only logged with its message.
        /// </summary>
        public ToolboxLabel()
        {
            try
            {
                InitializeComponent();
                SetLayers();
                SetTextStyles();


                // All three captions read "Level:", matching the level names that SetLayers loads
                // into the combo boxes beside them.
                labelPanelLayer.Content = "Level:";
                labelPostLayer.Content = "Level:";
                labelPostCountLayer.Content = "Level:";
                expanderSaveRecall.Visibility = System.Windows.Visibility.Collapsed;
                // Show MicroStation text style controls
                mstnLabelTextStyle.Visibility = System.Windows.Visibility.Visible;
                cbPanelTextStyle.Visibility = System.Windows.Visibility.Visible;

                // Toggle ACAD visibility
                acadLabelTextStyle.Visibility = System.Windows.Visibility.Collapsed;
                acadTextBoxTextStyle.Visibility = System.Windows.Visibility.Collapsed;
                acadLabelGroupLabels.Visibility = System.Windows.Visibility.Collapsed;
                acadCheckBoxUserGroupPanels.Visibility = System.Windows.Visibility.Collapsed;
                acadLabelArrowDirection.Visibility = System.Windows.Visibility.Collapsed;
                cbApp.Visibility = System.Windows.Visibility.Collapsed; 

                // The theme is applied last, after every visibility change above.
                UserControlUtility.SetTheme(this);
            }
            catch (Exception ex)
            {
                AppLogger.Log("ToolboxLabel - ToolboxLabel: " + ex.Message);
            }
        }
        #endregion

        #region LABEL TEXT STYLES
        // Generate list of text styles
        public void SetTextStyles()
        {
            try
            {
                // The saved style name is read before the list is cleared and rebuilt. If no style
                // of that name exists in the active design file, the combo box text is not set
                // here.
                string teststyle = Dralelin.Properties.Settings.Default.userLabelTextStyle;
                cbPanelTextStyle.Items.Clear();
                // Styles are added in the order the design file's collection yields them; they are
                // not sorted like the level lists.
                foreach (Bentley.Interop.MicroStationDGN.TextStyle textStyle in ORDSignsApp.microstation.ActiveDesignFile.TextStyles)
                {
                    cbPanelTextStyle.Items.Add(textStyle.Name);
                }

                if (cbPanelTextStyle.Items.Contains(teststyle))
                {
                    cbPanelTextStyle.Text = teststyle;
                }
            }
            catch (Exception ex)
            {
                // Logs the whole exception, whereas the other handlers log only the message text.
                AppLogger.LogEx(ex);
            }
        }
        #endregion

        #region POST COUNT LABEL
        private void btnPostCount_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unlike the post and panel buttons, there is no field check here, no SignLabelSetting
            // is passed and no try/catch surrounds the calls.
            ORDSignsApp.microstation.MessageCenter.AddMessage("POST TEXT STYLE = " +
                                                               Dralelin.Properties.Settings.Default.userLabelTextStyle, "",
                                                               Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
            // The key-in is sent before StartLocate, so the saved style is activated before the
            // locate command begins. The name is quoted so that a style name containing spaces
            // stays a single argument.
            ORDSignsApp.microstation.CadInputQueue.SendKeyin("textstyle active \"" +
                                                            Dralelin.Properties.Settings.Default.userLabelTextStyle +
                                                            "\"");
            ORDSignsApp.microstation.CommandState.StartLocate(new DrawPostCountLabelLocate());
        }
        #endregion

        #region POST LABEL
        private void btnPost_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a bool?, and == false is true only for an explicit false. An
                // indeterminate (null) checkbox therefore counts as a chosen field. For example,
                // pay item null with the other two false passes this check.
                if (chkPostPayItem.IsChecked == false && chkPostStation.IsChecked == false && chkPostState.IsChecked == false)
                {
                    // Highlights the prompt and the three field labels, then returns without
                    // activating a text style or starting a command.
                    tbStep.Text = "Add at least one field.";
                    ToolboxCommon.HighlightStep(tbStep, color: "Foreground.Color");
                    ToolboxCommon.HighlightStep(lblPostPayItem, color: "Foreground.Color");
                    ToolboxCommon.HighlightStep(lblPostStation, color: "Foreground.Color");
                    ToolboxCommon.HighlightStep(lblPostState, color: "Foreground.Color");
                    return;
                }
                ORDSignsApp.microstation.MessageCenter.AddMessage("POST TEXT STYLE = " +
                                                                 Dralelin.Properties.Settings.Default.userLabelTextStyle, "",
                                                                 Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
                ORDSignsApp.microstation.CadInputQueue.SendKeyin("textstyle active \"" +
                                                                Dralelin.Properties.Settings.Default.userLabelTextStyle +
                                                                "\"");
                // The != false tests map both true and null to true. With pay item null, station
                // true and state false, the setting gets PostPayItem = true, PostStation = true
                // and PostState = false.
                ORDSignsApp.microstation.CommandState.StartLocate(new DrawPostLabelLocate { Setting = new SignLabelSetting
                {
                    PostPayItem = chkPostPayItem.IsChecked != false, PostStation = chkPostStation.IsChecked != false, PostState = chkPostState.IsChecked != false
                } });

            }
            catch (Exception ex)
            {
                AppLogger.Log("ToolboxLabel - btnPost_Click: " + ex.Message);
            }
        }
        #endregion

        #region PANEL LABEL
        private void btnPanel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Same validation as the post button, applied to the panel name, size and state
                // checkboxes. A null checkbox counts as checked here and in the setting below.
                if (chkPanelName.IsChecked == false && chkPanelSize.IsChecked == false && chkPanelState.IsChecked == false)
                {
                    tbStep.Text = "Add at least one field.";
                    ToolboxCommon.HighlightStep(tbStep, color: "Foreground.Color");
                    ToolboxCommon.HighlightStep(lblPanelName, color: "Foreground.Color");
                    ToolboxCommon.HighlightStep(lblPanelSize, color: "Foreground.Color");
                    ToolboxCommon.HighlightStep(lblPanelState, color: "Foreground.Color");
                    return;
                }
                ORDSignsApp.microstation.MessageCenter.AddMessage("ASSEMBLY " +
                                                                  " TEXT STYLE = " + Dralelin.Properties.Settings.Default.userLabelTextStyle, "",
                                                                    Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
                ORDSignsApp.microstation.CadInputQueue.SendKeyin("textstyle active \"" +
                                                                 Dralelin.Properties.Settings.Default.userLabelTextStyle +
                                                                 "\"");
                // The panel flags are built with the same != false mapping, so an indeterminate
                // checkbox becomes true in the SignLabelSetting.
                ORDSignsApp.microstation.CommandState.StartLocate(new DrawPanelLabelLocate { Setting = new SignLabelSetting
                {
                    PanelName = chkPanelName.IsChecked != false, PanelSize = chkPanelSize.IsChecked != false, PanelState = chkPanelState.IsChecked != false
                } });
            }
            catch (Exception ex)
            {
                AppLogger.Log("ToolboxLabel - btnPanel_Click: " + ex.Message);
            }
        }
        private void btnSettingLoad_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        private void btnSettingSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        #endregion

        #region LEVEL SETTINGS / CLASSIFICATION
        /// <summary>
        /// Reads the three saved level names, clears the three combo boxes, collects every level
        /// name from the active DGN file's level cache and sorts them. It fills each box with the
        /// same sorted list, then restores each saved name or falls back to the text "0".
        /// </summary>
        public void SetLayers()
        {
            try
            {
                // Collect user settings
                string panelLayer = Dralelin.Properties.Settings.Default.userLabelPanelLayer;
                string postLayer = Dralelin.Properties.Settings.Default.userLabelPostLayer;
                string postcountLayer = Dralelin.Properties.Settings.Default.userLabelPostCountLayer;

                // Clear layer/level selections
                cbPanelLayer.Items.Clear();
                cbPostLayer.Items.Clear();
                cbPostCountLayer.Items.Clear();

                // Capture and sort list of level names
                System.Collections.Generic.List<string> levelNames = new System.Collections.Generic.List<string>();
                // Each handle's Name is copied into a plain list, so sorting happens once and the
                // three combo boxes receive identical contents.
                foreach (Bentley.DgnPlatformNET.LevelHandle levelHandle in ORDSignsApp.GetActiveDgnFile().GetLevelCache().GetHandles())
                {
                    levelNames.Add(levelHandle.Name);
                }
                // List<string>.Sort with no comparer uses the default culture-sensitive string
                // comparison, not ordinal order.
                levelNames.Sort();

                // Populate level lists
                foreach (string level in levelNames)
                {
                    cbPanelLayer.Items.Add(level);
                    cbPostLayer.Items.Add(level);
                    cbPostCountLayer.Items.Add(level);
                }

                // Determine default selection
                if (cbPanelLayer.Items.Contains(panelLayer))
                {
                    cbPanelLayer.Text = panelLayer;
                }
                else
                {
                    // The fallback text "0" is set whether or not a level named "0" is in the
                    // list. If the saved panel level no longer exists in the file, the box shows
                    // "0".
                    cbPanelLayer.Text = "0";
                }

                if (cbPostLayer.Items.Contains(postLayer))
                {
                    cbPostLayer.Text = postLayer;
                }
                else
                {
                    cbPostLayer.Text = "0";
                }

                if (cbPostCountLayer.Items.Contains(postcountLayer))
                {
                    cbPostCountLayer.Text = postcountLayer;
                }
                else
                {
                    cbPostCountLayer.Text = "0";
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged. Combo boxes filled before the failure keep
                // their partial contents.
                AppLogger.Log("ToolboxLabel - SetLayers: " + ex.Message);
            }

        }
        #endregion

        #region SPACING
        private void TbPanelTextBoxSpacing_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clears the spacing box every time it gains focus, including when the user returns to
            // it, so any value typed earlier is discarded and must be re-entered.
            tbPanelTextBoxSpacing.Text = string.Empty;
        }
        private void TbPostTextBoxSpacing_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same behaviour for the post spacing box: each focus empties it before typing.
            tbPostTextBoxSpacing.Text = string.Empty;
        }
        #endregion
    }
}
