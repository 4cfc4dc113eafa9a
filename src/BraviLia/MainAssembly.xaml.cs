/*
 * Drives the WPF form that builds sign assemblies of panels and a post and places them in the
 * active MicroStation drawing. All working state lives in the shared PeltelinSigns object: Mode
 * chooses the layout (none, View, Create or Edit), and CurAssembly and CurPanel hold what the form
 * edits and previews. The user confirms sections in order. First come the assembly settings. Next
 * come the panels, chosen through application, class and name lists and put on a grid of location
 * buttons whose border colors track which slots are taken. Then comes a post, chosen through a
 * five-level cascade of definitions filtered by the assembly's area and width, and last the
 * placement commands. Picking an assembly in cbAssemblies reloads its panel attributes from
 * drawing elements and switches to View, and ConfirmAssembly re-imports the drawing and selects
 * the same name again.
 */
#region Imports

using Bentley.Interop.MicroStationDGN;
using SignsCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dralelin.Properties;
using Bentley.DgnPlatformNET;
using System.Windows.Threading;
using System.IO;

#endregion

namespace BraviLia
{
    public partial class MainAssembly : UserControl
    {
        /// <summary>
        /// Set to true at the start of the constructor and cleared only after the item type, pay
        /// item list and transition steps have run, so an exception before that point leaves it
        /// true. The selection handlers below test the framework's IsInitialized instead.
        /// </summary>
        private bool isinitializing { get; set; }

        /// <summary>
        /// Location buttons built by ButtonLocations.SetPanelLocationButtons. Each button's Content
        /// text is the location key matched against SignPanel.Location. Its border brush records
        /// state: Green for an occupied slot, Yellow for the current or relocating slot, and a
        /// cleared border for a free one. GetFreePosition and the location popup read these colors,
        /// so every add, remove, mirror and relocate must keep them in step with
        /// CurAssembly.Panels.
        /// </summary>
        private List<System.Windows.Controls.Button> btnLocations;

        private string highlightedAssembly = string.Empty;

        /// <summary>
        /// Step text saved by miRelocate_Click before it shows its relocate prompt. It is written
        /// back to tbStep when the location popup closes or a relocate target is chosen, and
        /// SetMode empties it.
        /// </summary>
        private string lastStep = string.Empty;

        /// <summary>
        /// Name the current assembly had when SetModeEdit applied the edit layout.
        /// </summary>
        private string oldAssemblyName = string.Empty;
        /// <summary>
        /// Post definitions usable for the current assembly: xmlPostDefs narrowed by InRange on the
        /// assembly's area and width, or the whole set right after a new selection in cbAssemblies.
        /// The installation-to-option cascade, cbOption_SelectionChanged and the post search all
        /// read this list, so it must be filtered again whenever the assembly's area or width can
        /// have changed.
        /// </summary>
        private List<PostDef> postDefFilter;

        /// <summary>
        /// Location popup mode: Relocate while a panel is being moved, Normal once the popup
        /// closes. Any value other than Relocate lets SetLocationButtons and
        /// buttonLocationSelect_Click follow PeltelinSigns.Mode instead.
        /// </summary>
        private string panelMode = string.Empty;

        /// <summary>
        /// Location of the panel chosen for relocation through the context menu. The panel there
        /// moves to the chosen target, and any panel already at the target takes this location.
        /// </summary>
        private string relocateLocation = string.Empty;
        /// <summary>
        /// Post definition reader over the application's XML document, kept so
        /// cbAssemblies_SelectionChanged can fetch a fresh list.
        /// </summary>
        private readonly PeltelinSignsXmlPosts xmlPosts;

        /// <summary>
        /// Full post definition list read once in the constructor; every area and width filter
        /// starts from it.
        /// </summary>
        private readonly List<PostDef> xmlPostDefs;

        /// <summary>
        /// Builds the control and prepares what the handlers rely on, in this order: settings,
        /// location buttons, the application list, the post and panel definition lists, the shared
        /// data context, the start layout, assemblies from the drawing, the item type library, the
        /// transition plan and the workspace folder paths. All steps run inside one try block, so
        /// an exception skips the remaining steps and is logged. The attribute update has its own
        /// try, so a failure there does not stop the steps after it.
        /// </summary>
        public MainAssembly()
        {
            isinitializing = true;
            InitializeComponent();

			// Folder settings are loaded and flagged only when FolderSettingsWasLoaded reports
			// they have not been loaded yet. Default toolbox settings are loaded on every
			// construction, with false passed in.
			SettingsUtility su = new SettingsUtility(false);
			if (!su.FolderSettingsWasLoaded())
			{
				su.LoadFolderSettings();
				su.AddDefaultsLoadedFlag();
			}
			su.LoadDefaultToolboxSettings(false);

			try
            {
                // The location buttons must exist before the popup, GetFreePosition,
                // ClearAllPositions or the mirror and add handlers use them.
                btnLocations = ButtonLocations.SetPanelLocationButtons(this);

                // Dispatcher processing is suspended while the application names are added in bulk
                // and resumes when the using block disposes the handle. The same pattern guards
                // every bulk fill of a combo or list below.
                using (Dispatcher.DisableProcessing())
                {
                    foreach (var application in ORDSignsApp.appSettings.GetApplications())
                        cbApp.Items.Add(application);
                }

                xmlPosts = new PeltelinSignsXmlPosts(ORDSignsApp.appSettings.peltelinXmlDoc);
                // xmlPostDefs and postDefFilter are each taken from their own GetPostDefs call.
                // postDefFilter starts as the unfiltered set until an assembly supplies an area
                // and width.
                xmlPostDefs = xmlPosts.GetPostDefs();
                postDefFilter = xmlPosts.GetPostDefs();
                // The panel search list starts with the first ten panel definitions, the same
                // default tbPanelFilter_TextChanged restores when its text is blank.
                lvPanels.ItemsSource = ORDSignsApp.appSettings.panelDefs.Take(10);
                cbPanelState.ItemsSource = ORDSignsApp.appSettings.GetPanelStates();

                // Makes the shared sign object the data context for the control's bindings.
                DataContext = ORDSignsApp.peltelinSigns;

                // Starts with no mode: every toolbar button is shown and every section is
                // collapsed.
                SetModeNull();

                // Assemblies are read from the active drawing before the item type library is
                // created and the transition plan runs.
                PeltelinSigns.ImportFromDrawing();

                SignsItemTypeLibrary.Create();

                // Runs the transition plan with restoreToCurrentVersion false, before the panel
                // and post attribute update below.
                var plan = new VersionTools.TransitionPlans.AN2APlan(restoreToCurrentVersion: false);
                plan.ExecutePlan();

                try
                {
                    // A failure while updating panel and post attributes is logged with the
                    // constructor's logger and does not stop the pay item list or the workspace
                    // folder settings from loading.
                    var itemTypeUpdater = new ItemTypeUpdater();
                    itemTypeUpdater.UpdatePanelAndPostAttributes();                    
                }
                catch (Exception exc)
                {
	                LogMainAssemblyCtorException(exc);
                }

                // Builds the panel-only pay item list; it runs after the attribute update whether
                // or not that update threw.
                PanelOnlyInitialize.BuildPanelOnlyPayItemList();

                isinitializing = false;

                var folderPathsAreValid = true;

                // Each of the four workspace configuration variables, when defined, overrides the
                // matching user setting with its value. An undefined one leaves the stored setting
                // as it was.
                if (ORDSignsApp.microstation.ActiveWorkspace.IsConfigurationVariableDefined("PELTELIN_SIGNS_BROWSE_PATH"))
                    Dralelin.Properties.Settings.Default.userBrowse =
                    ORDSignsApp.microstation.ActiveWorkspace.ConfigurationVariableValue("PELTELIN_SIGNS_BROWSE_PATH", true);
                else
                    folderPathsAreValid = false;

                if (ORDSignsApp.microstation.ActiveWorkspace.IsConfigurationVariableDefined("PELTELIN_SIGNS_PANELCELLS_PATH"))
                    Dralelin.Properties.Settings.Default.userPanelBlockFolder =
                    ORDSignsApp.microstation.ActiveWorkspace.ConfigurationVariableValue("PELTELIN_SIGNS_PANELCELLS_PATH", true);
                else
                    folderPathsAreValid = false;

                if (ORDSignsApp.microstation.ActiveWorkspace.IsConfigurationVariableDefined("PELTELIN_SIGNS_POSTCELLS_FILE"))
                    Dralelin.Properties.Settings.Default.userPostBlockLib =
                    ORDSignsApp.microstation.ActiveWorkspace.ConfigurationVariableValue("PELTELIN_SIGNS_POSTCELLS_FILE", true);
                else
                    folderPathsAreValid = false;

                if (ORDSignsApp.microstation.ActiveWorkspace.IsConfigurationVariableDefined("PELTELIN_SIGNS_GUIDESIGNS_FILE"))
                    Dralelin.Properties.Settings.Default.userCustomGuide =
                    ORDSignsApp.microstation.ActiveWorkspace.ConfigurationVariableValue("PELTELIN_SIGNS_GUIDESIGNS_FILE", true);
                else
                    folderPathsAreValid = false;
            }
            catch (Exception exc)
            {
	            LogMainAssemblyCtorException(exc);
            }

        }

        /// <summary>
        /// Writes the message and the stack trace of a constructor failure as two separate log
        /// lines.
        /// </summary>
        private void LogMainAssemblyCtorException(Exception exc)
        {
	        ORDSignsApp.Log("MainAssembly constructor exception: " + exc.Message);
	        ORDSignsApp.Log("MainAssembly constructor exception stacktrace: " + exc.StackTrace);
        }


        #region Assembly Panel

        /// <summary>
        /// Starts a new assembly: Create mode, the settings step prompt, a blank assembly and
        /// panel, an automatic name, the Panel and Post structure and the current time as creation
        /// time. The new objects are created only after Mode is first set. When setting Mode
        /// applies the Create layout, SetModeCreate clears cbAssemblies, and
        /// cbAssemblies_SelectionChanged then installs blank objects and asks for View. Creating
        /// the assembly afterwards keeps it from being replaced, and the final assignment restores
        /// Create.
        /// </summary>
        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            PeltelinSigns.Mode = "Create";
            expAssembly.Visibility = Visibility.Visible;
            expAssembly.IsExpanded = true;
            tbStep.Text = "Set assembly settings.";
            ToolboxCommon.HighlightStep(tbStep, "Foreground.Color", true);

            PeltelinSigns.CurAssembly = new SignAssembly();
            PeltelinSigns.CurPanel = new SignPanel();

            PeltelinSigns.CurAssembly.Name = PeltelinSigns.GetAssemblyNameAuto();
            PeltelinSigns.CurAssembly.Structure = "Panel and Post";

            PeltelinSigns.CurAssembly.CreatedTime = DateTime.Now;

            PeltelinSigns.Mode = "Create";
        }

        /// <summary>
        /// Loads an assembly from an XML file as a new assembly in Create mode. Its name gets a
        /// suffix and passes through GetNextAssemblyName, its creation time is reset, and the form
        /// is filled and opened for editing. Beyond Mode and the cleared step text, nothing changes
        /// when the dialog returns a blank path or the file does not load.
        /// </summary>
        private void buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PeltelinSigns.Mode = "Create";
                this.tbStep.Text = string.Empty;
                var path = string.Empty;
                var loadedFromPeltelinDefaultFolder = false;
                // ShowOpenAssembly fills both the path and the default-folder flag through ref,
                // and the flag is handed on to XMLOpen.
                PeltelinSigns.ShowOpenAssembly(ref path, ref loadedFromPeltelinDefaultFolder);

