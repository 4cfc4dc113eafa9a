using System;
using System.Collections.Generic;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace BraviLia
{
    /// <summary>
    /// Tool that picks an assembly or post and then an element of an alignment; the assembly, its
    /// posts and their labels in the same graphic group take that alignment and new stations.
    /// </summary>
    class ChangeAlignmentTool : DgnElementSetTool
    {
        protected override string GetToolName()
        {
            return "Change alignment";
        }

        /// <summary>
        /// The item types are changed through their own wrappers; OnElementModify always returns
        /// Error.
        /// </summary>
        protected override bool IsModifyOriginal()
        {
            return false;
        }

        private Element SelectedElement { get; set; }

        protected override void OnPostInstall()
        {
            BeginPickElements();
            AccuSnap.LocateEnabled = true;
            AccuSnap.SnapEnabled = true;
            base.OnPostInstall();
            NotificationManager.OutputPrompt("Select an assembly or post.");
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
            SelectedElement = null;
            PeltelinSigns.RemoveAllHighlightsFromDrawing();
            ExitTool();
            return true;
        }

        public static void InstallNewInstance()
        {
            new ChangeAlignmentTool().InstallTool();
        }

        /// <summary>
        /// The picked alignment is the one whose geometry passes nearest the data point; alignments
        /// whose ends the point lies beyond are skipped. The point is in UORs and the alignment
        /// geometry in meters, as in PlacementGuide.GetStation.
        /// </summary>
        private static Alignment FindAlignmentAtPoint(DPoint3d point)
        {
            DPoint3d master = point.FromUor();
            DPoint3d meters = new DPoint3d(PlacementGuide.ConvertMasterToMeter(master.X), PlacementGuide.ConvertMasterToMeter(master.Y), PlacementGuide.ConvertMasterToMeter(master.Z));
            return DSPAlignmentLocate.FindAlignmentAt(meters, double.MaxValue);
        }

        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            var hitPath = DoLocate(ev, true, 0);
            if (hitPath == null)
            {
                return false;
            }

            var cursorElement = hitPath.GetCursorElement();
            if (cursorElement == null) return false;

            // The first data point picks the assembly or post, the second the alignment.
            if (SelectedElement == null)
            {
                if (!SignsItemTypeLibrary.IsAssemblyElement(cursorElement) && !SignsItemTypeLibrary.IsPostElement(cursorElement))
                {
                    return false;
                }

                SelectedElement = cursorElement;
                PeltelinSigns.HighlightGraphicGroup(SelectedElement);
                NotificationManager.OutputPrompt("Select the new alignment.");
            }
            else
            {
                Alignment alignment = FindAlignmentAtPoint(ev.Point);
                if (alignment == null)
                {
                    return false;
                }

                // ChangeAlignment computes the post stations from the current alignment.
                PeltelinSigns.m_al = alignment;
                try
                {
                    PeltelinSigns.ChangeAlignment(AlignmentUtility.GetAlignmentName(alignment), SelectedElement);
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }

                SelectedElement = null;
                PeltelinSigns.RemoveAllHighlightsFromDrawing();
                NotificationManager.OutputPrompt("Select an assembly or post.");
            }

            return true;
        }
    }
}
