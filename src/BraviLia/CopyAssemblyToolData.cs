/*
 * Plain data holder for a copy-assembly tool. It stores the picked element and its id, the
 * alignment read from its properties, start points and their angles to the alignment, element
 * lists split into panels, posts, others and dynamics, and the redraw set for the copy preview. It
 * has no behaviour, and its lists start out empty.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.CifNET.GeometryModel.SDK;
using System.Collections.Generic;
using Bentley.GeometryNET;

namespace BraviLia
{
    public class CopyAssemblyToolData
    {
        public ElementId SelectedElementId;
        public Element SelectedElement;
        public Alignment AlignmentFromProperty;

        public DPoint3d StartPoint;
        public DPoint3d OriginStartPoint;
        public DPoint3d PanelCenterStartPoint;
        public DPoint3d PostCenterStartPoint;

        public Angle OriginStartPointToAlignmentAngle;
        public Angle PanelCenterAngleToAlignment;
        public Angle PostCenterAngleToAlignment;

        public List<Element> PanelElements = new List<Element>();
        public List<Element> PostElements = new List<Element>();
        public List<Element> OtherElements = new List<Element>();
        public List<Element> DynamicElements = new List<Element>();

        public RedrawElems RedrawElemsForCopyPreview = new RedrawElems();
    }
}