                if (string.IsNullOrWhiteSpace(path))
                    return;

                var signAssembly = SignAssembly.XMLOpen(path, loadedFromPeltelinDefaultFolder);

                if (signAssembly == null)
                    return;

                // A hyphen is appended before GetNextAssemblyName picks the final name, so for a
                // file holding assembly A1 the name passed on is A1-.
                signAssembly.Name += "-";
                signAssembly.Name = PeltelinSigns.GetNextAssemblyName(signAssembly.Name);
                signAssembly.CreatedTime = DateTime.Now;

                // SetCurAssembly installs the loaded object. Its first panel becomes current, or a
                // blank panel when the file holds none.
                PeltelinSigns.SetCurAssembly(signAssembly);

                if (PeltelinSigns.CurAssembly.Panels.Count != 0)
                    PeltelinSigns.CurPanel = PeltelinSigns.CurAssembly.Panels[0];
                else
                    PeltelinSigns.CurPanel = new SignPanel();

                // Post definitions are narrowed to the loaded assembly's area and width before the
                // installation list is rebuilt from them.
                this.postDefFilter = this.xmlPostDefs.Where(a => this.InRange(PeltelinSigns.CurAssembly.Area, a.AreaMin, a.AreaMax, a.AreaMinType, a.AreaMaxType) &&
                                                 this.InRange(PeltelinSigns.CurAssembly.Width, a.WidthMin, a.WidthMax, a.WidthMinType, a.WidthMaxType)).ToList();

                using (Dispatcher.DisableProcessing())
                {
                    // The saved post values are copied to locals before any combo is touched,
                    // because setting combo text below runs the selection handlers that rebuild
                    // the lower lists.
                    var name = PeltelinSigns.CurAssembly.Name;
                    var structure = PeltelinSigns.CurAssembly.Structure;

                    var installation = PeltelinSigns.CurAssembly.Post.Installation;
                    var mounting = PeltelinSigns.CurAssembly.Post.Mounting;
                    var state = PeltelinSigns.CurAssembly.Post.State;
                    var signType = PeltelinSigns.CurAssembly.Post.SignType;
                    var option = PeltelinSigns.CurAssembly.Post.Option;
                    var blockName = PeltelinSigns.CurAssembly.Post.BlockName;

                    this.cbInstallation.Items.Clear();

                    foreach (var inst in this.postDefFilter.Select(a => a.Installation).Distinct().ToList())
                        this.cbInstallation.Items.Add(inst);

                    // Levels are restored from installation down. Each level is set only when its
                    // current list holds the saved value, because each handler refills the next
                    // list from the choices above it.
                    if (this.cbInstallation.Items.Contains(installation))
                        this.cbInstallation.Text = installation;

                    if (this.cbMounting.Items.Contains(mounting))
                        this.cbMounting.Text = mounting;

                    if (this.cbPostState.Items.Contains(state))
                        this.cbPostState.Text = state;

                    if (this.cbSignType.Items.Contains(signType))
                        this.cbSignType.Text = signType;

                    if (this.cbOption.Items.Contains(option))
                        this.cbOption.Text = option;

                    if (this.cbPostCellName.Items.Contains(blockName))
                        this.cbPostCellName.Text = blockName;

                    this.tbAssemblyName.Text = name;
                    this.cbStructure.Text = structure;
                }

                // Panel editing is always opened. The post section opens only when the assembly is
                // not panel only.
                this.SetPanelModeEdit(true);

                if (PeltelinSigns.CurAssembly.IsPanelOnly)
                    this.expPost.Visibility = Visibility.Collapsed;
                else
                    this.SetPostModeEdit(true);


                this.expAssembly.IsEnabled = true;
                this.expAssembly.IsExpanded = true;
                this.expAssembly.Visibility = Visibility.Visible;


                if (PeltelinSigns.CurAssembly.IsPostOnly)
                {
                    this.expPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.expPanel.IsEnabled = true;
                    this.expPanel.IsExpanded = true;
                    this.expPanel.Visibility = Visibility.Visible;
                }

                if (PeltelinSigns.CurAssembly.IsPanelOnly)
                    this.expPost.Visibility = Visibility.Collapsed;
                else
                {
                    this.expPost.IsEnabled = true;
                    this.expPost.IsExpanded = true;
                    this.expPost.Visibility = Visibility.Visible;
                }

                this.expPlacement.IsEnabled = true;
                this.expPlacement.IsExpanded = true;
                this.expPlacement.Visibility = Visibility.Visible;

                // Placement buttons follow the structure. Post only shows post placement alone,
                // panel and post shows both buttons, and any other structure shows sign placement
                // alone.
                this.buttonSignPlacement.Visibility = Visibility.Visible;
                if (PeltelinSigns.CurAssembly.IsPostOnly)
                {
                    this.buttonSignPlacement.Visibility = Visibility.Collapsed;
                    this.buttonPostPlacement.Visibility = Visibility.Visible;
                }
                else if (PeltelinSigns.CurAssembly.IsPanelAndPost)
                {
                    this.buttonPostPlacement.Visibility = Visibility.Visible;
                }
                else
                {
                    this.buttonPostPlacement.Visibility = Visibility.Collapsed;
                }



