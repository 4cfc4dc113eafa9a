/*
 * Wraps an OpenAssembly WPF control, supplied by the caller, in a fixed-size MicroStation tool
 * window that can't be docked. When the window closes, it copies the control's path into the
 * public path field for the caller to read.
 */
using APP.PeltelinSigns.Forms;
using Bentley.Windowing;
using System.Windows;
using System.Windows.Forms;

namespace BraviLia
{
    public class OpenAssemblyForm : Bentley.MstnPlatformNET.WinForms.Adapter
    {
        public OpenAssembly openAssembly;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost ehOpenAssembly;
        /// <summary>
        /// This stays empty until the form closes, so read it only after closing.
        /// </summary>
        public string path = string.Empty;

        public OpenAssemblyForm(OpenAssembly openAssembly)
        {
            InitializeComponent();

            // Attach this form as a child of the Micorostation window.
            AttachAsTopLevelForm(ORDSignsApp.App, true);
            // Allow the dialog to be embedded -- if NETDockable is false, then the call to 
            // Bentley.ApplicationSpace.Utilities.DockAdapterInForm will do nothing. 
            NETDockable = false;

            this.openAssembly = openAssembly;
            ehOpenAssembly.Child = openAssembly;
            ehOpenAssembly.Visible = true;
        }

        /// <summary>
        /// Wired in InitializeComponent. It copies whatever path the control holds at close, which
        /// may still be empty.
        /// </summary>
        private void OpenAssemblyForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            path = openAssembly.path;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ehOpenAssembly = new System.Windows.Forms.Integration.ElementHost();
            SuspendLayout();
            // 
            // ehOpenAssembly
            // 
            ehOpenAssembly.Dock = DockStyle.Fill;
            ehOpenAssembly.Location = new System.Drawing.Point(0, 0);
            ehOpenAssembly.Name = "ehOpenAssembly";
            ehOpenAssembly.Size = new System.Drawing.Size(800, 710);
            ehOpenAssembly.TabIndex = 0;
            ehOpenAssembly.Text = "elementHost1";
            ehOpenAssembly.Child = null;
            // 
            // OpenAssemblyForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 710);
            Controls.Add(ehOpenAssembly);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "OpenAssemblyForm";
            Text = "Open Assembly";
            FormClosed += new FormClosedEventHandler(OpenAssemblyForm_FormClosed);
            ResumeLayout(false);
        }
    }
}
