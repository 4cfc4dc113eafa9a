using System;
using System.Collections.Generic;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace BraviLia
{
    /// <summary>
    /// Tool that picks an element of a sign assembly, shows a copy of the assembly following the
    /// cursor, and on each further data point copies the assembly there under the next free name.
    /// </summary>
    public class CopyAssemblyTool : DgnElementSetTool
    {
        public CopyAssemblyToolData Data { get; private set; } = new CopyAssemblyToolData();

        protected override string GetToolName()
        {
            return "Copy assembly";
        }

        /// <summary>
        /// The tool works on copies; OnElementModify always returns Error.
        /// </summary>
        protected override bool IsModifyOriginal()
        {
            return false;
        }

        protected override void OnPostInstall()
        {
            BeginPickElements();
            AccuSnap.LocateEnabled = true;
            AccuSnap.SnapEnabled = true;
            base.OnPostInstall();
            NotificationManager.OutputPrompt("Select an element of the assembly you want to copy.");
        }

        public override StatusInt OnElementModify(Element element)
        {
            return StatusInt.Error;
        }

        protected override void OnRestartTool()
        {
            InstallNewInstance();
        }

        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            Data = new CopyAssemblyToolData();
            ExitTool();
            return true;
        }

        public static void InstallNewInstance()
        {
            new CopyAssemblyTool().InstallTool();
        }

        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            CopyAssemblyToolTransformations.TransformAndRedrawDynamicElements(this, ev.Point);
        }

        /// <summary>
        /// Angle of the line from the point to its perpendicular projection on the assembly's
        /// alignment; zero when the assembly has no alignment or the point is off its ends. The
        /// point is in UORs and the alignment geometry in meters, as in PlacementGuide.GetStation.
        /// </summary>
        public Angle GetAngleFromPointToAlignment(DPoint3d point)
        {
            if (Data.AlignmentFromProperty == null)
            {
                return new Angle();
            }
            DPoint3d master = point.FromUor();
            DPoint3d meters = new DPoint3d(PlacementGuide.ConvertMasterToMeter(master.X), PlacementGuide.ConvertMasterToMeter(master.Y), PlacementGuide.ConvertMasterToMeter(master.Z));
            LinearPoint projection = Data.AlignmentFromProperty.LinearGeometry.ProjectPointOnPerpendicular(meters, 0.0001);
            if (projection == null)
            {
                return new Angle();
            }
            return Angle.FromRadians(Math.Atan2(projection.Coordinates.Y - meters.Y, projection.Coordinates.X - meters.X));
        }

        public void UpdateRedrawElemsForCopyPreview()
        {
            Data.RedrawElemsForCopyPreview = new RedrawElems();
            Data.RedrawElemsForCopyPreview.SetDynamicsViewsFromActiveViewSet(Bentley.MstnPlatformNET.Session.GetActiveViewport());
            Data.RedrawElemsForCopyPreview.DrawMode = DgnDrawMode.TempDraw;
            Data.RedrawElemsForCopyPreview.DrawPurpose = DrawPurpose.Dynamics;
        }

        public void DoCopyPreviewRedraw(List<Element> elements)
        {
            foreach (Element element in elements)
            {
                Data.RedrawElemsForCopyPreview.DoRedraw(element);
            }
        }

        /// <summary>
        /// Connectors go to the other elements, since the copy gets new ones; posts, post labels
        /// and their shapes move with the posts; the assembly, panel labels and their shapes move
        /// with the panels.
        /// </summary>
        private static void AddToGroup(Element element, List<Element> panelElements, List<Element> postElements, List<Element> otherElements)
        {
            if (SignsItemTypeLibrary.IsConnectorElement(element))
            {
                otherElements.Add(element);
            }
            else if (SignsItemTypeLibrary.IsAssemblyElement(element))
            {
                panelElements.Add(element);
            }
            else if (SignsItemTypeLibrary.IsPostElement(element))
            {
                postElements.Add(element);
            }
            else
            {
                LabelItemType labelItemType = SignsItemTypeLibrary.IsShapeElement(element)
                    ? ElementUtility.FindLabelItemTypeForShapeItemType(new ShapeItemType(element))
                    : new LabelItemType(element);
                if (labelItemType != null && labelItemType.IsPostLabel)
                {
                    postElements.Add(element);
                }
                else
                {
                    panelElements.Add(element);
                }
            }
        }

        /// <summary>
        /// Reads the assembly of the picked element with its posts, labels, shapes and connectors,
        /// and the centers and angles to the alignment the transformations start from.
        /// </summary>
        private void SetData(Element element, DPoint3d startPoint)
        {
            Data = new CopyAssemblyToolData();
            Data.DynamicElements = ElementUtility.FindAssemblyElementsForElement(element);
            if (Data.DynamicElements.Count == 0)
            {
                return;
            }

            Data.SelectedElement = element;
            Data.SelectedElementId = element.ElementId;
            Data.StartPoint = startPoint;

            string alignmentName = new AssemblyItemType(Data.DynamicElements[0]).Alignment;
            if (!string.IsNullOrEmpty(alignmentName) && AlignmentUtility.SetCurrentAlignmentFromName(alignmentName))
            {
                Data.AlignmentFromProperty = PeltelinSigns.m_al;
            }

            foreach (Element dynamicElement in Data.DynamicElements)
            {
                AddToGroup(dynamicElement, Data.PanelElements, Data.PostElements, Data.OtherElements);
            }

            // The copy turns about the picked point, which follows the cursor.
            Data.OriginStartPoint = startPoint;
            Data.PanelCenterStartPoint = ElementUtility.FindCenterOfElements(Data.PanelElements);
            Data.PostCenterStartPoint = ElementUtility.FindCenterOfElements(Data.PostElements);
            Data.OriginStartPointToAlignmentAngle = GetAngleFromPointToAlignment(Data.OriginStartPoint);
            Data.PanelCenterAngleToAlignment = GetAngleFromPointToAlignment(Data.PanelCenterStartPoint);
            Data.PostCenterAngleToAlignment = GetAngleFromPointToAlignment(Data.PostCenterStartPoint);
        }

        /// <summary>
        /// The copies are made where the source is, moved like the preview, written back, joined
        /// by new connectors, and the stations of the copied posts are computed at their new place.
        /// </summary>
        private void CopyAssembly(DPoint3d point)
        {
            CopyAssemblyOperation.Result result = CopyAssemblyOperation.CopyAssemblyElementsForElement(Data.SelectedElement);
            if (result.AssemblyItemTypeCopy == null)
            {
                return;
            }

            List<Element> panels = new List<Element>();
            List<Element> posts = new List<Element>();
            List<Element> others = new List<Element>();
            foreach (Element element in result.CopiedElements)
            {
                AddToGroup(element, panels, posts, others);
            }

            CopyAssemblyToolTransformations.TransformElements(this, new CopyAssemblyTransformParameters(point, panels, posts));
            result.UpdateElementsAndDrawConnectorLines();
            result.CopiedPostItemTypes.ForEach(postItemType => ElementUtility.UpdatePostAndLabelStation(postItemType.Element));
            if (SignsItemTypeLibrary.IsPostElement(result.AssemblyItemTypeCopy.Element))
            {
                ElementUtility.UpdatePostAndLabelStation(result.AssemblyItemTypeCopy.Element);
            }
        }

        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            // The first data point picks the assembly and starts dynamics; every later one places
            // a copy.
            if (Data.DynamicElements.Count == 0)
            {
                var hitPath = DoLocate(ev, true, 0);
                if (hitPath == null)
                {
                    return false;
                }

                var cursorElement = hitPath.GetCursorElement();
                if (cursorElement == null) return false;

                SetData(cursorElement, ev.Point);

                if (Data.DynamicElements.Count > 0)
                {
                    BeginDynamics();
                    NotificationManager.OutputPrompt("Select the position of the copy.");
                }
            }
            else
            {
                PeltelinSigns.IsPlacementCmd = true;
                try
                {
                    CopyAssembly(ev.Point);
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
                PeltelinSigns.IsPlacementCmd = false;
            }

            return true;
        }
    }
}
