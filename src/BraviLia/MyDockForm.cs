using APP.PeltelinSigns.Forms;
namespace BraviLia
{
    using System;
    using Bentley.MstnPlatformNET;
    using Bentley.MstnPlatformNET.WinForms;
    using Bentley.MstnPlatformNET.WPF;
    using Bentley.Windowing;
    using System.Windows.Controls;
    /// <summary>
    /// Dockable Window
    /// </summary>
    // NOTE: This is a WPF Based Dockable Window
    internal class MyDockForm : DockableWindow
    {
        /// <summary>
        /// Holds the one open window; null means none is open. OpenWindow sets it and OnClosed
        /// clears it.
        /// </summary>
        private static MyDockForm s_Window;

        public MyDockForm()
        {
            MainAssembly ma = new MainAssembly();
            this.Content = ma;
            this.Title = "Dockable Window";
            // Registers the window with the add-in under the key "WPFSampleDock", with a starting
            // size of 100 by 100.
            Attach(ORDSignsApp.Instance(), "WPFSampleDock", new System.Drawing.Size(100, 100));
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.Detach();
            // Clearing the field lets a later OpenWindow build a new window. If it stayed set,
            // OpenWindow would never open one again after the first close.
            s_Window = null;
        }

        private void ContentCloseQueryHandler(object sender, Bentley.Windowing.ContentCloseEventArgs e)
        {
        }

        #region Window Overriden events.
        /// <summary>
        /// Called when the window is about to be closed.
        /// </summary>
        /// <param name="e"></param>
        /// <remarks>User can decide not to close the window by setting the Cancel property of CancelEventArgs.</remarks>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        //System.Windows.Window Base Class Methods
        /// <summary>
        ///  Raises the Activated event
        /// </summary>
        /// <param name="e" />
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
        }
        #endregion

        #region DockableWindow Overridden events.
        /// <summary>
        /// Called when the window is about to be Docked.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDocking(DockEventArgs e)
        {
            base.OnDocking(e); // To get default WPF based animation
        }

        /// <summary>
        /// Called when the window has been Docked.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDocked(DockEventArgs e)
        {
            base.OnDocked(e); // To get default WPF based animation
        }

        /// <summary>
        /// Called when the window is about to be Undocked.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnUndocking(EventArgs e)
        {
            base.OnUndocking(e); // To get default WPF based animation
        }

            /// <summary>
            /// Called when the window has been Undocked.
            /// </summary>
            /// <param name="e"></param>
            protected override void OnUndocked(EventArgs e)
        {
            base.OnUndocked(e); // To get default WPF based animation
        }
        #endregion

        /// <summary>
        /// Opens the window
        /// </summary>
        public static void OpenWindow()
        {
            // At most one window exists at a time. Calling this while one is open does nothing and
            // does not bring it forward.
            if (s_Window == null)
            {
                s_Window = new MyDockForm();
                s_Window.Show();
            }
        }

        /// <summary>
        /// Closes the window
        /// </summary>
        public static void CloseWindow()
        {
            if (s_Window != null)
            {
                // Closing runs OnClosed, which detaches the window and clears s_Window.
                s_Window.Close();
            }
        }
    }
}
