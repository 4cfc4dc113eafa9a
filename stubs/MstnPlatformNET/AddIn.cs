// Stand-in for the CAD host's API (Bentley.MstnPlatformNET), written from the add-in's calls: the
// add-in base class with its element-changed event, its attribute, and the session that gives the
// active model and file.
using System;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.StandIn;

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    public abstract class AddIn
    {
        public enum ChangeTrackKind
        {
            Add,
            Modify,
            Delete,
        }

        public class ElementChangedEventArgs : EventArgs
        {
            internal ElementChangedEventArgs(ChangeTrackKind change, IntPtr oldElementRef)
            {
                Change = change;
                OldElementRef = oldElementRef;
            }

            public ChangeTrackKind Change { get; }

            /// <summary>Element.GetFromElementRef reads the element as it was (a deleted one too).</summary>
            public IntPtr OldElementRef { get; }
        }

        public delegate void ElementChangedEventHandler(object sender, ElementChangedEventArgs e);

        public event ElementChangedEventHandler ElementChangedEvent;

        protected AddIn(IntPtr mdlDesc)
        {
            Host.ElementChanged += OnHostElementChanged;
        }

        protected abstract int Run(string[] commandLine);

        /// <summary>Lets the host call Run.</summary>
        internal int RunFromHost(string[] commandLine)
        {
            return Run(commandLine);
        }

        private void OnHostElementChanged(ChangeKind kind, ElementData data)
        {
            ChangeTrackKind change = kind == ChangeKind.Delete ? ChangeTrackKind.Delete : kind == ChangeKind.Add ? ChangeTrackKind.Add : ChangeTrackKind.Modify;
            ElementChangedEvent?.Invoke(this, new ElementChangedEventArgs(change, Element.HandleOf(data)));
        }
    }

    public class Session
    {
        private Session()
        {
        }

        public static Session Instance { get; } = new Session();

        /// <summary>Follows the active model of the file the host has open.</summary>
        public DgnModel GetActiveDgnModel()
        {
            return DgnModel.Active();
        }

        /// <summary>Follows the file the host has open.</summary>
        public DgnFile GetActiveDgnFile()
        {
            return new DgnFile(null);
        }

        public static Viewport GetActiveViewport()
        {
            return new Viewport();
        }
    }
}
