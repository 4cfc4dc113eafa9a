using System;
using System.Collections.Generic;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Locate command that picks an alignment line or arc, selects it and its alignment, then
    /// starts panel placement along it.
    /// </summary>
    internal class DSPAlignmentLocate : ILocateCommandEvents
    {
        protected virtual string CommandName => "Place Sign Panels Along Alignment";

        protected virtual IPrimitiveCommandEvents PlacementCommand()
        {
            return new DrawSignPanelsAlignment();
        }

        public void Accept(Element Element, ref Point3d Point, View View)
        {
            try
            {
                SelectAlignment(Element, Point);
                ORDSignsApp.microstation.CommandState.StartPrimitive(PlacementCommand());
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }

        public void LocateFailed()
        {
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        public void LocateFilter(Element Element, ref Point3d Point, ref bool Accepted)
        {
            // Only lines and arcs chain into an alignment selection.
            Accepted = Element.IsLineElement() || Element.IsArcElement();
        }

        public void LocateReset()
        {
            PeltelinSigns.IsPlacementCmd = false;
            ORDSignsApp.microstation.CommandState.StartDefaultCommand();
        }

        public void Cleanup()
        {
        }

        public void Start()
        {
            ORDSignsApp.microstation.ShowCommand(CommandName);
            ORDSignsApp.microstation.ShowPrompt("Select Alignment");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }

        /// <summary>
        /// Makes the picked element the alignment selection, keeps its id and sets m_al to the
        /// alignment whose geometry passes through the picked point's foot on the element (null
        /// when none does).
        /// </summary>
        internal static void SelectAlignment(Element element, Point3d point)
        {
            Application app = ORDSignsApp.microstation;
            ChainableElement chainable = (ChainableElement)element;
            PeltelinSigns.AlignmentSelection = AlignmentSelection.CreateFromElements(new List<ChainableElement> { chainable }, app);
            PeltelinSigns.m_alignmentElementID = element.ID64;

            Point3d foot = chainable.ProjectPointOnPerpendicular2(point, app.Matrix3dIdentity());
            // The alignment geometry is in meters, as in PlacementGuide.GetStation.
            DPoint3d footMeters = new DPoint3d(PlacementGuide.ConvertMasterToMeter(foot.X), PlacementGuide.ConvertMasterToMeter(foot.Y), PlacementGuide.ConvertMasterToMeter(foot.Z));
            PeltelinSigns.m_al = FindAlignmentAt(footMeters, 0.001);
        }

        /// <summary>
        /// The alignment whose geometry passes nearest the point (meters), nearer than the given
        /// distance; alignments whose ends the point lies beyond are skipped. Null when none is.
        /// </summary>
        internal static Alignment FindAlignmentAt(DPoint3d meters, double within)
        {
            Alignment found = null;
            double nearest = within;
            foreach (Alignment alignment in GetAlignments())
            {
                LinearPoint projection = alignment.LinearGeometry.ProjectPointOnPerpendicular(meters, 0.0001);
                if (projection == null)
                {
                    continue;
                }
                double dx = projection.Coordinates.X - meters.X;
                double dy = projection.Coordinates.Y - meters.Y;
                double distance = Math.Sqrt(dx * dx + dy * dy);
                if (distance < nearest)
                {
                    nearest = distance;
                    found = alignment;
                }
            }
            return found;
        }

        /// <summary>
        /// The alignments of the active model, then those of the attachments, searched as
        /// AlignmentUtility searches them.
        /// </summary>
        static List<Alignment> GetAlignments()
        {
            List<Alignment> alignments = new List<Alignment>();
            GeometricModel activeModel = ConsensusConnectionEdit.GetActive().GetActiveGeometricModel();
            if ((ConsensusItem)activeModel != null)
            {
                alignments.AddRange(activeModel.Alignments);
            }
            foreach (var dgnAttachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(a => !a.IsMissingFile))
            {
                using (var consensusConnection = new ConsensusConnection(dgnAttachment))
                {
                    foreach (GeometricModel geometricModel in consensusConnection.GetAllGeometricModels())
                    {
                        alignments.AddRange(geometricModel.Alignments);
                    }
                }
            }
            return alignments;
        }
    }
}
