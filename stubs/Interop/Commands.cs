// Stand-in for the CAD host's API (Bentley.Interop.MicroStationDGN), written from the add-in's
// calls: CommandState and the host commands that pass the user's actions to the add-in's
// primitive and locate commands.
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;

namespace Bentley.StandIn.Interop
{
    internal class CommandStateClass : CommandState
    {
        /// <summary>The criteria last set (kept, not applied: a pick locates any element).</summary>
        internal LocateCriteria LocateCriteria { get; private set; }

        /// <summary>Makes the command the host's active command, then starts it.</summary>
        public void StartPrimitive(IPrimitiveCommandEvents PrimitiveCommandEvents)
        {
            Host.ActiveCommand = new PrimitiveCommand(PrimitiveCommandEvents);
            PrimitiveCommandEvents.Start();
        }

        public void StartLocate(ILocateCommandEvents LocateCommandEvents)
        {
            Host.ActiveCommand = new LocateCommand(LocateCommandEvents);
            LocateCommandEvents.Start();
        }

        public void StartDefaultCommand() => Host.ActiveCommand = null;

        public LocateCriteria CreateLocateCriteria(bool ReplaceCurrent) => new LocateCriteriaClass();

        public void SetLocateCriteria(LocateCriteria Criteria) => LocateCriteria = Criteria;
    }

    internal class LocateCriteriaClass : LocateCriteria
    {
    }

    /// <summary>Motion: Dynamics (Temporary); data point or pick: DataPoint; reset: Reset;
    /// stop: Cleanup. The view is view 1.</summary>
    internal class PrimitiveCommand : IHostCommand
    {
        readonly IPrimitiveCommandEvents events;

        internal PrimitiveCommand(IPrimitiveCommandEvents events) { this.events = events; }

        public void DataPoint(DPoint3d point)
        {
            Point3d p = point;
            events.DataPoint(ref p, new ViewClass(1));
        }

        public void Pick(ElementData element, DPoint3d point) => DataPoint(point);

        public void Reset() => events.Reset();

        public void Motion(DPoint3d point)
        {
            Point3d p = point;
            events.Dynamics(ref p, new ViewClass(1), MsdDrawingMode.Temporary);
        }

        public void Stop() => events.Cleanup();
    }

    /// <summary>A pick locates the picked element's top-level element: LocateFilter (Accepted
    /// starts false), then Accept when accepted (a rejected element is not located and the locate
    /// goes on); a data point on nothing: LocateFailed; motion:
    /// Dynamics (Temporary); reset: LocateReset; stop: Cleanup. The view is view 1.</summary>
    internal class LocateCommand : IHostCommand
    {
        readonly ILocateCommandEvents events;

        internal LocateCommand(ILocateCommandEvents events) { this.events = events; }

        public void DataPoint(DPoint3d point) => events.LocateFailed();

        public void Pick(ElementData element, DPoint3d point)
        {
            if (element == null)
            {
                events.LocateFailed();
                return;
            }
            var located = ElementClass.Wrap(element.Root);
            Point3d p = point;
            bool accepted = false;
            events.LocateFilter(located, ref p, ref accepted);
            if (accepted)
                events.Accept(located, ref p, new ViewClass(1));
        }

        public void Reset() => events.LocateReset();

        public void Motion(DPoint3d point)
        {
            Point3d p = point;
            events.Dynamics(ref p, new ViewClass(1), MsdDrawingMode.Temporary);
        }

        public void Stop() => events.Cleanup();
    }
}
