/*
 * Builds the dockable MicroStation panel for the sign tools: a tab control whose four pages each
 * host a WPF control in an ElementHost. InitializeComponent lays out the pages with empty hosts.
 * The constructor then attaches the form to MicroStation and docks it on the left. It creates the
 * four WPF controls, puts one in each host, applies the saved tab alignment and hooks tab
 * switching. If any of this setup fails, the error is logged and the form is still created.
 */
using System;
using System.Windows.Forms;
using APP.PeltelinSigns.Forms;
using Dralelin.Properties;

namespace BraviLia
{
    public class MainForm : Bentley.MstnPlatformNET.WinForms.Adapter
    {
        private Bentley.Windowing.WindowContent m_windowContent;
        private System.ComponentModel.IContainer components;
        private TabPage AssemblyCreation;
        private System.Windows.Forms.Integration.ElementHost eHostAC;
        private TabPage Labels;
        private System.Windows.Forms.Integration.ElementHost eHostLabels;
        private TabPage ToolsSettings;
        private System.Windows.Forms.Integration.ElementHost eHostTool;
        private TabPage UserSettings;
        private System.Windows.Forms.Integration.ElementHost eHostUser;

        /// <summary>
        /// These fields are public so other code can reach the hosted controls. ToolboxSettings
        /// receives this form in its constructor.
        /// </summary>
        public MainAssembly mainAssembly;
        public ToolboxLabel toolBoxLabel;
        public ToolboxOther toolBoxOther;
        public ToolboxSettings toolBoxSettings;
        public TabControl tabMain;

        public MainForm()
        {
            InitializeComponent();
            try
            {
                // Attach this form as a child of the Micorostation window.
                AttachAsTopLevelForm(ORDSignsApp.App, true);
                // Allow the dialog to be embedded -- if NETDockable is false, then the call to 
                // Bentley.ApplicationSpace.Utilities.DockAdapterInForm will do nothing. 
                NETDockable = true;
                
                // Get the DockManager singleton
                var dockManager = Bentley.Windowing.WindowManager.GetForMicroStation() ;

                // Dock the content on the left
                m_windowContent = dockManager.DockPanel(this, this.Name, this.Text, Bentley.Windowing.DockLocation.Left);
                this.AutoOpen = false;

                mainAssembly = new MainAssembly();
                toolBoxLabel = new ToolboxLabel();
                toolBoxOther = new ToolboxOther();
                toolBoxSettings = new ToolboxSettings(this);
                eHostAC.Child = mainAssembly;
                eHostAC.Visible = true;

                eHostLabels.Child = toolBoxLabel;
                eHostLabels.Visible = true;

                eHostTool.Child = toolBoxOther;
                eHostTool.Visible = true;

                eHostUser.Child = toolBoxSettings;
                eHostUser.Visible = true;

                // Set TabAlignment based on user preference
                if(Settings.Default.userTabAlignment.Contains("Right"))
                {
                    tabMain.Alignment = TabAlignment.Right;
                }   
                else
                {
                    tabMain.Alignment = TabAlignment.Top;
                }

                tabMain.SelectedIndexChanged += new EventHandler(TabMain_SelectedIndexChanged);
                ORDSignsApp.Log("PELTELIN ORD SIGNS LOADED");
            }
            catch (Exception ex)
            {
                ORDSignsApp.Log("Mainform Init - Exception: " + ex.Message);
                ORDSignsApp.LogEx(ex);
            }
        }

