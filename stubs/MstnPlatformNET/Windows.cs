// Stand-in for the CAD host's API (Bentley.MstnPlatformNET.WinForms, .WPF and Bentley.Windowing),
// written from the add-in's calls. Docking is not rebuilt: these are plain windows and plain docking
// calls that let the code compile and run.
using System;
using Bentley.MstnPlatformNET;

namespace Bentley.MstnPlatformNET.WinForms
{
    /// <summary>
    /// Window classes whose attach, detach and docking methods have empty bodies, so windows open
    /// undocked and nothing is attached to the host; the docking hooks are never called.
    /// </summary>
    public class Adapter : System.Windows.Forms.Form
    {
        public bool NETDockable { get; set; }

        public bool AutoOpen { get; set; }

        public void AttachAsTopLevelForm(AddIn addIn, bool saveLocation)
        {
        }
    }
}

namespace Bentley.MstnPlatformNET.WPF
{
    public class DockableWindow : System.Windows.Window
    {
        public void Attach(AddIn addIn, string windowId, System.Drawing.Size defaultSize)
        {
        }

        public void Detach()
        {
        }

        protected virtual void OnDocking(Bentley.Windowing.DockEventArgs e)
        {
        }

        protected virtual void OnDocked(Bentley.Windowing.DockEventArgs e)
        {
        }

        protected virtual void OnUndocking(EventArgs e)
        {
        }

        protected virtual void OnUndocked(EventArgs e)
        {
        }
    }
}

namespace Bentley.Windowing
{
    public enum DockLocation
    {
        Left,
    }

    public class DockEventArgs : EventArgs
    {
    }

    public class ContentCloseEventArgs : EventArgs
    {
    }

    public class WindowContent
    {
        internal WindowContent(System.Windows.Forms.Control content, string internalName, string title, DockLocation location)
        {
            Content = content;
            InternalName = internalName;
            Title = title;
            Location = location;
        }

        internal System.Windows.Forms.Control Content { get; }
        internal string InternalName { get; }
        internal string Title { get; }
        internal DockLocation Location { get; }
    }

    public class WindowManager
    {
        private static readonly WindowManager manager = new WindowManager();

        private WindowManager()
        {
        }

        public static WindowManager GetForMicroStation()
        {
            return manager;
        }

        /// <summary>
        /// In this stub the control is only wrapped and is not shown; the host's DockPanel docks it
        /// in a panel.
        /// </summary>
        public WindowContent DockPanel(System.Windows.Forms.Control content, string internalName, string title, DockLocation location)
        {
            return new WindowContent(content, internalName, title, location);
        }
    }
}
