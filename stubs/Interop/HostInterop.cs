// Stand-in for the CAD host (not the real host), written for the add-in's calls: the host side of
// the COM-style view (Bentley.Interop.MicroStationDGN) that a test reads.
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;

namespace Bentley.StandIn
{
    /// <summary>An element as drawn by Element.Redraw: its id (0 when in no model), a copy of its
    /// data at that moment and the drawing mode.</summary>
    public class DrawnElement
    {
        public long Id;
        public ElementData Element;
        public MsdDrawingMode Mode;
    }

    public static partial class Host
    {
        static readonly List<DrawnElement> drawnElements = new List<DrawnElement>();
        static DesignFileData drawnFile;

        /// <summary>The interop element over the stored element (a live view of it).</summary>
        public static Element Interop(ElementData element) => Bentley.StandIn.Interop.ElementClass.Wrap(element);

        /// <summary>The stored element an interop element shows.</summary>
        public static ElementData DataOf(Element element) => Bentley.StandIn.Interop.ElementClass.DataOf(element);

        /// <summary>What Element.Redraw drew since the design file was opened.</summary>
        public static List<DrawnElement> DrawnElements
        {
            get
            {
                if (!ReferenceEquals(drawnFile, File))
                {
                    drawnElements.Clear();
                    drawnFile = File;
                }
                return drawnElements;
            }
        }

        internal static void AddDrawn(ElementData element, MsdDrawingMode mode) =>
            DrawnElements.Add(new DrawnElement { Id = element.Id, Element = element.Copy(), Mode = mode });
    }
}