        /// <summary>
        /// Switching tabs starts MicroStation's default command, which ends whatever tool was
        /// active.
        /// </summary>
        private void TabMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            ORDSignsApp.microstation.CommandState.StartDefaultCommand();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Disposes the designer components before the base adapter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Each host starts with a null Child and is filled only by the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            tabMain = new TabControl();
            AssemblyCreation = new TabPage();
            eHostAC = new System.Windows.Forms.Integration.ElementHost();
            Labels = new TabPage();
            eHostLabels = new System.Windows.Forms.Integration.ElementHost();
            ToolsSettings = new TabPage();
            eHostTool = new System.Windows.Forms.Integration.ElementHost();
            UserSettings = new TabPage();
            eHostUser = new System.Windows.Forms.Integration.ElementHost();
            tabMain.SuspendLayout();
            AssemblyCreation.SuspendLayout();
            Labels.SuspendLayout();
            ToolsSettings.SuspendLayout();
            UserSettings.SuspendLayout();
            SuspendLayout();
            // 
            // tabMain
            // 
            tabMain.Alignment = TabAlignment.Right;
            tabMain.Controls.Add(AssemblyCreation);
            tabMain.Controls.Add(Labels);
            tabMain.Controls.Add(ToolsSettings);
            tabMain.Controls.Add(UserSettings);
            tabMain.Dock = DockStyle.Fill;
            tabMain.Location = new System.Drawing.Point(0, 0);
            tabMain.Multiline = true;
            tabMain.Name = "tabMain";
            tabMain.SelectedIndex = 0;
            tabMain.Size = new System.Drawing.Size(399, 601);
            tabMain.TabIndex = 0;
            // 
            // AssemblyCreation
            // 
            AssemblyCreation.Controls.Add(eHostAC);
            AssemblyCreation.Location = new System.Drawing.Point(4, 4);
            AssemblyCreation.Name = "AssemblyCreation";
            AssemblyCreation.Padding = new Padding(3);
            AssemblyCreation.Size = new System.Drawing.Size(372, 593);
            AssemblyCreation.TabIndex = 0;
            AssemblyCreation.Text = "AssemblyCreation";
            AssemblyCreation.UseVisualStyleBackColor = true;
            // 
            // eHostAC
            // 
            eHostAC.Dock = DockStyle.Fill;
            eHostAC.Location = new System.Drawing.Point(3, 3);
            eHostAC.Name = "eHostAC";
            eHostAC.Size = new System.Drawing.Size(366, 587);
            eHostAC.TabIndex = 0;
            eHostAC.Text = "elementHost1";
            eHostAC.Child = null;
            // 
            // Labels
            // 
            Labels.Controls.Add(eHostLabels);
            Labels.Location = new System.Drawing.Point(4, 4);
            Labels.Name = "Labels";
            Labels.Padding = new Padding(3);
            Labels.Size = new System.Drawing.Size(372, 593);
            Labels.TabIndex = 1;
            Labels.Text = "Labels";
            Labels.UseVisualStyleBackColor = true;
            // 
            // eHostLabels
            // 
            eHostLabels.Dock = DockStyle.Fill;
            eHostLabels.Location = new System.Drawing.Point(3, 3);
            eHostLabels.Name = "eHostLabels";
            eHostLabels.Size = new System.Drawing.Size(366, 587);
            eHostLabels.TabIndex = 0;
            eHostLabels.Child = null;
            // 
            // ToolsSettings
            // 
            ToolsSettings.Controls.Add(eHostTool);
            ToolsSettings.Location = new System.Drawing.Point(4, 4);
            ToolsSettings.Name = "ToolsSettings";
            ToolsSettings.Size = new System.Drawing.Size(390, 593);
            ToolsSettings.TabIndex = 2;
            ToolsSettings.Text = "Tools and Settings";
            ToolsSettings.UseVisualStyleBackColor = true;
            // 
            // eHostTool
            // 
            eHostTool.Dock = DockStyle.Fill;
            eHostTool.Location = new System.Drawing.Point(0, 0);
            eHostTool.Name = "eHostTool";
            eHostTool.Size = new System.Drawing.Size(372, 593);
            eHostTool.TabIndex = 0;
            eHostTool.Child = null;
            // 
            // UserSettings
            // 
            UserSettings.Controls.Add(eHostUser);
            UserSettings.Location = new System.Drawing.Point(4, 4);
            UserSettings.Name = "UserSettings";
            UserSettings.Size = new System.Drawing.Size(372, 593);
            UserSettings.TabIndex = 3;
            UserSettings.Text = "User Settings";
            UserSettings.UseVisualStyleBackColor = true;
            // 
            // eHostUser
            // 
            eHostUser.Dock = DockStyle.Fill;
            eHostUser.Location = new System.Drawing.Point(0, 0);
            eHostUser.Name = "eHostUser";
            eHostUser.Size = new System.Drawing.Size(372, 593);
            eHostUser.TabIndex = 0;
            eHostUser.Child = null;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(399, 601);
            Controls.Add(tabMain);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Name = "MainForm";
            Text = "ORD Sign Assemblies";
            tabMain.ResumeLayout(false);
            AssemblyCreation.ResumeLayout(false);
            Labels.ResumeLayout(false);
            ToolsSettings.ResumeLayout(false);
            UserSettings.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
