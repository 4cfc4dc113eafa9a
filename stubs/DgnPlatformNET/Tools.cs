// Stand-in for the CAD host's API (Bentley.DgnPlatformNET element-set tools), written from the add-in's
// calls. InstallTool makes the tool the host's active command (Bentley.StandIn.IHostCommand); the
// host's data points, picks, cursor motion and resets reach the tool's button and dynamics members
// with points in units of resolution.
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.StandIn;

namespace Bentley.DgnPlatformNET
{
    public class DgnButtonEvent
    {
        internal DgnButtonEvent(DPoint3d point, int viewNumber)
        {
            Point = point;
            ViewNumber = viewNumber;
        }

        /// <summary>In units of resolution of the active model.</summary>
        public DPoint3d Point { get; }

        public int ViewNumber { get; }
    }

    public class HitPath
    {
        private readonly Element element;

        internal HitPath(Element element)
        {
            this.element = element;
        }

        public Element GetCursorElement()
        {
            return element;
        }
    }

    public abstract class DgnElementSetTool
    {
        private ToolCommand command;
        private bool dynamics;
        /// <summary>The element picked by the data point being handled; null for a plain data point.</summary>
        private ElementData picked;

        protected DgnElementSetTool()
        {
        }

        public abstract StatusInt OnElementModify(Element element);

        protected abstract void OnRestartTool();

        protected virtual string GetToolName()
        {
            return string.Empty;
        }

        protected virtual bool IsModifyOriginal()
        {
            return true;
        }

        protected virtual void OnPostInstall()
        {
        }

        protected virtual bool OnResetButton(DgnButtonEvent ev)
        {
            return false;
        }

        protected virtual bool OnDataButton(DgnButtonEvent ev)
        {
            return false;
        }

        protected virtual void OnDynamicFrame(DgnButtonEvent ev)
        {
        }

        public StatusInt InstallTool()
        {
            command = new ToolCommand(this);
            Host.ActiveCommand = command;
            OnPostInstall();
            return StatusInt.Success;
        }

        protected void BeginPickElements()
        {
        }

        protected void BeginDynamics()
        {
            dynamics = true;
        }

        protected void ExitTool()
        {
            dynamics = false;
            if (command != null && ReferenceEquals(Host.ActiveCommand, command))
                Host.ActiveCommand = null;
        }

        /// <summary>The element picked by the current data point; null when none was picked.</summary>
        protected HitPath DoLocate(DgnButtonEvent ev, bool newSearch, int complexComponent)
        {
            return picked == null ? null : new HitPath(Element.FromStandIn(picked));
        }

        private sealed class ToolCommand : IHostCommand
        {
            private readonly DgnElementSetTool tool;
            private DPoint3d lastPoint;

            internal ToolCommand(DgnElementSetTool tool)
            {
                this.tool = tool;
            }

            private static DgnButtonEvent Event(DPoint3d point)
            {
                return new DgnButtonEvent(Uor.ToUor(Host.ActiveModel, point), 0);
            }

            public void DataPoint(DPoint3d point)
            {
                Pick(null, point);
            }

            public void Pick(ElementData element, DPoint3d point)
            {
                lastPoint = point;
                tool.picked = element;
                try
                {
                    tool.OnDataButton(Event(point));
                }
                finally
                {
                    tool.picked = null;
                }
            }

            public void Reset()
            {
                tool.OnResetButton(Event(lastPoint));
            }

            public void Motion(DPoint3d point)
            {
                if (tool.dynamics)
                    tool.OnDynamicFrame(Event(point));
            }

            public void Stop()
            {
            }
        }
    }
}