                // The assembly preview is rebuilt last, once CurAssembly and CurPanel both refer
                // to the loaded assembly.
                this.RefreshPreviewAssembly();
            }
            catch (Exception exc)
            {
                ORDSignsApp.Log("ToolboxAssembly - buttonOpen_Click: " + exc.Message);
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// XMLSave is called on a fresh SignAssembly with the current assembly as its argument;
        /// nothing else on the form changes.
        /// </summary>
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            var signAssembly = new SignAssembly();
            signAssembly.XMLSave(PeltelinSigns.CurAssembly);
        }

        /// <summary>
        /// Duplicates the current assembly under the next name from GetNextAssemblyName, with
        /// DisplayName set to match, and opens it for editing in Create mode. The copy becomes
        /// CurAssembly only after the layout has been set from the copy's structure flags. Its
        /// first panel then becomes current, or a blank panel when it has none.
        /// </summary>
        private void buttonCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var copyObject = PeltelinSigns.CurAssembly.Copy();
                copyObject.Name = PeltelinSigns.GetNextAssemblyName(copyObject.Name);
                copyObject.DisplayName = copyObject.Name;

                PeltelinSigns.Mode = "Create";
                // SetModeCreate clears the selection, whose handler sets "View"; Create is set
                // again, as buttonNew_Click does.
                PeltelinSigns.Mode = "Create";

                SetAssemblyModeEdit();

                this.SetPanelModeEdit(true);

                if (copyObject.IsPanelOnly)
                    this.expPost.Visibility = Visibility.Collapsed;
                else
                    this.SetPostModeEdit(true);

                this.expPlacement.IsEnabled = true;
                this.expPlacement.IsExpanded = true;
                this.expPlacement.Visibility = Visibility.Visible;

                this.buttonSignPlacement.Visibility = Visibility.Visible;
                if (copyObject.IsPostOnly)
                {
                    this.buttonSignPlacement.Visibility = Visibility.Collapsed;
                    this.buttonPostPlacement.Visibility = Visibility.Visible;
                }
                else if (copyObject.IsPanelAndPost)
                {
                    this.buttonPostPlacement.Visibility = Visibility.Visible;
                }
                else
                {
                    this.buttonPostPlacement.Visibility = Visibility.Collapsed;
                }

                PeltelinSigns.CurAssembly = copyObject;

                if (PeltelinSigns.CurAssembly.Panels.Count != 0)
                    PeltelinSigns.CurPanel = PeltelinSigns.CurAssembly.Panels[0];
                else
                    PeltelinSigns.CurPanel = new SignPanel();


                // Re-runs the option logic on the current combo selections. The copy's post takes
                // that definition's pay name and pay item, and the post cell list and post preview
                // are rebuilt.
                this.cbOption_SelectionChanged();
                this.RefreshPreviewAssembly();
            }
            catch (Exception exc)
            {
                ORDSignsApp.Log("ToolboxAssembly - buttonCopy_Click: " + exc.Message);
            }
        }


        /// <summary>
        /// Only sets Mode to Edit; no layout is applied in this method.
        /// </summary>
        private void buttonEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PeltelinSigns.Mode = "Edit";
            }
            catch (Exception exc)
            {
                ORDSignsApp.Log("ToolboxAssembly - buttonEdit_Click: " + exc.Message);
            }
        }

        /// <summary>
        /// ConfirmAssembly runs first: it switches to View, re-imports from the drawing and selects
        /// the assembly again by name. SetModeNull then clears the mode and collapses every
        /// section, and ClearAllPositions resets every location button.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            ConfirmAssembly();
            SetModeNull();
            this.ClearAllPositions();
        }

        /// <summary>
        /// Applies a location button click according to the popup mode. In Relocate, the panel at
        /// relocateLocation moves to the chosen location and any panel already there moves back to
        /// relocateLocation; with panels at F1 and F2, relocating F1 onto F2 swaps them. In View
        /// the panel at the location becomes current. In Create or Edit, an occupied location makes
        /// its panel current, and otherwise the current panel takes the free location.
        /// </summary>
        private void buttonLocationSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing the popup resets the panel mode, so the mode is read first.
                var panelMode = this.panelMode;
                this.popupLocation.IsOpen = false;
                var locationButton = (System.Windows.Controls.Button)sender;
                var location = locationButton.Content.ToString();

                if (panelMode == "Relocate")
                {
                    this.tbStep.Text = this.lastStep;

                    // The swap happens only while a panel still sits at the source location;
                    // otherwise only the step text is restored.
                    if (PeltelinSigns.CurAssembly.Panels.Any(a => a.Location == this.relocateLocation))
                    {
                        var assemblyPanel = PeltelinSigns.CurAssembly.Panels.First(a => a.Location == this.relocateLocation);
                        SignPanel locationPanel = null;

                        if (PeltelinSigns.CurAssembly.Panels.Any(a => a.Location == location))
                            locationPanel = PeltelinSigns.CurAssembly.Panels.First(a => a.Location == location);

                        assemblyPanel.Location = location;

                        if (locationPanel != null)
                            locationPanel.Location = this.relocateLocation;

                        PeltelinSigns.CurPanel = assemblyPanel;
                        this.RefreshPreviewPanel();
                        this.RefreshPreviewAssembly();
                    }
                }

                else if (PeltelinSigns.Mode == "View")
                {
                    // First finds a match here because SetLocationButtons disables every empty
                    // location in View.
                    PeltelinSigns.CurPanel = PeltelinSigns.CurAssembly.Panels.First(a => a.Location == location);
                    this.RefreshPreviewPanel();
                }

                else if (PeltelinSigns.Mode == "Create" || PeltelinSigns.Mode == "Edit")
                {
                    // An unoccupied location is only written to CurPanel and tbLocation. The panel
                    // joins the assembly when buttonAddPanel_Click accepts it.
                    if (PeltelinSigns.CurAssembly.Panels.Any(a => a.Location == location))
                        PeltelinSigns.CurPanel = PeltelinSigns.CurAssembly.Panels.First(a => a.Location == location);
                    else
                    {
                        PeltelinSigns.CurPanel.Location = location;
                        this.tbLocation.Text = location;
                    }

                    this.RefreshPreviewPanel();

                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Rebuilds the class list for the chosen application and keeps the previous class when the
        /// new application offers it too. Size and panel state are cleared only when the box has
        /// focus or its drop-down is open. Changes made in code, such as from the panel search,
        /// therefore keep them.
        /// </summary>
        private void cbApp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            try
            {
                // The selected class is read before Items.Clear, because clearing the items drops
                // the selection.
                var cbClassText = this.cbClass.SelectedItem == null ? string.Empty : this.cbClass.SelectedItem.ToString();
                this.cbClass.Items.Clear();

                if (this.cbApp.SelectedItem == null)
                    return;

                using (Dispatcher.DisableProcessing())
                {
                    foreach (var className in ORDSignsApp.appSettings.GetClasses(this.cbApp.SelectedItem.ToString()))
                        this.cbClass.Items.Add(className);

                    if (!string.IsNullOrEmpty(cbClassText) && this.cbClass.Items.Contains(cbClassText))
                        this.cbClass.Text = cbClassText;
                }

                if (this.cbApp.IsFocused || this.cbApp.IsDropDownOpen)
                {
                    this.tbSize.Text = string.Empty;
                    this.cbPanelState.SelectedItem = null;
                }

            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }

        }

        /// <summary>
        /// Lists the panels of the chosen application and class as sorted entries of the form Name
        /// [Desc]. cbName_SelectionChanged parses this form and lvPanels_MouseClick matches against
        /// it, so the format must stay the same in all three places.
        /// </summary>
        private void cbClass_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            try
            {
                this.cbName.Items.Clear();

                if (this.cbClass.SelectedItem == null)
                    return;

                using (Dispatcher.DisableProcessing())
                {
                    var tempList = new List<string>();

                    foreach (var panelDef in ORDSignsApp.appSettings.GetPanelNameDefs(this.cbApp.SelectedItem.ToString(), this.cbClass.SelectedItem.ToString()))
                    {
                        tempList.Add(panelDef.PanelName + " [" + panelDef.PanelDesc + "]");
                    }
                    tempList.Sort();
                    foreach (var item in tempList)
                    {
                        this.cbName.Items.Add(item);
                    }
                }
                if (this.cbClass.IsFocused || this.cbClass.IsDropDownOpen)
                {
                    this.tbSize.Text = string.Empty;
                    this.cbPanelState.SelectedItem = null;
                }

            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Splits the selected entry at '[' to recover the panel name and description, then looks
        /// up the matching definition by trimmed application, class and name. It fills the size
        /// list and updates the current panel. An entry Name [Desc] gives the parts 'Name ' and
        /// 'Desc]', so PanelName becomes Name and PanelDescription becomes [Desc]. An entry without
        /// '[' keeps the whole text as the name and leaves the description unchanged.
        /// </summary>
        private void cbName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            try
            {
                this.lvSize.Items.Clear();

                // With no selection the panel preview is cleared and its group box hidden; the
                // size list has already been emptied above.
                if (this.cbName.SelectedItem == null)
                {
                    this.imgPanel.Source = null;
                    this.gbPanel.Visibility = Visibility.Collapsed;
                    return;
                }

                var cbNameText = this.cbName.SelectedItem.ToString();
                var panelDescription = string.Empty;

				var nameParts = this.cbName.SelectedItem.ToString().Split(new[] { '[' });
                if (nameParts.Length > 1)
                {
                    cbNameText = nameParts[0].Trim();
                    panelDescription = "[" + nameParts[1].Trim();
                }

				// Find returns null when no definition matches. The size list then stays empty,
				// but the panel name fields are still updated.
				var panelDef = ORDSignsApp.appSettings.panelDefs.Find(a1 => a1.App.Trim() == this.cbApp.SelectedItem.ToString().Trim()
                                                                   && a1.ClassName.Trim() == this.cbClass.SelectedItem.ToString().Trim()
                                                                   && a1.PanelName.Trim() == cbNameText.Trim());

                PeltelinSigns.CurPanel.PanelNameDesc = this.cbName.SelectedItem.ToString();
                PeltelinSigns.CurPanel.PanelName = cbNameText;

                if (nameParts.Length > 1)
                    PeltelinSigns.CurPanel.PanelDescription = panelDescription;

                if (panelDef != null)
                {
                    using (Dispatcher.DisableProcessing())
                    {
                        // A definition with no sizes lists the single entry N/A, which
                        // lvSize_MouseClick ignores.
                        foreach (var size in panelDef.Sizes)
                            this.lvSize.Items.Add(size);

                        if (this.lvSize.Items.Count == 0)
                            this.lvSize.Items.Add("N/A");
                    }
                }

                // A change made by the user clears size and state and has FieldSetters set up the
                // fields for the new panel. A change made in code keeps them.
                if (this.cbName.IsFocused || this.cbName.IsDropDownOpen)
                {
                    this.tbSize.Text = string.Empty;
                    this.cbPanelState.SelectedItem = null;
                    var setter = new FieldSetters();
                    setter.SetFields(PeltelinSigns.CurPanel);
                }

                this.RefreshPreviewPanel();

            }
            catch (ArgumentNullException exc)
            {
                // An ArgumentNullException is written only to the console, not to the application
                // log.
                System.Console.WriteLine("Arg Null Exception: " + exc.Message);
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("System Exception: " + exc.Message);
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Copies the clicked size into tbSize and closes the size popup. The N/A placeholder is
        /// ignored and leaves the popup open.
        /// </summary>
        private void lvSize_MouseClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender == null) return;
                var item = (System.Windows.Controls.ListViewItem)sender;

                if ((string)item.Content == "N/A") return;
                this.popupSize.IsOpen = false;
                this.tbSize.Text = (string)item.Content;
            }
            catch (Exception exc)
            {
                ORDSignsApp.Log("ToolboxAssembly - lvSize_MouseClick: " + exc.Message);
            }
        }

        /// <summary>
        /// Rejects typed text containing any character other than a digit, a lowercase x, a double
        /// quote or a single quote, so sizes such as 30x24 or 2'x3' can be entered. The text is
        /// compared with its filtered copy. Typing X gives an empty filtered copy, which differs
        /// from X, so the input is marked handled and discarded.
        /// </summary>
        private void tbSize_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                var text = e.Text;
                var allowedText = new string((from c in text
                                        where char.IsDigit(c) || c == 'x' || c == '"' || c == '\''
                                        select c).ToArray());
                if (text != allowedText)
                    e.Handled = true;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Adds a back-side copy of every front panel that has no back panel at the same row and
        /// column. The copy goes to the location whose first character is replaced with B, so a
        /// front panel at F3 gets its copy at B3. The loop walks a snapshot because it adds to
        /// CurAssembly.Panels, and changing a List during a foreach over it throws.
        /// </summary>
        private void btnMirror_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var temp = new List<SignPanel>();
                foreach (var panel in PeltelinSigns.CurAssembly.Panels)
                    temp.Add(panel);

                foreach (var panel in temp)
                {
                    if (!panel.Front)
                        continue;

                    if (PeltelinSigns.CurAssembly.Panels.Any(a => !a.Front && (a.Column == panel.Column && a.Row == panel.Row)))
                        continue;
                    var mirror = panel.Copy();
                    mirror.Location = "B" + panel.Location.Substring(1);

                    PeltelinSigns.CurAssembly.Panels.Add(mirror);

                    // Marks the new location's button as occupied, so GetFreePosition and the
                    // popup treat that slot as taken.
                    this.btnLocations.Find(a => a.Content.ToString() == mirror.Location).BorderBrush = Brushes.Green;

                }

                this.RefreshPreviewAssembly();
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Every edit in a panel field rebuilds the panel preview.
        /// </summary>
        private void tbField_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.RefreshPreviewPanel();
        }

        #endregion

        #region ToolboxMode

        /// <summary>
        /// Read-only assembly section: the expander is open, name and structure are disabled, the
        /// row at index 1 of gridAssembly is collapsed to zero height and the confirm button is
        /// hidden.
        /// </summary>
        private void SetAssemblyModeView()
        {
            try
            {
                this.expAssembly.IsEnabled = true;
                this.expAssembly.IsExpanded = true;
                this.expAssembly.Visibility = Visibility.Visible;

                this.tbAssemblyName.IsEnabled = false;

                this.gridAssembly.RowDefinitions[1].Height = new GridLength(0);
                this.cbStructure.IsEnabled = false;
                this.buttonAssembly.Visibility = Visibility.Collapsed;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Enables name and structure and shows the confirm button, but keeps row 1 of gridAssembly
        /// at zero height. SetModeCreate and SetModeEdit give that row a star height instead.
        /// </summary>
        private void SetAssemblyModeEdit()
        {
            try
            {
                this.expAssembly.IsEnabled = true;
                this.expAssembly.IsExpanded = true;
                this.expAssembly.Visibility = Visibility.Visible;

                this.tbAssemblyName.IsEnabled = true;

                this.gridAssembly.RowDefinitions[1].Height = new GridLength(0);
                this.cbStructure.IsEnabled = true;
                this.buttonAssembly.Visibility = Visibility.Visible;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Locks every panel input. It hides the mirror, size, state-all, add and confirm buttons,
        /// collapses row 1 of gridPanel and disables the location button. The expander stays
        /// visible and is open only when expanded is true.
        /// </summary>
        private void SetPanelModeView(bool expanded)
        {
            try
            {
                this.expPanel.IsEnabled = true;
                this.expPanel.IsExpanded = expanded;
                this.expPanel.Visibility = Visibility.Visible;

                this.btnMirror.Visibility = Visibility.Collapsed;

                this.gridPanel.RowDefinitions[1].Height = new GridLength(0);
                this.cbApp.IsEnabled = false;
                this.cbClass.IsEnabled = false;
                this.cbName.IsEnabled = false;
                this.tbSize.IsEnabled = false;
                this.btnSize.Visibility = Visibility.Collapsed;
                this.cbPanelState.IsEnabled = false;
                this.btnStateAll.Visibility = Visibility.Collapsed;

                this.tbField1.IsEnabled = false;
                this.tbField2.IsEnabled = false;
                this.tbField3.IsEnabled = false;
                this.tbField4.IsEnabled = false;
                this.tbField5.IsEnabled = false;
                this.tbField6.IsEnabled = false;

                this.buttonAddPanel.Visibility = Visibility.Collapsed;
                this.buttonPanel.Visibility = Visibility.Collapsed;
                this.buttonLocation.IsEnabled = false;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Counterpart of SetPanelModeView: row 1 of gridPanel takes a star height and every panel
        /// input and button is enabled or shown. It has no try block, so an exception here reaches
        /// the caller.
        /// </summary>
        private void SetPanelModeEdit(bool expanded)
        {
            this.expPanel.IsEnabled = true;
            this.expPanel.IsExpanded = expanded;
            this.expPanel.Visibility = Visibility.Visible;

            this.btnMirror.Visibility = Visibility.Visible;

            this.gridPanel.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            this.cbApp.IsEnabled = true;
            this.cbClass.IsEnabled = true;
            this.cbName.IsEnabled = true;
            this.tbSize.IsEnabled = true;
            this.btnSize.Visibility = Visibility.Visible;
            this.cbPanelState.IsEnabled = true;
            this.btnStateAll.Visibility = Visibility.Visible;

            this.tbField1.IsEnabled = true;
            this.tbField2.IsEnabled = true;
            this.tbField3.IsEnabled = true;
            this.tbField4.IsEnabled = true;
            this.tbField5.IsEnabled = true;
            this.tbField6.IsEnabled = true;

            this.buttonAddPanel.Visibility = Visibility.Visible;
            this.buttonPanel.Visibility = Visibility.Visible;
            this.buttonLocation.IsEnabled = true;
        }

        /// <summary>
        /// Locks the post inputs and collapses row 0 of gridPost. For a post-only assembly it also
        /// collapses the panel section.
        /// </summary>
        private void SetPostModeView(bool expanded)
        {
            try
            {
                if (PeltelinSigns.CurAssembly.IsPostOnly)
                    this.expPanel.Visibility = Visibility.Collapsed;

                this.expPost.IsEnabled = true;
                this.expPost.IsExpanded = expanded;
                this.expPost.Visibility = Visibility.Visible;

                this.gridPost.RowDefinitions[0].Height = new GridLength(0);
                this.cbInstallation.IsEnabled = false;
                this.cbMounting.IsEnabled = false;
                this.cbPostState.IsEnabled = false;
                this.cbSignType.IsEnabled = false;
                this.cbOption.IsEnabled = false;
                this.cbPostCellName.IsEnabled = false;
                this.buttonPost.Visibility = Visibility.Collapsed;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Unlocks the post inputs and gives row 0 of gridPost a star height. For a post-only
        /// assembly it also collapses the panel section.
        /// </summary>
        private void SetPostModeEdit(bool expanded)
        {
            try
            {
                if (PeltelinSigns.CurAssembly.IsPostOnly)
                    this.expPanel.Visibility = Visibility.Collapsed;
                this.expPost.IsEnabled = true;
                this.expPost.IsExpanded = expanded;
                this.expPost.Visibility = Visibility.Visible;

                this.gridPost.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                this.cbInstallation.IsEnabled = true;
                this.cbMounting.IsEnabled = true;
                this.cbPostState.IsEnabled = true;
                this.cbSignType.IsEnabled = true;
                this.cbOption.IsEnabled = true;
                this.cbPostCellName.IsEnabled = true;
                this.buttonPost.Visibility = Visibility.Visible;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Clears the shared mode and returns to the start layout: every toolbar button is visible
        /// and every section is collapsed.
        /// </summary>
        private void SetModeNull()
        {
            PeltelinSigns.Mode = null;
            this.tbAssemblies.Visibility = Visibility.Visible;
            this.cbAssemblies.Visibility = Visibility.Visible;
            this.buttonNew.Visibility = Visibility.Visible;
            this.buttonOpen.Visibility = Visibility.Visible;
            this.buttonSave.Visibility = Visibility.Visible;
            this.buttonCopy.Visibility = Visibility.Visible;
            this.buttonEdit.Visibility = Visibility.Visible;
            this.buttonCancel.Visibility = Visibility.Visible;
            this.expAssembly.IsExpanded = false;
            this.expAssembly.Visibility = Visibility.Collapsed;
            this.expPanel.Visibility = Visibility.Collapsed;
            this.expPost.Visibility = Visibility.Collapsed;
            this.expPlacement.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Lays out View mode from CurAssembly. An assembly with a blank name shows only the list,
        /// New, Open and Cancel, with every section collapsed. A named assembly shows the full
        /// toolbar and read-only assembly and panel sections, plus the post section unless it is
        /// panel only. Placement stays collapsed either way, and a null CurAssembly makes the name
        /// check throw, which is logged.
        /// </summary>
        private void SetModeView()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(PeltelinSigns.CurAssembly.Name))
                {
                    this.tbAssemblies.Visibility = Visibility.Visible;
                    this.cbAssemblies.Visibility = Visibility.Visible;
                    this.buttonNew.Visibility = Visibility.Visible;
                    this.buttonOpen.Visibility = Visibility.Visible;
                    this.buttonSave.Visibility = Visibility.Collapsed;
                    this.buttonCopy.Visibility = Visibility.Collapsed;
                    this.buttonEdit.Visibility = Visibility.Collapsed;
                    this.buttonCancel.Visibility = Visibility.Visible;

                    this.expAssembly.Visibility = Visibility.Collapsed;
                    this.expPanel.Visibility = Visibility.Collapsed;
                    this.expPost.Visibility = Visibility.Collapsed;
                    this.expPlacement.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.tbAssemblies.Visibility = Visibility.Visible;
                    this.cbAssemblies.Visibility = Visibility.Visible;
                    this.buttonNew.Visibility = Visibility.Visible;
                    this.buttonOpen.Visibility = Visibility.Visible;
                    this.buttonSave.Visibility = Visibility.Visible;
                    this.buttonCopy.Visibility = Visibility.Visible;
                    this.buttonEdit.Visibility = Visibility.Visible;
                    this.buttonCancel.Visibility = Visibility.Visible;

                    this.SetAssemblyModeView();
                    this.SetPanelModeView(true);

                    if (PeltelinSigns.CurAssembly.IsPanelOnly)
                        this.expPost.Visibility = Visibility.Collapsed;
                    else
                        this.SetPostModeView(true);

                    this.expPlacement.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Hides the assembly list and every toolbar button but Cancel, and opens only the editable
        /// assembly section with row 1 of gridAssembly at star height. When an assembly was
        /// selected, clearing cbAssemblies.SelectedItem at the end runs
        /// cbAssemblies_SelectionChanged. That handler installs a blank assembly and panel and
        /// calls SetMode with View.
        /// </summary>
        private void SetModeCreate()
        {
            try
            {
                this.tbAssemblies.Visibility = Visibility.Collapsed;
                this.cbAssemblies.Visibility = Visibility.Collapsed;
                this.buttonNew.Visibility = Visibility.Collapsed;
                this.buttonOpen.Visibility = Visibility.Collapsed;
                this.buttonSave.Visibility = Visibility.Collapsed;
                this.buttonCopy.Visibility = Visibility.Collapsed;
                this.buttonEdit.Visibility = Visibility.Collapsed;
                this.buttonCancel.Visibility = Visibility.Visible;

                this.expAssembly.IsEnabled = true;
                this.expAssembly.IsExpanded = true;
                this.expAssembly.Visibility = Visibility.Visible;

                this.tbAssemblyName.IsEnabled = true;
                this.cbJustification.IsEnabled = true;

                this.gridAssembly.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                this.cbStructure.IsEnabled = true;
                this.buttonAssembly.Visibility = Visibility.Visible;

                this.expPanel.Visibility = Visibility.Collapsed;
                this.expPost.Visibility = Visibility.Collapsed;
                this.expPlacement.Visibility = Visibility.Collapsed;

                this.cbAssemblies.SelectedItem = null;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Opens every section for editing the current assembly: assembly, panel, post unless panel
        /// only, and placement with the buttons its structure allows, plus the Finish button. The
        /// toolbar is hidden except Cancel, and the current name is saved in oldAssemblyName first.
        /// </summary>
        private void SetModeEdit()
        {
            try
            {
                this.oldAssemblyName = PeltelinSigns.CurAssembly.Name;
                this.tbAssemblies.Visibility = Visibility.Collapsed;
                this.cbAssemblies.Visibility = Visibility.Collapsed;
                this.buttonNew.Visibility = Visibility.Collapsed;
                this.buttonOpen.Visibility = Visibility.Collapsed;
                this.buttonSave.Visibility = Visibility.Collapsed;
                this.buttonCopy.Visibility = Visibility.Collapsed;
                this.buttonEdit.Visibility = Visibility.Collapsed;
                this.buttonAssembly.Visibility = Visibility.Collapsed;
                this.buttonCancel.Visibility = Visibility.Visible;

                this.expAssembly.IsEnabled = true;
                this.expAssembly.IsExpanded = true;
                this.expAssembly.Visibility = Visibility.Visible;

                this.tbAssemblyName.IsEnabled = true;

                this.gridAssembly.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                this.cbStructure.IsEnabled = true;
                this.buttonAssembly.Visibility = Visibility.Visible;
                this.SetPanelModeEdit(true);

                if (PeltelinSigns.CurAssembly.IsPanelOnly)
                    this.expPost.Visibility = Visibility.Collapsed;
                else
                    this.SetPostModeEdit(true);


                this.expPlacement.IsEnabled = true;
                this.expPlacement.IsExpanded = true;
                this.expPlacement.Visibility = Visibility.Visible;

                this.buttonSignPlacement.Visibility = Visibility.Visible;
                if (PeltelinSigns.CurAssembly.IsPostOnly)
                {
                    this.buttonSignPlacement.Visibility = Visibility.Collapsed;
                    this.buttonPostPlacement.Visibility = Visibility.Visible;
                }
                else if (PeltelinSigns.CurAssembly.IsPanelAndPost)
                {
                    this.buttonPostPlacement.Visibility = Visibility.Visible;
                }
                else
                {
                    this.buttonPostPlacement.Visibility = Visibility.Collapsed;
                }

                this.btnFinish.Visibility = Visibility.Visible;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        #endregion

        #region ToolboxPost

        /// <summary>
        /// First level of the post cascade: lists the distinct mountings postDefFilter offers for
        /// the chosen installation. State, sign type and option narrow their lists the same way,
        /// each matching every choice above it. The option level finally picks one definition.
        /// </summary>
        private void cbInstallation_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            try
            {
                this.cbMounting.Items.Clear();

                if (this.cbInstallation.SelectedItem == null)
                    return;

                var mountings = this.postDefFilter.Where(a1 => a1.Installation == this.cbInstallation.SelectedItem.ToString()).Select(a1 => a1.Mounting).Distinct().ToList();
                using (Dispatcher.DisableProcessing())
                {
                    foreach (var mounting in mountings)
                        this.cbMounting.Items.Add(mounting);
                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Lists the distinct states for the chosen installation and mounting. Both upper
        /// selections must be present, or the list stays empty.
        /// </summary>
        private void cbMounting_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            try
            {
                this.cbPostState.Items.Clear();

                if (this.cbInstallation.SelectedItem == null || this.cbMounting.SelectedItem == null)
                    return;

                var postStates = this.postDefFilter.Where(
                        a1 => a1.Installation ==
                        this.cbInstallation.SelectedItem.ToString() && a1.Mounting == this.cbMounting.SelectedItem.ToString()).Select(a1 => a1.State).Distinct().ToList();
                using (Dispatcher.DisableProcessing())
                {
                    foreach (var postState in postStates)
                        this.cbPostState.Items.Add(postState);
                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Lists the distinct sign types that match the chosen installation, mounting and state.
        /// </summary>
        private void cbPostState_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;
            try
            {
                this.cbSignType.Items.Clear();

                if (this.cbInstallation.SelectedItem == null || this.cbMounting.SelectedItem == null ||
                    this.cbPostState.SelectedItem == null)
                    return;

                var signTypes = this.postDefFilter.Where(a1 => a1.Installation ==
                        this.cbInstallation.SelectedItem.ToString() && a1.Mounting == this.cbMounting.SelectedItem.ToString() &&
                        a1.State == this.cbPostState.SelectedItem.ToString()).Select(a1 => a1.SignType).Distinct().ToList();
                using (Dispatcher.DisableProcessing())
                {
                    foreach (var signType in signTypes)
                        this.cbSignType.Items.Add(signType);
                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }


        /// <summary>
        /// Lists the distinct options that match all four upper choices.
        /// </summary>
        private void cbSignType_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            try
            {
                this.cbOption.Items.Clear();

                if (this.cbInstallation.SelectedItem == null || this.cbMounting.SelectedItem == null ||
                    this.cbPostState.SelectedItem == null || this.cbSignType.SelectedItem == null)
                    return;

                var options = this.postDefFilter.Where(a1 => a1.Installation ==
                        this.cbInstallation.SelectedItem.ToString() && a1.Mounting == this.cbMounting.SelectedItem.ToString() &&
                        a1.State == this.cbPostState.SelectedItem.ToString() &&
                        a1.SignType == this.cbSignType.SelectedItem.ToString()).Select(a1 => a1.Option).Distinct().ToList();
                using (Dispatcher.DisableProcessing())
                {
                    foreach (var option in options)
                        this.cbOption.Items.Add(option);
                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Event wrapper that ignores changes raised before the control is initialized and then
        /// delegates to the parameterless overload, which buttonCopy_Click also calls directly.
        /// </summary>
        private void cbOption_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            this.cbOption_SelectionChanged();

        }

        /// <summary>
        /// Finds the post definition matching all five combo choices. It copies that definition's
        /// pay name and pay item onto the current post and shows the pay item in tbPayItem. With no
        /// option selected, it clears the post preview and stops. When several definitions share
        /// the five values, the first one is used.
        /// </summary>
        private void cbOption_SelectionChanged()
        {
            try
            {
                this.tbPayItem.Text = string.Empty;

                if (this.cbOption.SelectedItem == null)
                {
                    this.imgPost.Source = null;
                    return;
                }

                var postDef = (this.postDefFilter.Find(a => a.Installation == this.cbInstallation.SelectedItem.ToString() &&
                                                  a.Mounting == this.cbMounting.SelectedItem.ToString() &&
                                                  a.State == this.cbPostState.SelectedItem.ToString() &&
                                                  a.SignType == this.cbSignType.SelectedItem.ToString() &&
                                                  a.Option == this.cbOption.SelectedItem.ToString()));

                // Only Create takes the block name from the definition. In other modes the post
                // keeps the cell it already has, and that cell stays selected in the rebuilt list.
                if (PeltelinSigns.Mode == "Create")
                    PeltelinSigns.CurAssembly.Post.BlockName = postDef.BlockName;

                PeltelinSigns.CurAssembly.Post.PayName = postDef.PayName;
                PeltelinSigns.CurAssembly.Post.PayItem = postDef.PayItem;
                this.tbPayItem.Text = postDef.PayItem;
                // The cell list is rebuilt with the post's current block name first, followed by
                // every known post cell name not already present, so no name appears twice.
                this.cbPostCellName.Items.Clear();
                this.cbPostCellName.Items.Add(PeltelinSigns.CurAssembly.Post.BlockName);
                this.cbPostCellName.Text = PeltelinSigns.CurAssembly.Post.BlockName;

                foreach (var postCellName in CheckCellFolderPaths.PostCellNames)
                {
                    if (!this.cbPostCellName.Items.Contains(postCellName))
                        this.cbPostCellName.Items.Add(postCellName);
                }

                this.RefreshPreviewPost();

            }
            catch (Exception exc)
            {
                ORDSignsApp.Log("ToolboxAssembly - cbOptions_SelectionChanged: " + exc.Message);
            }
        }

        #endregion

        #region Resets

        /// <summary>
        /// Applies the layout for the shared mode whenever the mode text box changes. View and
        /// Create get their own layouts, and every other value, Edit included, takes the edit
        /// layout.
        /// </summary>
        private void tbMode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (PeltelinSigns.Mode == "View")
            {
                this.SetModeView();
                return;
            }

            if (PeltelinSigns.Mode == "Create")
            {
                this.SetModeCreate();
                return;
            }
            this.SetModeEdit();

        }

        /// <summary>
        /// Confirms the assembly settings and moves to the next section. Name, justification and
        /// structure must be non-blank, and each blank one is highlighted. Outside Edit, the name
        /// must also differ from every existing assembly ignoring case, so A1 and a1 collide. A
        /// post-only assembly goes straight to the post section with its installation list rebuilt.
        /// Otherwise the panel section opens, and the step text and Add Panel caption depend on
        /// whether panels exist yet.
        /// </summary>
        private void buttonAssembly_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var errorsExist = false;

                if (string.IsNullOrWhiteSpace(this.tbAssemblyName.Text))
                {
                    errorsExist = true;
                    ToolboxCommon.HighlightStep(this.lblAssemblyName, "Foreground.Color", false);
                }

                if (string.IsNullOrWhiteSpace(this.cbJustification.Text))
                {
                    errorsExist = true;
                    ToolboxCommon.HighlightStep(this.lblJustification, "Foreground.Color", false);
                }

                if (string.IsNullOrWhiteSpace(this.cbStructure.Text))
                {
                    errorsExist = true;
                    ToolboxCommon.HighlightStep(this.lblStructure, "Foreground.Color", false);
                }

                if (errorsExist)
                {
                    this.tbStep.Text = "Set required fields before continuing.";
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", false);
                    return;
                }
                if (PeltelinSigns.Mode != "Edit" &&
                PeltelinSigns.Assemblies.Any(a => a.Name.ToLower() == this.tbAssemblyName.Text.ToLower()))
                {
                    ToolboxCommon.HighlightStep(this.lblAssemblyName, "Foreground.Color", false);
                    this.tbStep.Text = "Name already exists.";
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", false);
                    return;
                }

                this.expAssembly.IsEnabled = true;
                this.expAssembly.IsExpanded = false;
                this.expAssembly.Visibility = Visibility.Visible;

                if (PeltelinSigns.CurAssembly.IsPostOnly)
                {
                    this.SetPostModeEdit(true);

                    this.cbInstallation.Items.Clear();
                    foreach (var inst in this.postDefFilter.Select(a => a.Installation).Distinct().ToList())
                        this.cbInstallation.Items.Add(inst);
                }
                else
                {
                    this.SetPanelModeEdit(true);

                    if (PeltelinSigns.CurAssembly.IsPanelOnly)
                        this.expPost.Visibility = Visibility.Collapsed;
                    else
                        this.SetPostModeEdit(false);
                    this.expPlacement.Visibility = Visibility.Collapsed;

                    if (PeltelinSigns.CurAssembly.IsPanelOnly)
                    {
                        // A panel-only assembly gets a blank SignPost, so post values from an
                        // earlier structure choice are dropped, and the post preview is refreshed
                        // to match.
                        PeltelinSigns.CurAssembly.Post = new SignPost();
                        this.RefreshPreviewPost();
                    }

                    if (PeltelinSigns.CurAssembly.Panels.Count == 0)
                    {
                        this.tbStep.Text = "Add first panel.";
                        this.buttonAddPanel.Content = "Add First Panel";
                    }
                    else
                    {
                        this.tbStep.Text = "Add next panel or confirm assembly.";
                        this.buttonAddPanel.Content = "Add Next Panel";
                    }
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", true);
                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Confirms the panels, and at least one panel is required. When the assembly has a post,
        /// postDefFilter is rebuilt, the saved post choices are restored down the cascade and the
        /// post section opens. A panel-only assembly skips the post and opens placement with sign
        /// placement only.
        /// </summary>
        private void buttonPanel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (PeltelinSigns.CurAssembly.Panels.Count == 0)
                {
                    this.tbStep.Text = "Add at least one panel to assembly.";
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", false);
                        return;
                }

                if (!PeltelinSigns.CurAssembly.IsPanelOnly)
                {
                    this.tbStep.Text = "Set post options.";
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", true);
                    // The filter is recomputed from CurAssembly.Area and Width here, after the
                    // panel list is final, and replaces any earlier filter.
                    this.postDefFilter = this.xmlPostDefs.Where(a => this.InRange(PeltelinSigns.CurAssembly.Area, a.AreaMin, a.AreaMax, a.AreaMinType, a.AreaMaxType) &&
                                                     this.InRange(PeltelinSigns.CurAssembly.Width, a.WidthMin, a.WidthMax, a.WidthMinType, a.WidthMaxType)).ToList();

                    using (Dispatcher.DisableProcessing())
                    {
                        var installation = PeltelinSigns.CurAssembly.Post.Installation;
                        var mounting = PeltelinSigns.CurAssembly.Post.Mounting;
                        var state = PeltelinSigns.CurAssembly.Post.State;
                        var signType = PeltelinSigns.CurAssembly.Post.SignType;
                        var option = PeltelinSigns.CurAssembly.Post.Option;

                        this.cbInstallation.Items.Clear();
                        foreach (var inst in this.postDefFilter.Select(a => a.Installation).Distinct().ToList())
                            this.cbInstallation.Items.Add(inst);

                        if (this.cbInstallation.Items.Contains(installation))
                            this.cbInstallation.Text = installation;

                        if (this.cbMounting.Items.Contains(mounting))
                            this.cbMounting.Text = mounting;

                        if (this.cbPostState.Items.Contains(state))
                            this.cbPostState.Text = state;

                        if (this.cbSignType.Items.Contains(signType))
                            this.cbSignType.Text = signType;

                        if (this.cbOption.Items.Contains(option))
                            this.cbOption.Text = option;
                    }

                    this.expAssembly.IsEnabled = true;
                    this.expAssembly.IsExpanded = false;
                    this.expAssembly.Visibility = Visibility.Visible;

                    this.SetPanelModeEdit(false);
                    this.SetPostModeEdit(true);
                    this.expPlacement.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.tbStep.Text = "Place panel(s).";
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", true);

                        this.expAssembly.IsEnabled = true;
                    this.expAssembly.IsExpanded = false;
                    this.expAssembly.Visibility = Visibility.Visible;

                    this.SetPanelModeEdit(false);
                    this.expPost.Visibility = Visibility.Collapsed;

                    this.expPlacement.IsEnabled = true;
                    this.expPlacement.IsExpanded = true;
                    this.expPlacement.Visibility = Visibility.Visible;

                    this.buttonSignPlacement.Visibility = Visibility.Visible;
                    this.buttonPostPlacement.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Tests a value against a minimum and maximum pair from a post definition. The pair 0 and
        /// 0 means no limit and always passes. A minType of &gt; makes the minimum exclusive and a
        /// maxType of &lt; makes the maximum exclusive; any other type string makes that bound
        /// inclusive. With min 10, max 20 and types &gt; and &lt;, the values 10 and 20 fail and 15
        /// passes; with other types, 10 and 20 both pass. Only the exact pair 0 and 0 is a bypass,
        /// so min 0 with max 5 still rejects 6.
        /// </summary>
        private bool InRange(double value, int min, int max, string minType, string maxType)
        {
            try
            {

                if (min == 0 && max == 0)
                    return true;

                if (minType == ">")
                {
                    if (value <= min)
                        return false;
                }
                else
                {
                    if (value < min)
                        return false;
                }

                if (maxType == "<")
                {
                    if (value >= max)
                        return false;
                }
                else
                {
                    if (value > max)
                        return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
            // An exception during the comparison counts as out of range.
            return false;
        }

        /// <summary>
        /// Confirms the post once installation, mounting, state, sign type, option and pay item are
        /// all non-blank, highlighting each blank one. It then folds the assembly, panel and post
        /// sections, hiding the panel section for a post-only assembly. Finally it opens placement
        /// with the buttons and step text the structure calls for.
        /// </summary>
        private void buttonPost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var errorsExist = false;

                if (string.IsNullOrWhiteSpace(this.cbInstallation.Text))
                {
                    errorsExist = true;
                    ToolboxCommon.HighlightStep(this.lblInstallation, "Foreground.Color", false);
                }

                if (string.IsNullOrWhiteSpace(this.cbMounting.Text))
                {
                    errorsExist = true;
                    ToolboxCommon.HighlightStep(this.lblMounting, "Foreground.Color", false);
                }

                if (string.IsNullOrWhiteSpace(this.cbPostState.Text))
                {
                    errorsExist = true;
                    ToolboxCommon.HighlightStep(this.lblPostState, "Foreground.Color", false);
                }

                if (string.IsNullOrWhiteSpace(this.cbSignType.Text))
                {
                    errorsExist = true;
                    ToolboxCommon.HighlightStep(this.lblSignType, "Foreground.Color", false);
                }

                if (string.IsNullOrWhiteSpace(this.cbOption.Text))
                {
                    errorsExist = true;
                    ToolboxCommon.HighlightStep(this.lblOption, "Foreground.Color", false);
                }

                if (string.IsNullOrWhiteSpace(this.tbPayItem.Text))
                {
                    errorsExist = true;
                    ToolboxCommon.HighlightStep(this.lblPayItem, "Foreground.Color", false);
                }

                if (errorsExist)
                {
                    this.tbStep.Text = "Set required fields before continuing.";
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", false);
                    return;
                }

                this.expAssembly.IsEnabled = true;
                this.expAssembly.IsExpanded = false;
                this.expAssembly.Visibility = Visibility.Visible;


                if (PeltelinSigns.CurAssembly.IsPostOnly)
                {
                    this.expPanel.IsEnabled = false;
                    this.expPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.expPanel.IsEnabled = true;
                    this.expPanel.Visibility = Visibility.Visible;
                }
                this.expPanel.IsExpanded = false;

                this.expPost.IsEnabled = true;
                this.expPost.IsExpanded = false;
                this.expPost.Visibility = Visibility.Visible;

                this.expPlacement.IsEnabled = true;
                this.expPlacement.IsExpanded = true;
                this.expPlacement.Visibility = Visibility.Visible;

                this.buttonSignPlacement.Visibility = Visibility.Visible;
                if (PeltelinSigns.CurAssembly.IsPostOnly)
                {
                    this.buttonSignPlacement.Visibility = Visibility.Collapsed;
                    this.buttonPostPlacement.Visibility = Visibility.Visible;
                    this.tbStep.Text = "Place post.";
                }
                else
                {
                    if (PeltelinSigns.CurAssembly.IsPanelAndPost)
                        this.buttonPostPlacement.Visibility = Visibility.Visible;
                    else
                        this.buttonPostPlacement.Visibility = Visibility.Collapsed;

                    this.tbStep.Text = "Place panel(s) and post.";
                }
                ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", true);
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        private void btnSize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.popupSize.IsOpen = true;
            }
            catch (Exception exc)
            {
                ORDSignsApp.Log("ToolboxAssembly - btnSize_Click: " + exc.Message);
            }
        }

        /// <summary>
        /// Validates the panel inputs and adds the current panel to the assembly, replacing any
        /// panel already at its location. It then starts a fresh panel with the same class at the
        /// next free location. Location, application, class, name, size and state are always
        /// required. The six text fields are required only where CurPanel.FieldsUsed marks them,
        /// index 0 for tbField1 through index 5 for tbField6.
        /// </summary>
        private void buttonAddPanel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var errorExists = false;

                // The local helpers set the shared errorExists flag, so every missing input is
                // highlighted in one pass before the method returns.
                void ErrorAndHighlightIfEmptyText(string text, Control control)
                {
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        errorExists = true;
                        ToolboxCommon.HighlightStep(control, "Foreground.Color", false);
                    }
                }

                void ErrorAndHighlightIfFieldUsedAndEmptyText(int panelField, string text, Control control)
                {
                    if (PeltelinSigns.CurPanel.FieldsUsed[panelField] && string.IsNullOrWhiteSpace(text))
                    {
                        errorExists = true;
                        ToolboxCommon.HighlightStep(control, "Foreground.Color", false);
                    }
                }

                ErrorAndHighlightIfEmptyText(this.tbLocation.Text, this.lblLocation);
                ErrorAndHighlightIfEmptyText(this.cbApp.Text, this.lblApp);
                ErrorAndHighlightIfEmptyText(this.cbClass.Text, this.lblClass);
                ErrorAndHighlightIfEmptyText(this.cbName.Text, this.lblName);
                ErrorAndHighlightIfEmptyText(this.tbSize.Text, this.lblSize);
                ErrorAndHighlightIfEmptyText(this.cbPanelState.Text, this.lblPanelState);
                ErrorAndHighlightIfFieldUsedAndEmptyText(0, this.tbField1.Text, this.lblField1);
                ErrorAndHighlightIfFieldUsedAndEmptyText(1, this.tbField2.Text, this.lblField2);
                ErrorAndHighlightIfFieldUsedAndEmptyText(2, this.tbField3.Text, this.lblField3);
                ErrorAndHighlightIfFieldUsedAndEmptyText(3, this.tbField4.Text, this.lblField4);
                ErrorAndHighlightIfFieldUsedAndEmptyText(4, this.tbField5.Text, this.lblField5);
                ErrorAndHighlightIfFieldUsedAndEmptyText(5, this.tbField6.Text, this.lblField6);

                if (errorExists)
                {
                    this.tbStep.Text = "Set required fields before continuing.";
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", false);
                    return;
                }

                // Removing any panel already at the same location means a second add there
                // replaces the first panel instead of duplicating it.
                if (PeltelinSigns.CurAssembly.Panels.Any(a => a.Location == PeltelinSigns.CurPanel.Location))
                    PeltelinSigns.CurAssembly.Panels.Remove(PeltelinSigns.CurAssembly.Panels.First(a => a.Location == PeltelinSigns.CurPanel.Location));

                // The button matching tbLocation is marked occupied before GetFreePosition runs,
                // so the slot just filled is not offered again.
                this.btnLocations.Find(a => a.Content.ToString() == this.tbLocation.Text).BorderBrush = Brushes.Green;

				// The panel-only pay item text is split at '-' in the number - description form
				// built in cbAssemblies_SelectionChanged. Exactly two parts set PayName and
				// PayItem, so 'P100 - Sign panel' gives PayName P100 and PayItem Sign panel. Text
				// with no hyphen, or with more than one, leaves both unchanged.
				var cbPanelElements = cbPanelOnly.Text.Split(new[] { '-' });

                if (cbPanelElements.Count() == 2)
                {
					PeltelinSigns.CurPanel.PayName = cbPanelElements[0].Trim();
					PeltelinSigns.CurPanel.PayItem = cbPanelElements[1].Trim();
				}

                PeltelinSigns.CurAssembly.Panels.Add(PeltelinSigns.CurPanel);
                var curClass = PeltelinSigns.CurPanel.PanelClass;

                // The next panel keeps the class just used. Its location is null when
                // GetFreePosition finds no free slot.
                PeltelinSigns.CurPanel = new SignPanel();
                PeltelinSigns.CurPanel.PanelClass = curClass;
                PeltelinSigns.CurPanel.Location = this.GetFreePosition();

                if (PeltelinSigns.CurAssembly.Panels.Count == 0)
                {
                    this.tbStep.Text = "Add first panel.";
                    this.buttonAddPanel.Content = "Add First Panel";
                }
                else
                {
                    this.tbStep.Text = "Add next panel or confirm assembly.";
                    this.buttonAddPanel.Content = "Add Next Panel";
                }

                ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", true);
                this.RefreshPreviewAssembly();

            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Returns the content of the first location button whose border is neither Red nor Green,
        /// with candidates ordered by descending first character. A free button starting with F
        /// therefore comes before one starting with B, and buttons sharing a first character keep
        /// their list order. Yellow and cleared borders both count as free. Returns null when every
        /// button is taken or the lookup throws.
        /// </summary>
        private string GetFreePosition()
        {
            try
            {
                var locations = btnLocations.Where(a =>
                    a.BorderBrush != Brushes.Red && a.BorderBrush != Brushes.Green)
                    .OrderByDescending(a => a.Content.ToString()[0]
                    ).ToList();

                if (locations.Count != 0)
                    return locations[0].Content.ToString();
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
            return null;
        }

        /// <summary>
        /// Resets every location button to its default border and enables it, which makes every
        /// slot free again for GetFreePosition.
        /// </summary>
        private void ClearAllPositions()
        {
			foreach (var button in btnLocations)
			{
				button.ClearValue(BorderBrushProperty);
				button.IsEnabled = true;
			}
        }


		/// <summary>
		/// Ensures a Phocaz\Logs folder exists under the roaming application data folder, creating
		/// each level when missing, and returns its path.
		/// </summary>
		private string BuildLogFolder()
        {
            var roamingAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!Directory.Exists(roamingAppDataPath + @"\Phocaz"))
                Directory.CreateDirectory(roamingAppDataPath + @"\Phocaz");
            if (!Directory.Exists(roamingAppDataPath + @"\Phocaz\Logs"))
                Directory.CreateDirectory(roamingAppDataPath + @"\Phocaz\Logs");
            return roamingAppDataPath + @"\Phocaz\Logs";
        }

        /// <summary>
        /// Starts the interactive panel placement command. Outside Edit, an assembly whose name
        /// already exists in the drawing is refused. In Edit, the assembly's existing drawing
        /// content is removed by name first. With chkEntity checked, the alignment panel command
        /// starts at once when the alignment selection already holds elements; otherwise a locate
        /// command starts first. Unchecked, the plain panel command starts.
        /// </summary>
        private void buttonSignPlacement_Click(object sender, RoutedEventArgs e)
        {
            this.tbStep.Text = "";
            if (!PeltelinSigns.Mode.Contains("Edit"))
            {
                if (PeltelinSigns.AssemblyExistsInDrawing(PeltelinSigns.CurAssembly.Name))
                {
                    this.tbStep.Text = "Assembly already exists.";
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", false);
                    return;
                }

            }
            else
            {
                PeltelinSigns.RemoveAssembly(PeltelinSigns.CurAssembly.Name);
            }


            ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", true);
            PeltelinSigns.IsPlacementCmd = true;



            if (this.chkEntity.IsChecked == true)
            {
                if (PeltelinSigns.AlignmentSelection.HasElements())
                    ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPanelsAlignment());
                else
                    ORDSignsApp.microstation.CommandState.StartLocate(new DSPAlignmentLocate());
            }
            else
                ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPanels());


        }

        /// <summary>
        /// Rebuilds the panel, assembly and post previews in that order. Any exception is logged
        /// and stops the rest.
        /// </summary>
        private void RefreshPreviews()
        {
            try
            {
                this.RefreshPreviewPanel();
                this.RefreshPreviewAssembly();
                this.RefreshPreviewPost();
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

		/// <summary>
		/// Rebuilds the panel preview from CurPanel and shows its group box only when BuildPreview
		/// returns an image. The image control can still be null when a handler fires while the
		/// XAML is loading, and that case returns early. The source is cleared first, so a failed
		/// build leaves no stale image.
		/// </summary>
		private void RefreshPreviewPanel()
        {
            try
            {
                if (this.imgPanel == null)
                    return;

                this.imgPanel.Source = null;

				var panelPreview = new BuildPreviews();
				this.imgPanel.Source = panelPreview.BuildPreview(PeltelinSigns.CurPanel);

				if (this.imgPanel.Source != null)
                    this.gbPanel.Visibility = Visibility.Visible;
                else
                    this.gbPanel.Visibility = Visibility.Collapsed;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

		/// <summary>
		/// Rebuilds the assembly preview from CurAssembly and shows its group box only when an
		/// image comes back. Unlike the panel preview, the old image is not cleared first.
		/// </summary>
		private void RefreshPreviewAssembly()
        {
            try
            {
                if (this.imgAssembly == null)
                    return;

                var assemblyPreview = new BuildPreviews();
				this.imgAssembly.Source = assemblyPreview.BuildPreview(PeltelinSigns.CurAssembly);

				if (this.imgAssembly.Source != null)
                    this.gbAssembly.Visibility = Visibility.Visible;
                else
                    this.gbAssembly.Visibility = Visibility.Collapsed;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

		/// <summary>
		/// Rebuilds the post preview from CurAssembly.Post; no group box visibility is changed
		/// here.
		/// </summary>
		private void RefreshPreviewPost()
        {
            try
            {
                if (this.imgPost == null)
                    return;

                var postPreview = new BuildPreviews();
				this.imgPost.Source = postPreview.BuildPreview(PeltelinSigns.CurAssembly.Post);
			}
			catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Replaces a typed name with the result of GetNextAssemblyName when the box loses focus. A
        /// blank name is left as it is, for buttonAssembly_Click to reject.
        /// </summary>
        private void tbAssemblyName_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var text = this.tbAssemblyName.Text;
                if (string.IsNullOrWhiteSpace(text))
                    return;
                this.tbAssemblyName.Text = PeltelinSigns.GetNextAssemblyName(text);
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        private void cbJustification_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            this.RefreshPreviewAssembly();

        }

        /// <summary>
        /// Colors the location buttons for the current mode before the popup opens.
        /// </summary>
        private void buttonLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetLocationButtons();
                this.popupLocation.IsOpen = true;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Colors and enables the location buttons for the popup. Yellow marks the relocate source
        /// or the current panel, Green an occupied location, and a cleared border an empty one. In
        /// Relocate the source is disabled, so it cannot be its own target. In View empty locations
        /// are disabled, and in Create and Edit every button is enabled. With no mode set, the
        /// buttons are left as they are.
        /// </summary>
        private void SetLocationButtons()
        {
            try
            {
                using (Dispatcher.DisableProcessing())
                {
                    if (this.panelMode == "Relocate")
                    {
                        foreach (var btn in this.btnLocations)
                        {
                            if (this.relocateLocation == btn.Content.ToString())
                            {
                                btn.IsEnabled = false;
                                btn.BorderBrush = Brushes.Yellow;
                            }
                            else if (PeltelinSigns.CurAssembly.Panels.Any(a => a.Location == btn.Content.ToString()))
                            {
                                btn.IsEnabled = true;
                                btn.BorderBrush = Brushes.Green;
                            }
                            else
                            {
                                btn.IsEnabled = true;
                                btn.ClearValue(BorderBrushProperty);
                            }
                        }

                    }

                    else if (PeltelinSigns.Mode == "View")
                    {
                        foreach (var btn in this.btnLocations)
                        {
                            if (PeltelinSigns.CurPanel.Location == btn.Content.ToString())
                            {
                                btn.IsEnabled = true;
                                btn.BorderBrush = Brushes.Yellow;
                            }
                            else if (PeltelinSigns.CurAssembly.Panels.Any(a => a.Location == btn.Content.ToString()))
                            {
                                btn.IsEnabled = true;
                                btn.BorderBrush = Brushes.Green;
                            }
                            else
                            {
                                btn.IsEnabled = false;
                                btn.ClearValue(BorderBrushProperty);
                            }
                        }
                    }

                    else if (PeltelinSigns.Mode == "Create" || PeltelinSigns.Mode == "Edit")
                    {
                        foreach (var btn in this.btnLocations)
                        {
                            if (PeltelinSigns.CurPanel.Location == btn.Content.ToString())
                                btn.BorderBrush = Brushes.Yellow;
                            else if (PeltelinSigns.CurAssembly.Panels.Any(a => a.Location == btn.Content.ToString()))
                                btn.BorderBrush = Brushes.Green;
                            else
                                btn.ClearValue(BorderBrushProperty);

                            btn.IsEnabled = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Restores the saved step text and sets panelMode back to Normal on every close, ending
        /// any relocation in progress.
        /// </summary>
        private void popupLocation_Closed(object sender, EventArgs e)
        {
            this.tbStep.Text = this.lastStep;
            this.panelMode = "Normal";
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            this.ConfirmAssembly();
        }


        /// <summary>
        /// Ends editing. The name is captured before InitializeState clears CurAssembly. The mode
        /// then becomes View, the drawing is re-imported, and the assembly with exactly that name
        /// is selected again in cbAssemblies, which reloads it through
        /// cbAssemblies_SelectionChanged. Clearing the selection first makes the new selection
        /// raise a change even when the same item had been selected.
        /// </summary>
        private void ConfirmAssembly()
        {
            try
            {
                this.tbStep.Text = string.Empty;

                var assemblyName = PeltelinSigns.CurAssembly.Name;

                PeltelinSigns.Mode = "View";
                this.InitializeState();

                this.cbAssemblies.SelectedItem = null;

                if (PeltelinSigns.Assemblies.Any(a => a.Name == assemblyName))
                    this.cbAssemblies.SelectedItem = PeltelinSigns.Assemblies.First(a => a.Name == assemblyName);

                this.RefreshPreviews();
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }


        /// <summary>
        /// Drops the alignment selection, the current assembly and panel and the connect cell, then
        /// re-imports assemblies from the drawing. A new CurAssembly must be set before any code
        /// reads it.
        /// </summary>
        private void InitializeState()
        {
            PeltelinSigns.AlignmentSelection.Clear();

            PeltelinSigns.CurAssembly = null;
            PeltelinSigns.CurPanel = null;
            ORDSignsApp.Assembly2ConnectCell = null;

            PeltelinSigns.ImportFromDrawing();
        }

        #endregion

        #region Search

        private void buttonPanelSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.popupPanelSearch.IsOpen = true;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Moves keyboard focus to the filter box as the search popup opens, so typing goes
        /// straight into it.
        /// </summary>
        private void popupPanelSearch_Opened(object sender, EventArgs e)
        {
            try
            {
                FocusManager.SetFocusedElement(this, this.tbPanelFilter);
                Keyboard.Focus(this.tbPanelFilter);
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Shows at most ten panel definitions that match every space-separated term. Each term
        /// must be found, ignoring case, in the application, class, name or description. The terms
        /// stop 30 match a definition whose name holds stop and whose description holds 30. A blank
        /// filter returns to the first ten definitions. Repeated spaces give empty terms, which
        /// IndexOf finds at position 0, so they match every definition.
        /// </summary>
        private void tbPanelFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var text = ((System.Windows.Controls.TextBox)sender).Text;

                if (string.IsNullOrWhiteSpace(text))
                {
                    this.lvPanels.ItemsSource = ORDSignsApp.appSettings.panelDefs.Take(10);
                    return;
                }

                var searchStrings = text.Split(' ');

                this.lvPanels.ItemsSource =
                    ORDSignsApp.appSettings.panelDefs.Where(
                            a => searchStrings.All(b => a.App.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                        a.ClassName.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                        a.PanelName.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                        a.PanelDesc.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0))
                        .Take(10);

                // Setting each column to its actual width and then to NaN makes the GridView size
                // the columns again for the new rows.
                foreach (GridViewColumn c in ((GridView)this.lvPanels.View).Columns)
                {
                    c.Width = c.ActualWidth;
                    c.Width = double.NaN;
                }

            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Fills the panel combos from the clicked search result. Setting the application and class
        /// text runs their handlers, which rebuild the class and name lists before the name entry
        /// is searched.
        /// </summary>
        private void lvPanels_MouseClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender == null)
                    return;

                this.popupPanelSearch.IsOpen = false;

                var panelDef = (PanelDef)((System.Windows.Controls.ListViewItem)sender).Content;

                this.cbApp.Text = panelDef.App;
                this.cbClass.Text = panelDef.ClassName;

                // Picks the entry of the panel name, built as "name [description]".
                for (var i = 0; i < this.cbName.Items.Count; i++)
                {
                    // The ' [' after the name keeps Stop from matching an entry for Stop2. The
                    // loop does not stop at the first match, so the last matching entry wins.
                    if (this.cbName.Items[i].ToString().StartsWith(panelDef.PanelName + " ["))
                        this.cbName.Text = this.cbName.Items[i].ToString();
                }


            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        private void buttonPostSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.popupPostSearch.IsOpen = true;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        private void popupPostSearch_Opened(object sender, EventArgs e)
        {
            try
            {
                FocusManager.SetFocusedElement(this, this.tbPostFilter);
                Keyboard.Focus(this.tbPostFilter);
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Searches only postDefFilter, the definitions that already fit the assembly's area and
        /// width. Each term is matched in installation, mounting, state or pay item; sign type and
        /// option are not searched. The limit of ten, the blank filter and empty terms behave as in
        /// the panel filter.
        /// </summary>
        private void tbPostFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var text = ((System.Windows.Controls.TextBox)sender).Text;

                if (string.IsNullOrWhiteSpace(text))
                {
                    this.lvPosts.ItemsSource = this.postDefFilter.Take(10);
                    return;
                }

                var searchStrings = text.Split(' ');

                this.lvPosts.ItemsSource =
                    this.postDefFilter.Where(
                            a => searchStrings.All(b => a.Installation.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                        a.Mounting.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                        a.State.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                        a.PayItem.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0))
                        .Take(10);

                foreach (GridViewColumn c in ((GridView)this.lvPosts.View).Columns)
                {
                    c.Width = c.ActualWidth;
                    c.Width = double.NaN;
                }
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Sets the five post combos in cascade order, so each handler has refilled the next list
        /// before that list's text is set, then copies the pay item.
        /// </summary>
        private void lvPosts_MouseClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender == null)
                    return;

                this.popupPostSearch.IsOpen = false;

                var postDef = (PostDef)((System.Windows.Controls.ListViewItem)sender).Content;

                this.cbInstallation.Text = postDef.Installation;
                this.cbMounting.Text = postDef.Mounting;
                this.cbPostState.Text = postDef.State;
                this.cbSignType.Text = postDef.SignType;
                this.cbOption.Text = postDef.Option;
                this.tbPayItem.Text = postDef.PayItem;

            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }


        #endregion

        /// <summary>
        /// Accepts only digits, '-' and '.', and rejects a keystroke when the resulting text parses
        /// to 360 or more, or -360 or less. With 35 in the box and the caret at the end, typing 5
        /// gives 355 and is accepted, while typing 0 after 36 gives 360 and is rejected. Text that
        /// does not parse, such as a lone '-', leaves angle at 0 and is accepted, so a negative
        /// number can be started. Any exception also rejects the keystroke.
        /// </summary>
        private void tbAngle_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                var angle = 0.0;

                var text = e.Text;
                var allowedText = new string((from c in text
                                        where char.IsDigit(c) || c == '-' || c == '.'
                                        select c).ToArray());
                if (text != allowedText)
                {
                    e.Handled = true;
                    return;
                }
                // The angle the box would hold with the typed text in place of the selection.
                var box = (TextBox)sender;
                double.TryParse(box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, text), out angle);
                if (angle <= -360 || angle >= 360)
                    e.Handled = true;
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Loads the chosen assembly into CurAssembly and switches to View, after first resetting
        /// the post filter to all definitions. With no selection, a blank assembly and panel are
        /// installed. Otherwise the selected assembly's panel attributes are refreshed from the
        /// drawing elements whose ids GetAssemblyPanelIds returns. Its first panel then becomes
        /// current, and it is highlighted or zoomed to when the user settings ask for it.
        /// </summary>
        private void cbAssemblies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            try
            {
                this.postDefFilter.Clear();
                this.postDefFilter = this.xmlPosts.GetPostDefs();

                string installation, mounting, state, signType, option, blockName;

                if (this.cbAssemblies.SelectedItem == null)
                {
                    PeltelinSigns.CurAssembly = new SignAssembly();
                    PeltelinSigns.CurPanel = new SignPanel();
                }

                else
                {
                    var assemblySelected = (SignAssembly) this.cbAssemblies.SelectedItem;

                    PeltelinSigns.CurAssembly = new SignAssembly();
                    PeltelinSigns.CurPanel = new SignPanel();

                    var pIds = PeltelinSigns.GetAssemblyPanelIds(assemblySelected.Name);

                    // i counts only valid panel elements, so the nth valid element updates the nth
                    // panel in the assembly's list. Elements beyond the list's length are skipped.
                    var i = 0;

                    foreach (var p in pIds)
                    {
                        long panelId = p;
                        var elementId = new ElementId(ref panelId);
                        var pType = new PanelItemType(ORDSignsApp.GetActiveDgnModel().FindElementById(elementId));
                        if (pType.IsValid && assemblySelected.Panels.Count > i)
                        {
                            assemblySelected.Panels[i].AssemblyName = pType.AssemblyName;

                            assemblySelected.Panels[i].Application = pType.panelApplication;
                            assemblySelected.Panels[i].PanelClass = pType.PanelClass;

                            assemblySelected.Panels[i].PanelName = pType.PanelName;
                            assemblySelected.Panels[i].PanelDescription = pType.PanelDescription;
                            assemblySelected.Panels[i].PanelSize = pType.PanelSize;

                            assemblySelected.Panels[i].State = pType.State;

                            // Front is false only when the text is false in any letter case; every
                            // other value, including an empty string, gives true.
                            var pFront = pType.Front;
                            assemblySelected.Panels[i].Front = true;
                            if (pFront.ToLower() == "false")
                                assemblySelected.Panels[i].Front = false;

                            assemblySelected.Panels[i].Row = Convert.ToInt32(pType.Row);
                            assemblySelected.Panels[i].Column = Convert.ToInt32(pType.Column);

							assemblySelected.Panels[i].Location = pType.Location;

							// The pay fields cross over here: PayItem takes the description and
							// PayName the number. PanelOnlyPayItem joins them as number -
							// description, the form buttonAddPanel_Click splits at '-'.
							assemblySelected.Panels[i].PayItem = pType.PayItemDescription;
                            assemblySelected.Panels[i].PayName = pType.PayItemNumber;
                            assemblySelected.Panels[i].PanelOnlyPayItem = pType.PayItemNumber + " - " + pType.PayItemDescription;
                            assemblySelected.Panels[i].Units = pType.UnitOfMeasure;

                            var panel = assemblySelected.Panels[i];

                            var setter = new FieldSetters();
                            setter.SetFields(p, ref panel);

                            i++;

                        }
                    }

                    PeltelinSigns.CurAssembly = assemblySelected;

                    if (PeltelinSigns.CurAssembly.Panels.Count != 0)
                        PeltelinSigns.CurPanel = PeltelinSigns.CurAssembly.Panels[0];
                    else
                        PeltelinSigns.CurPanel = new SignPanel();

                    if (Dralelin.Properties.Settings.Default.userHighlight)
                        PeltelinSigns.HighlightAssemblyInDrawing(PeltelinSigns.CurAssembly.Name);

                    if (Dralelin.Properties.Settings.Default.userZoomUsed)
                    {
                        // With zoom enabled, a key-in switches on the configured view before the
                        // assembly is zoomed into it.
                        ORDSignsApp.microstation.CadInputQueue.SendKeyin("view on " + Dralelin.Properties.Settings.Default.userZoomView);
                        PeltelinSigns.ZoomAssemblyToView(PeltelinSigns.CurAssembly.Name);
                    }
                }

                // Post values are read after CurAssembly is set. When nothing is selected, they
                // come from the blank post.
                installation = PeltelinSigns.CurAssembly.Post.Installation;
                mounting = PeltelinSigns.CurAssembly.Post.Mounting;
                state = PeltelinSigns.CurAssembly.Post.State;
                signType = PeltelinSigns.CurAssembly.Post.SignType;
                option = PeltelinSigns.CurAssembly.Post.Option;
                blockName = PeltelinSigns.CurAssembly.Post.BlockName;


                this.cbInstallation.Items.Clear();

                // The installation list is filled from the unfiltered definitions reset above. The
                // area and width filter replaces postDefFilter only afterwards, for later cascades
                // and the post search.
                foreach (var inst in this.postDefFilter.Select(a => a.Installation).Distinct().ToList())
                    this.cbInstallation.Items.Add(inst);

                if (this.cbInstallation.Items.Contains(installation))
                    this.cbInstallation.Text = installation;

                if (this.cbMounting.Items.Contains(mounting))
                    this.cbMounting.Text = mounting;

                if (this.cbPostState.Items.Contains(state))
                    this.cbPostState.Text = state;

                if (this.cbSignType.Items.Contains(signType))
                    this.cbSignType.Text = signType;

                if (this.cbOption.Items.Contains(option))
                    this.cbOption.Text = option;

                if (this.cbPostCellName.Items.Contains(blockName))
                    this.cbPostCellName.Text = blockName;

                this.postDefFilter = this.xmlPostDefs.Where(a => this.InRange(PeltelinSigns.CurAssembly.Area, a.AreaMin, a.AreaMax, a.AreaMinType, a.AreaMaxType) &&
                                                     this.InRange(PeltelinSigns.CurAssembly.Width, a.WidthMin, a.WidthMax, a.WidthMinType, a.WidthMaxType)).ToList();

                // SetMode reaches View either by changing the mode or, when the mode is already
                // View, by applying the View layout directly. All three previews are rebuilt after
                // that.
                this.SetMode("View");
                this.RefreshPreviews();
                this.tbStep.Text = string.Empty;

            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }
        }

        /// <summary>
        /// Empties the saved and shown step text. When the requested mode differs from the current
        /// one, it only changes the shared mode and returns without laying anything out. When they
        /// are equal, it re-applies that mode's layout through the same dispatch tbMode_TextChanged
        /// uses, so passing the current mode refreshes the layout.
        /// </summary>
        public void SetMode(string mode)
        {
            this.lastStep = string.Empty;
            this.tbStep.Text = string.Empty;

            if (PeltelinSigns.Mode != mode)
            {
                PeltelinSigns.Mode = mode;
                return;
            }
            if (PeltelinSigns.Mode == "View")
            {
                this.SetModeView();
                return;
            }

            if (PeltelinSigns.Mode == "Create")
            {
                this.SetModeCreate();
                return;
            }

            this.SetModeEdit();


        }

        /// <summary>
        /// When highlighting is enabled in the user settings, highlights in the drawing the
        /// assembly under the pointer in the assembly list. Items whose content is not a
        /// SignAssembly are ignored.
        /// </summary>
        private void ComboBoxItem_MouseMove(object sender, MouseEventArgs e)
        {
            var cbi = sender as ComboBoxItem;
            if (cbi == null) return;

            var assembly = cbi.Content as SignAssembly;
            if (assembly == null) return;
            if (Dralelin.Properties.Settings.Default.userHighlight)
                PeltelinSigns.HighlightAssemblyInDrawing(assembly.Name);
        }

        /// <summary>
        /// Deletes the assembly's post from the drawing, then starts post placement. A blank angle
        /// becomes 0.0, while text that does not parse as a number stops with the angle label
        /// highlighted. As with sign placement, a checked chkEntity starts the alignment command
        /// directly when the alignment selection holds elements and a locate command otherwise.
        /// </summary>
        private void buttonPostPlacement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.tbStep.Text = "";
                PeltelinSigns.DeletePostByAssemblyname(PeltelinSigns.CurAssembly.Name);
                ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", true);

                double angle;
                if (string.IsNullOrWhiteSpace(this.tbAngle.Text))
                    this.tbAngle.Text = "0.0";
                else if (!double.TryParse(this.tbAngle.Text, out angle))
                {
                    ToolboxCommon.HighlightStep(this.lblAngle, "Foreground.Color", false);
                    this.tbStep.Text = "Set angle before continuing.";
                    ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", false);
                    return;
                }

                PeltelinSigns.IsPlacementCmd = true;



                if (this.chkEntity.IsChecked == true)
                {
                    if (PeltelinSigns.AlignmentSelection.HasElements())
                        ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawPostAlignment());
                    else
                        ORDSignsApp.microstation.CommandState.StartLocate(new DrawPostAlignmentLocate());
                }

                else
                    ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawSignPost());
            }
            catch (Exception exc)
            {
                ORDSignsApp.LogEx(exc);
            }

        }

        /// <summary>
        /// Starts relocating the panel whose location button opened the context menu, found through
        /// the menu's PlacementTarget. The current step text is saved for restoring, the prompt is
        /// shown, and the buttons are recolored with the source disabled.
        /// </summary>
        private void miRelocate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = (System.Windows.Controls.Button)((System.Windows.Controls.ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
                this.relocateLocation = btn.Content.ToString();

                this.lastStep = this.tbStep.Text;
                this.tbStep.Text = "Select relocate location.";
                ToolboxCommon.HighlightStep(this.tbStep, "Foreground.Color", true);

                this.panelMode = "Relocate";
                this.SetLocationButtons();
            }

            catch (Exception exc)
            {
                ORDSignsApp.Log("ToolboxAssembly - miRelocate_Click: " + exc.Message);
            }
        }

        /// <summary>
        /// Removes the panel at the context menu's button and marks that button free. modePanel is
        /// 1 when tbLocation still shows CurPanel's location. In that case CurPanel moves to the
        /// first remaining panel, or to a blank one when none remain.
        /// </summary>
        private void miRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = (System.Windows.Controls.Button)((System.Windows.Controls.ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
                btn.IsEnabled = true;
                btn.ClearValue(BorderBrushProperty);
                var modePanel =
                    (this.tbLocation.Text == PeltelinSigns.CurPanel.Location) ? 1 : 0;

                var locationToRemove = btn.Content.ToString();

                if (PeltelinSigns.CurAssembly.Panels.Any(a => a.Location == locationToRemove))
                    PeltelinSigns.CurAssembly.Panels.Remove(PeltelinSigns.CurAssembly.Panels.First(a => a.Location == locationToRemove));

                if (modePanel != 0)
                {
                    if (PeltelinSigns.CurAssembly.Panels.Count != 0)
                        PeltelinSigns.CurPanel = PeltelinSigns.CurAssembly.Panels[0];
                    else
                        PeltelinSigns.CurPanel = new SignPanel();
                }
                this.RefreshPreviewAssembly();
            }
            catch (Exception exc)
            {
                ORDSignsApp.Log("ToolboxAssembly - miRemove_Click: " + exc.Message);
            }
        }

        /// <summary>
        /// A cell picked in the list replaces the post's block name and refreshes the post preview.
        /// A null selection, as after Items.Clear in cbOption_SelectionChanged, is ignored.
        /// </summary>
        private void cbPostCellName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;
            if (this.cbPostCellName.SelectedItem == null) { return; }
            PeltelinSigns.CurAssembly.Post.BlockName = this.cbPostCellName.SelectedItem.ToString();
            this.RefreshPreviewPost();
        }

        /// <summary>
        /// Has no IsInitialized check. RefreshPreviewPanel returns early on its own while imgPanel
        /// has not been created.
        /// </summary>
        private void CbPanelState_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RefreshPreviewPanel();
        }
    }
}
