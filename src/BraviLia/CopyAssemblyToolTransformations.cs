/*
 * Moves copies of sign panel and post elements to where the copy tool's cursor is, both for final
 * placement and for live preview. Transform runs three steps in order. First it translates
 * everything by the vector from the stored start point to the cursor. Next it swings each group's
 * center about the cursor by the change in angle to the alignment. Last it turns each group about
 * its own center so its angle to the alignment matches the angle recorded in the tool data. Each
 * step measures centers after the one before it, so the order matters. The static entry points
 * build a short-lived instance around the tool and its Data.
 */
using System;
using System.Collections.Generic;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace BraviLia
{
    public class CopyAssemblyToolTransformations
    {

        private CopyAssemblyTool tool;
        private CopyAssemblyToolData data;

        private CopyAssemblyToolTransformations(CopyAssemblyTool tool, CopyAssemblyToolData data)
        {
            this.tool = tool;
            this.data = data;
        }

        private void ApplyTransform(TransformInfo transform, List<Element> elements)
        {
            elements.ForEach(delegate (Element elem)
            {
                elem.ApplyTransform(transform);
            });
        }

        private void TranslateFromInput(CopyAssemblyTransformParameters tmParams)
        {
            // For example, StartPoint (0,0) and EventPoint (10,5) shift every panel and post by
            // (10,5).
            TransformInfo transform = new TransformInfo(DTransform3d.FromTranslation(new DVector3d(data.StartPoint, tmParams.EventPoint)));
            ApplyTransform(transform, tmParams.TransformedPanelElements);
            ApplyTransform(transform, tmParams.TransformedPostElements);
        }

        private void TranslateByRotatedCentersAroundOrigin(CopyAssemblyTransformParameters tmParams)
        {
            // The picked point, now at the cursor, so the copy turns about where it is placed.
            DPoint3d origin = tmParams.EventPoint;
            // This is the recorded angle at the start point minus the current angle at the cursor.
            // For example, 30° recorded and 50° now give an offset of −20°. Subtracting it below
            // turns a center bearing of 0° into 20°.
            Angle originToAlignmentAngleOffset = data.OriginStartPointToAlignmentAngle - tool.GetAngleFromPointToAlignment(origin);
            TransformInfo GetTransformForCenter(DPoint3d center)
            {
                double Sqr(double v)
                {
                    return v * v;
                }
                // The radius is the XY distance from the cursor to the group center.
                double radius = Math.Abs(Math.Sqrt(Sqr(origin.X - center.X) + Sqr(origin.Y - center.Y)));
                // This is the center's bearing from the cursor, turned by the change in alignment
                // direction.
                Angle angle = Angle.FromRadians(Math.Atan2(center.Y - origin.Y, center.X - origin.X)) - originToAlignmentAngleOffset;
                // newCenter starts as the cursor point, so it keeps the cursor's Z, and the
                // translation also moves the center to that elevation.
                DPoint3d newCenter = origin;
                newCenter.X += Math.Cos(angle.Radians) * radius;
                newCenter.Y += Math.Sin(angle.Radians) * radius;
                // For example, with origin (0,0), center (10,0) and an offset of −90°, the angle
                // is 90° and newCenter is (0,10), so the group moves by (−10,10).
                return new TransformInfo(DTransform3d.FromTranslation(new DVector3d(center, newCenter)));
            }

            // The centers are measured after the first translation, so they are already near the
            // cursor.
            DPoint3d panelCenter = ElementUtility.FindCenterOfElements(tmParams.TransformedPanelElements);
            DPoint3d postCenter = ElementUtility.FindCenterOfElements(tmParams.TransformedPostElements);
            ApplyTransform(GetTransformForCenter(panelCenter), tmParams.TransformedPanelElements);
            ApplyTransform(GetTransformForCenter(postCenter), tmParams.TransformedPostElements);
        }

        private void RotatePanelsAndPosts(CopyAssemblyTransformParameters tmParams)
        {
            void RotateList(List<Element> transformedElements, Angle originalCenterAngleToAlignment)
            {
                DPoint3d center = ElementUtility.FindCenterOfElements(transformedElements);
                Angle angle = tool.GetAngleFromPointToAlignment(center);
                // The group turns about its own center by the difference between the alignment
                // angle there now and the angle recorded for the original group.
                DMatrix3d matrix = DMatrix3d.XYRotation(angle - originalCenterAngleToAlignment);
                TransformInfo transform = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(matrix, center));
                ApplyTransform(transform, transformedElements);
            }
            RotateList(tmParams.TransformedPanelElements, data.PanelCenterAngleToAlignment);
            RotateList(tmParams.TransformedPostElements, data.PostCenterAngleToAlignment);
        }

        private void Transform(CopyAssemblyTransformParameters tmParams)
        {
            TranslateFromInput(tmParams);
            TranslateByRotatedCentersAroundOrigin(tmParams);
            RotatePanelsAndPosts(tmParams);
        }

        private void TransformAndRedrawDynamicElements(DPoint3d eventPoint)
        {
            // With no dynamic elements there is nothing to preview, so no redraw happens.
            if (data.DynamicElements.Count > 0)
            {
                tool.UpdateRedrawElemsForCopyPreview();

                // The stored elements are cloned on each call, so every cursor move starts again
                // from the originals and earlier previews do not add up.
                List<Element> panels = data.PanelElements.ConvertAll(elem => PlacementGuide.Clone(elem));
                List<Element> posts = data.PostElements.ConvertAll(elem => PlacementGuide.Clone(elem));
                CopyAssemblyTransformParameters parms = new CopyAssemblyTransformParameters(eventPoint, panels, posts);

                Transform(parms);
                tool.DoCopyPreviewRedraw(panels);
                tool.DoCopyPreviewRedraw(posts);
            }
        }

        /// <summary>
        /// The three steps are applied to the caller's element lists, which are changed in place.
        /// </summary>
        public static void TransformElements(CopyAssemblyTool tool, CopyAssemblyTransformParameters tmParams)
        {
            new CopyAssemblyToolTransformations(tool, tool.Data).Transform(tmParams);
        }

        public static void TransformAndRedrawDynamicElements(CopyAssemblyTool tool, DPoint3d eventPoint)
        {
            new CopyAssemblyToolTransformations(tool, tool.Data).TransformAndRedrawDynamicElements(eventPoint);
        }
    }
}
