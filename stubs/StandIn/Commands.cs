// Stand-in for the CAD host (not the real host): the one active command and the user actions the
// host sends to it. Both API views wrap their commands and tools in an IHostCommand.
using Bentley.GeometryNET;

namespace Bentley.StandIn
{
    /// <summary>What the host sends to the active command, in master units of the active model.</summary>
    public interface IHostCommand
    {
        /// <summary>A data point where no element is picked.</summary>
        void DataPoint(DPoint3d point);
        /// <summary>A data point that picks the element at the point.</summary>
        void Pick(ElementData element, DPoint3d point);
        void Reset();
        /// <summary>The cursor moved to the point.</summary>
        void Motion(DPoint3d point);
        /// <summary>Another command replaces this one.</summary>
        void Stop();
    }

    public static partial class Host
    {
        static IHostCommand activeCommand;

        /// <summary>The active command; setting another stops the one before.</summary>
        public static IHostCommand ActiveCommand
        {
            get => activeCommand;
            set
            {
                var old = activeCommand;
                activeCommand = value;
                if (old != null && !ReferenceEquals(old, value))
                    old.Stop();
            }
        }

        public static void DataPoint(double x, double y, double z = 0) => ActiveCommand?.DataPoint(new DPoint3d(x, y, z));

        public static void Pick(long elementId, double x, double y, double z = 0) => ActiveCommand?.Pick(FindElement(elementId), new DPoint3d(x, y, z));

        public static void Reset() => ActiveCommand?.Reset();

        public static void Motion(double x, double y, double z = 0) => ActiveCommand?.Motion(new DPoint3d(x, y, z));
    }
}
