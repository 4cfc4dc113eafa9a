/*
 * Places sign assemblies and sign posts in the active MicroStation model and links them. Each Draw
 * method takes a cursor point and a drawing mode. It builds a cell, scales and turns it about the
 * origin, moves it to the point and redraws it. In Normal mode it also adds the cell to the model,
 * attaches item types and sets a graphic group. Panel placement stores the placed cell in
 * ORDSignsApp.Assembly2ConnectCell; post placement later reads it to share its graphic group and
 * to draw a connector line through DrawConnectorLine. Post rotation and station come from
 * projecting the point onto the selected alignment, with helpers converting between master units,
 * meters and units of resolution.
 */
using Adapters;
using Bentley.CifNET.Formatting;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.PropertyPrecision;
using Bentley.DgnDisplayNET;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraviLia
{
    public static partial class PlacementGuide
    {
        /// <summary>
        /// Message center of the MicroStation application, read once when the class is first used.
        /// </summary>
        static MessageCenter mc = ORDSignsApp.microstation.MessageCenter;

        /// <summary>
        /// Active model captured once at static initialization, so it stays the model that was
        /// active when the class was first touched even if another model is activated later.
        /// </summary>
        internal static DgnModel m_activeModel = Session.Instance.GetActiveDgnModel();

        /// <summary>
        /// Master-units-to-meters factor read once at static initialization; ConvertMasterToMeter
        /// multiplies by it and ConvertMeterToMaster divides by it.
        /// </summary>
        internal static double m_defaultUnitsToMeters = FormatSettingsConstants.GetMasterUnitsToMeters();

        /// <summary>
        /// Template assembly cell that DrawSignPanelArray and DrawSignPanel copy on every call, so
        /// the template itself is never transformed; if it is unset, the exception is caught and
        /// logged and nothing is drawn.
        /// </summary>
        public static CellElement AssemblyCell { get; set; }

        /// <summary>
        /// Extension that copies an element through an ElementCopyContext on the active model;
        /// WriteElements is false, so the copy is not written by the context itself, and annotation
        /// scaling is disabled during the copy.
        /// </summary>
        public static Bentley.DgnPlatformNET.Elements.Element Clone(this Bentley.DgnPlatformNET.Elements.Element elementToCopy)
        {
            // it is necessary to create an element copy context to correctly copy 3D cells.
            Bentley.DgnPlatformNET.Elements.Element newElement;
            using (ElementCopyContext copyContext = new ElementCopyContext(ORDSignsApp.GetActiveDgnModel()))
            {
                copyContext.WriteElements = false;
                copyContext.DisableAnnotationScaling = true;
                newElement = copyContext.DoCopy(elementToCopy);
            }
            return newElement;
        }

        /// <summary>
        /// Same copy as Clone, callable as a plain static method rather than as an extension.
        /// </summary>
        public static Bentley.DgnPlatformNET.Elements.Element XClone(Bentley.DgnPlatformNET.Elements.Element elementToCopy)
        {
            // it is necessary to create an element copy context to correctly copy 3D cells.
            Bentley.DgnPlatformNET.Elements.Element newElement;
            using (ElementCopyContext copyContext = new ElementCopyContext(ORDSignsApp.GetActiveDgnModel()))
            {
                copyContext.WriteElements = false;
                copyContext.DisableAnnotationScaling = true;
                newElement = copyContext.DoCopy(elementToCopy);
            }
            return newElement;
        }

        /// <summary>
        /// Called for each cursor event: in dynamics modes it only previews the assembly at Point,
        /// and in Normal mode it also commits it. backupCell is the plan symbol; in a 3D model a
        /// second copy, element, is first stood up by a 90-degree turn about the X axis and then
        /// gets the same scale, rotations and move. All rotations pivot on the origin before the
        /// final translation, so the cell turns about its own origin; moving it first would swing
        /// it around the world origin.
        /// </summary>
        public static void DrawSignPanelArray(ref Point3d Point, View View, MsdDrawingMode DrawMode, Application oMSApp)
        {
            try
            {
                CellElement backupCell = AssemblyCell.Clone().AsCellElement();
                Element element = backupCell.Clone();
                CellElement cell = null;

                if (oMSApp.ActiveModelReference.Is3D)
                {
                    element.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(1, 0.0, 0.0), Math.PI / 2), oMSApp.Point3dZero()));
                }

                oMSApp.ActiveSettings.AnnotationScaleEnabled = true;
                // Annotation scale from PeltelinSigns, applied about the origin before the
                // rotations and the move.
                Matrix3d scale = oMSApp.Matrix3dFromScale(PeltelinSigns.GetAnnoScale);

                backupCell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(scale, oMSApp.Point3dZero()));

                if (oMSApp.ActiveModelReference.Is3D)
                {
                    element.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(scale, oMSApp.Point3dZero()));
                }

                backupCell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), oMSApp.ActiveSettings.Angle), oMSApp.Point3dZero()));

                if (oMSApp.ActiveModelReference.Is3D)
                {
                    element.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), oMSApp.ActiveSettings.Angle), oMSApp.Point3dZero()));
                }

                // correct for rotation 
                double rotation = Dralelin.Properties.Settings.Default.userAngle * 0.0174532925199433;

                // absolute vs relative rotation
                if (Dralelin.Properties.Settings.Default.userRotation == "Relative")
                {
                    // when assigning this rotation i need to understand 
                    // this rotation as an increement of the alignment rotation
                    // in the projection point
                    Point3d projection = PeltelinSigns.AlignmentSelection.ElementsAsComplexString.ProjectPointOnPerpendicular2(Point, oMSApp.Matrix3dIdentity());
                    // Angle of the vector from Point to its perpendicular foot on the alignment;
                    // subtracting PI turns it into the direction from the alignment out to Point.
                    // Example: Point (0,-10) projecting to (0,0) gives atan2(10,0) = PI/2, so with
                    // a user angle of 0 the rotation becomes -PI/2, pointing from the alignment
                    // toward the point.
                    double alignmentRotation = Math.Atan2(projection.Y - Point.Y, projection.X - Point.X);
                    rotation = rotation + (alignmentRotation - Math.PI);
                }


                // User rotation comes after the active angle and before the move; in Absolute mode
                // it is just the user angle in radians, e.g. 30 degrees times 0.0174532925199433
                // is about 0.5236.
                backupCell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), rotation), oMSApp.Point3dZero()));

                if (oMSApp.ActiveModelReference.Is3D)
                {
                    element.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), rotation), oMSApp.Point3dZero()));
                }


                // Translation is last so the earlier rotations pivot on the cell's own origin; the
                // same transform moves the 3D copy so both sit at Point.
                Transform3d snapTransform = oMSApp.Transform3dFromPoint3d(ref Point);
                backupCell.Transform(snapTransform);
                if (oMSApp.ActiveModelReference.Is3D)
                {
                    element.Transform(snapTransform);
                    element.Redraw(DrawMode);
                }
                backupCell.Redraw(DrawMode);
                oMSApp.ActiveModelReference.PropagateAnnotationScale();
                // Only Normal mode writes to the model; the other drawing modes end after the
                // redraw above.
                if (DrawMode == MsdDrawingMode.Normal)
                {
                    // The cell is added before the item types are attached, and the final Rewrite
                    // stores the later changes such as the graphic group.
                    oMSApp.ActiveModelReference.AddElement(backupCell);

                    SignsItemTypeLibrary.AttachAssemblyItemType(backupCell, AlignmentUtility.CurrentAlignmentName);

                    // Every nested cell inside the assembly is tagged as a panel of the current
                    // assembly.
                    AttachPanelWithItemType(backupCell);

                    // A fresh graphic group number is the default; if a post already exists for
                    // this assembly, its group is used instead, so post and panels share a group.
                    var graphicGroup = ORDSignsApp.microstation.UpdateGraphicGroupNumber();

                    var postCellElement = PeltelinSigns.FindPostFromAssemblyName(PeltelinSigns.CurAssembly.Name);

                    if (null != postCellElement)
                    {
                        // The post found by name is fetched again from the model by its 64-bit id;
                        // it is kept for the connector line only if it is a cell, but its group is
                        // reused either way.
                        var post = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64(postCellElement.ElementId);
                        if (post.IsCellElement())
                        {
                            cell = post.AsCellElement();
                        }
                        graphicGroup = post.GraphicGroup;
                    }

                    // A combined assembly's post item is attached after the search for an
                    // existing post, so the cell does not find itself.
                    if (PeltelinSigns.CurAssembly.Combined)
                    {
                        var dpoint = new DPoint3d(Point.X, Point.Y, Point.Z);
                        // Station of the placement point on PeltelinSigns.m_al, empty when that
                        // alignment is null.
                        var sta = GetStation(PeltelinSigns.m_al, dpoint);
                        SignsItemTypeLibrary.AttachPostItemType(backupCell, sta, AlignmentUtility.CurrentAlignmentName);
                    }

                    backupCell.GraphicGroup = graphicGroup;
                    backupCell.Rewrite();

                    // Shared with the post placement methods, which read this cell's graphic group
                    // and connect to it.
                    ORDSignsApp.Assembly2ConnectCell = backupCell;

                    // The stood-up 3D copy is committed alongside the plan cell and joins the same
                    // graphic group.
                    if (oMSApp.ActiveModelReference.Is3D)
                    {
                        if (null != element)
                        {
                            oMSApp.ActiveModelReference.AddElement(element);
                            element.GraphicGroup = graphicGroup;
                            element.Redraw(MsdDrawingMode.Normal);
                            element.Rewrite();
                        }
                    }

                    if (cell != null)
                    {
                        // A connector from the new assembly to its existing post is drawn at once;
                        // fromLocate is false, so no locate command is started.
                        DrawConnectorLine(ORDSignsApp.Assembly2ConnectCell, cell, PeltelinSigns.CurAssembly.Name, false, graphicGroup);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the remaining steps are skipped.
                ORDSignsApp.LogEx(ex);
            }
        }

        /// <summary>
        /// Single-cell form of DrawSignPanelArray. It copies the template, scales it by the
        /// annotation scale and turns it by the active angle, then by the user angle in Absolute
        /// mode only. It then applies the view rotation and moves the cell to Point; Relative mode
        /// adds no alignment-based turn here. In Normal mode it commits the cell with an assembly
        /// item type whose alignment name is empty, reuses an existing post's graphic group when
        /// one is found, and records the cell for later connection.
        /// </summary>
        public static void DrawSignPanel(ref Point3d Point, View View, MsdDrawingMode DrawMode, Application oMSApp)
        {
            try
            {
                CellElement cell = AssemblyCell.Clone().AsCellElement();
                Matrix3d scale = oMSApp.Matrix3dFromScale(PeltelinSigns.GetAnnoScale);
                cell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(scale, oMSApp.Point3dZero()));
                cell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), oMSApp.ActiveSettings.Angle), oMSApp.Point3dZero()));

                if (Dralelin.Properties.Settings.Default.userRotation == "Absolute")
                {
                    double rotation;

                    // degrees to radians
                    rotation = Dralelin.Properties.Settings.Default.userAngle * 0.0174532925199433;

                    cell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), rotation), oMSApp.Point3dZero()));
                }

                // View rotation is applied after all plan rotations and before the move, so it
                // also pivots on the cell origin.
                Transform3d viewRotation = Transforms.ViewRotation(View);
                cell.Transform(viewRotation);
                Transform3d translation = oMSApp.Transform3dFromPoint3d(ref Point);
                cell.Transform(translation);
                cell.Redraw(DrawMode);
                if (DrawMode == MsdDrawingMode.Normal)
                {
                    oMSApp.ActiveModelReference.AddElement(cell);

                    SignsItemTypeLibrary.AttachAssemblyItemType(cell, "");

                    AttachPanelWithItemType(cell);

                    var graphicGroup = ORDSignsApp.microstation.UpdateGraphicGroupNumber();

                    var postCellElement = PeltelinSigns.FindPostFromAssemblyName(PeltelinSigns.CurAssembly.Name);

                    if (null != postCellElement)
                    {
                        var post = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64(postCellElement.ElementId);
                        // Unlike DrawSignPanelArray, the post is not kept, so no connector line is
                        // drawn from here; only its graphic group is reused.
                        graphicGroup = post.GraphicGroup;
                    }

                    // Combined assemblies also carry the post item type, with the station of Point
                    // on the alignment.
                    if (PeltelinSigns.CurAssembly.Combined)
                    {
                        var dpoint = new DPoint3d(Point.X, Point.Y, Point.Z);
                        var sta = GetStation(PeltelinSigns.m_al, dpoint);
                        SignsItemTypeLibrary.AttachPostItemType(cell, sta, AlignmentUtility.CurrentAlignmentName);
                    }

                    cell.GraphicGroup = graphicGroup;
                    cell.Rewrite();

                    ORDSignsApp.Assembly2ConnectCell = cell;
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }

        /// <summary>
        /// Projects Point perpendicularly onto each line and arc of the selected alignment. For
        /// each one it appends the distance, the foot point and a rotation angle to the three
        /// caller lists, and it returns the elements in the same order, so one index addresses all
        /// four. Other element kinds are skipped. DrawPostAlignment passes new lists and picks an
        /// entry with GetProjectionIndex; IsPost selects the angle convention of the rotation
        /// helpers.
        /// </summary>
        public static List<Element> GetProjectionElements(ref Point3d Point,
            ref List<Point3d> projections,
            ref List<double> projectionDistances,
            ref List<double> projectionAngles,
            bool IsPost)
        {
            var elements = new List<Element>();
            var oMSApp = ORDSignsApp.microstation;
            foreach (ChainableElement ce in PeltelinSigns.AlignmentSelection.Elements)
            {
                Element e = ce as Element;
                if (e.IsLineElement())
                {
                    try
                    {
                        var oLine = e.AsLineElement();
                        var startPoint = oLine.StartPoint;
                        var endPoint = oLine.EndPoint;
                        // A plain line between the element's endpoints is used for both projection
                        // and angle.
                        var nLine = oMSApp.CreateLineElement2(null, startPoint, endPoint);
                        var proj = nLine.ProjectPointOnPerpendicular2(Point, oMSApp.Matrix3dIdentity());
                        var distToProj = Math.Abs(ORDSignsApp.microstation.Point3dDistance(Point, proj));
                        projectionDistances.Add(distToProj);
                        projections.Add(proj);
                        // Lines use the side-aware angle from RotationAngleFromLine; arcs below
                        // use the direction from foot point to Point instead.
                        projectionAngles.Add(RotationAngleFromLine(nLine, proj, Point, oMSApp, IsPost));
                        elements.Add(e);
                    }
                    catch (Exception ex)
                    {
                        // A failing element is logged and the loop moves on to the next element.
                        ORDSignsApp.LogEx(ex);
                    }
                }
                else if (e.IsArcElement())
                {
                    try
                    {
                        var arc = e.AsArcElement();
                        var proj = arc.ProjectPointOnPerpendicular2(Point, oMSApp.Matrix3dIdentity());
                        var distToProj = Math.Abs(ORDSignsApp.microstation.Point3dDistance(Point, proj));
                        projectionDistances.Add(distToProj);
                        projections.Add(proj);
                        projectionAngles.Add(RotationFromProjectionsAndPoint(proj, Point, IsPost));
                        elements.Add(e);
                    }
                    catch (Exception ex)
                    {
                        ORDSignsApp.LogEx(ex);
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// Returns the index of the smallest distance; the strict comparison keeps the first of
        /// equal values, e.g. [5, 2, 2] gives 1. An empty list, or one whose values are all at
        /// least 1e9, gives 0.
        /// </summary>
        public static int GetProjectionIndex(List<double> projectionDistances)
        {
            var min = 1e9;
            var index = 0;
            var i = 0;
            foreach (var dist in projectionDistances)
            {
                if (min > dist)
                {
                    min = dist;
                    index = i;
                }
                i += 1;
            }
            return index;
        }

        /// <summary>
        /// Stores PeltelinSigns.m_alignmentElementID, cast to int, as a long at offset 0 of a
        /// DataBlock; the true flag copies the value into the block. The block is then attached to
        /// the cell as user attribute data under PeltelinSigns.AttributeId.
        /// </summary>
        static void SetAlignmentID(CellElement cell)
        {
            var block = Utilities.ComApp.CreateObjectInMicroStation("MicroStationDGN.DataBlock") as DataBlock;
            block.Offset = 0;
            var attachmentID = (int)PeltelinSigns.m_alignmentElementID;
            block.CopyLong(ref attachmentID, true);
            cell.AddUserAttributeData(PeltelinSigns.AttributeId, block);
        }

        /// <summary>
        /// Builds a line from the cursor point to its foot on the alignment, on the level named by
        /// userLabelJigLayer, for the dynamics preview.
        /// </summary>
        public static LineElement GetJigLine(Application oMSApp, Point3d projectionPoint, Point3d point)
        {
            LineElement lineElement = oMSApp.CreateLineElement2(null, point, projectionPoint);
            lineElement.Level = DrawingLevels.LevelFromName(Dralelin.Properties.Settings.Default.userLabelJigLayer);
            return lineElement;
        }

        /// <summary>
        /// Builds the post label text node, turns it with the view rotation, moves it to point and
        /// gives it the jig level's element color; the node's level is not changed here.
        /// </summary>
        static TextNodeElement GetJiglabel(Point3d point, View view)
        {
            TextNodeElement node = new DrawSignPostLabel().TextNodeElement;
            Transform3d viewRotation = Transforms.ViewRotation(view);
            node.Transform(viewRotation);
            Transform3d translation = ORDSignsApp.microstation.Transform3dFromPoint3d(ref point);
            node.Transform(translation);
            Level level = DrawingLevels.LevelFromName(Dralelin.Properties.Settings.Default.userLabelJigLayer);
            node.Color = level.ElementColor;
            return node;        
        }

        /// <summary>
        /// Places a post oriented to the selected alignment. It returns quietly unless an assembly
        /// with a post is current and a post cell library is set. The cached post cell goes on the
        /// level mapped from the post's state and is turned by the active angle. It is then turned
        /// by the user angle less PI/2, plus the nearest element's angle in Relative mode, and
        /// moved to Point. Dynamics modes also show a jig line and a label; Normal mode commits the
        /// post and links it to the alignment and to the last placed assembly.
        /// </summary>
        public static void DrawPostAlignment(ref Point3d Point, View View, MsdDrawingMode DrawMode, Application oMSApp)
        {
            try
            {
                if (PeltelinSigns.CurAssembly == null)
                    return;
                if (PeltelinSigns.CurAssembly.Post == null)
                    return;
                if (string.IsNullOrWhiteSpace(Dralelin.Properties.Settings.Default.userPostBlockLib))
                    return;

                var cell = CellCache.GetCellElement(PeltelinSigns.CurAssembly.Post);

                // A layer lookup failure only logs; the post is still drawn on the cell's current
                // level.
                try
                {
                    var signPost = PeltelinSigns.CurAssembly.Post;
                    var layerName = ORDSignsApp.appSettings.GetStateLayer(signPost.State);
                    cell.Level = ORDSignsApp.microstation.ActiveDesignFile.Levels.Find(layerName);
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }

                cell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), oMSApp.ActiveSettings.Angle), oMSApp.Point3dZero()));
                var projections = new List<Point3d>();
                var projection_distances = new List<double>();
                var projection_angles = new List<double>();
                if (GetProjectionElements(ref Point,
                    ref projections,
                    ref projection_distances,
                    ref projection_angles,
                    false).Count == 0)
                    ORDSignsApp.Log("Unexpected error.");
                var index = GetProjectionIndex(projection_distances);
                // Degrees to radians, less a quarter turn. Example: a user angle of 90 gives 90 *
                // 0.0174532925199433 - PI/2 = 0, so in Absolute mode the post keeps only the
                // active angle.
                double angle = Dralelin.Properties.Settings.Default.userAngle * 0.0174532925199433 - Math.PI / 2;
                if (Dralelin.Properties.Settings.Default.userRotation == "Relative")
                {
                    // Relative mode adds the angle of the element with the nearest foot point,
                    // computed with IsPost false.
                    angle = angle + projection_angles[index];
                }
                cell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), angle), oMSApp.Point3dZero()));
                Transform3d translation = oMSApp.Transform3dFromPoint3d(ref Point);
                cell.Transform(translation);

                DPoint3d dpoint = new DPoint3d(Point.X, Point.Y, Point.Z);
                // Station is computed in every mode because the dynamics label shows it and Normal
                // mode stores it on the item type.
                var sta = GetStation(PeltelinSigns.m_al, dpoint);

                cell.Redraw(DrawMode);
                if (DrawMode != MsdDrawingMode.Normal)
                {                    
                    GetJigLine(oMSApp, projections[index], Point).Redraw(DrawMode);
                    // The post's pay name, state and station are stored on PeltelinSigns just
                    // before the label node is built.
                    PeltelinSigns.PostLabelPayItem = PeltelinSigns.CurAssembly.Post.PayName;
                    PeltelinSigns.PostLabelState = PeltelinSigns.CurAssembly.Post.State;
                    PeltelinSigns.PostLabelStation = sta;
                    GetJiglabel(Point, View).Redraw(DrawMode);
                }
                if (DrawMode == MsdDrawingMode.Normal)
                {
                    oMSApp.ActiveModelReference.AddElement(cell);
                    SignsItemTypeLibrary.AttachPostItemType(cell, sta, AlignmentUtility.CurrentAlignmentName);

                    // The post joins the last placed assembly's graphic group when there is one,
                    // else a new group number.
                    var graphicGroup = ORDSignsApp.microstation.UpdateGraphicGroupNumber();
                    if (ORDSignsApp.Assembly2ConnectCell != null)
                    {
                        graphicGroup = ORDSignsApp.Assembly2ConnectCell.GraphicGroup;
                    }

                    cell.GraphicGroup = graphicGroup;

                    // The alignment id is attached before Rewrite, so the rewrite writes it along
                    // with the group.
                    SetAlignmentID(cell);
                    cell.Rewrite();

                    // A connector is drawn only when the setting asks for it and an assembly has
                    // been placed.
                    if (Dralelin.Properties.Settings.Default.userConnectOnPlace && ORDSignsApp.Assembly2ConnectCell != null)
                    {
                        DrawConnectorLine(ORDSignsApp.Assembly2ConnectCell, cell, PeltelinSigns.CurAssembly.Name, false, graphicGroup);
                    }
                    PeltelinSigns.IsPlacementCmd = false;
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }

        /// <summary>
        /// Places a post without reference to an alignment. The post cell is created from the post
        /// block library by block name and placed on the state level. It is turned by the active
        /// angle, by the user angle in Absolute mode only and by the view rotation, then moved to
        /// Point. A userRotation other than Absolute or Relative throws and is caught and logged,
        /// so nothing is drawn. In Normal mode the post is committed with empty station and
        /// alignment item values and shares the last assembly's graphic group.
        /// </summary>
        public static void DrawSignPosts(ref Point3d Point, View View, MsdDrawingMode DrawMode, Application oMSApp)
        {
            try
            {
                if (PeltelinSigns.CurAssembly == null)
                    return;
                if (PeltelinSigns.CurAssembly.Post == null)
                    return;
                if (string.IsNullOrWhiteSpace(Dralelin.Properties.Settings.Default.userPostBlockLib))
                    return;


                var post = PeltelinSigns.CurAssembly.Post;
                oMSApp.AttachCellLibrary(Dralelin.Properties.Settings.Default.userPostBlockLib, MsdConversionMode.NoOverwrite);
                // Created at the origin so the rotations below pivot on the cell before the move
                // to Point.
                CellElement cell = oMSApp.CreateCellElement3(PeltelinSigns.CurAssembly.Post.BlockName, oMSApp.Point3dZero(), true);
                try
                {
                    var signPost = PeltelinSigns.CurAssembly.Post;
                    var layerName = ORDSignsApp.appSettings.GetStateLayer(signPost.State);
                    cell.Level = ORDSignsApp.microstation.ActiveDesignFile.Levels.Find(layerName);
                }
                catch (Exception ex)
                {
                    ORDSignsApp.LogEx(ex);
                }
                cell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), oMSApp.ActiveSettings.Angle), oMSApp.Point3dZero()));

                if (Dralelin.Properties.Settings.Default.userRotation == "Absolute")
                {
                    var sign_angle = Dralelin.Properties.Settings.Default.userAngle * 0.0174532925199433;
                    cell.Transform(oMSApp.Transform3dFromMatrix3dAndFixedPoint3d(oMSApp.Matrix3dFromVectorAndRotationAngle(oMSApp.Point3dFromXYZ(0.0, 0.0, 1.0), sign_angle), oMSApp.Point3dZero()));
                }
                else if (Dralelin.Properties.Settings.Default.userRotation == "Relative")
                {

                }
                else
                {
                    throw new Exception("Invalid userRotation value");
                }

                Transform3d viewRotation = Transforms.ViewRotation(View);
                cell.Transform(viewRotation);
                Transform3d translation = oMSApp.Transform3dFromPoint3d(ref Point);
                cell.Transform(translation);

                cell.Redraw(DrawMode);
                if (DrawMode == MsdDrawingMode.Normal)
                {
                    oMSApp.ActiveModelReference.AddElement(cell);
                    SignsItemTypeLibrary.AttachPostItemType(cell, "", "");

                    var graphicGroup = ORDSignsApp.microstation.UpdateGraphicGroupNumber();
                    if (ORDSignsApp.Assembly2ConnectCell != null)
                    {
                        graphicGroup = ORDSignsApp.Assembly2ConnectCell.GraphicGroup;
                    }

                    cell.GraphicGroup = graphicGroup;

                    cell.Rewrite();
                    if (Dralelin.Properties.Settings.Default.userConnectOnPlace)
                    {
                        DrawConnectorLine(ORDSignsApp.Assembly2ConnectCell, cell, PeltelinSigns.CurAssembly.Name, false, graphicGroup);
                    }
                    PeltelinSigns.IsPlacementCmd = false;
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }

        /// <summary>
        /// Angle for a point beside a straight alignment element. With theta the line's direction,
        /// non-post uses PI/2 - theta and post uses -theta - PI. A negative XY cross product of (p
        /// - Point) and (p - EndPoint) means Point lies on the other side and adds PI; the result
        /// is negated. Example, non-post, line along +X, p (5,0), end (10,0): Point (5,-10) gives
        /// cross 50, so -PI/2; Point (5,10) gives cross -50, so -3PI/2, the opposite facing. Errors
        /// are logged and return 0.
        /// </summary>
        static double RotationAngleFromLine(LineElement oLine, Point3d p, Point3d Point, Application oMSApp, bool isPost)
        {
            try
            {
                var rotation = Math.Atan2(oLine.EndPoint.Y - oLine.StartPoint.Y, oLine.EndPoint.X - oLine.StartPoint.X);
                if (isPost)
                { rotation = (0 - rotation) - Math.PI; }
                else
                { rotation = (Math.PI / 2) - rotation; }

                var v1 = oMSApp.Point3dSubtract(p, Point);
                var v2 = oMSApp.Point3dSubtract(p, oLine.EndPoint);

                if (oMSApp.Point3dCrossProductXY(v1, v2) < 0)
                {
                    rotation = rotation + Math.PI;
                }

                return -1 * rotation;
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            return 0;
        }

        /// <summary>
        /// Angle of the direction from the foot point p to Point, less a quarter turn for posts.
        /// Example: p (0,0) and Point (0,-10) give atan2(-10,0) = -PI/2, or -PI for a post. Errors
        /// are logged and return 0.
        /// </summary>
        static double RotationFromProjectionsAndPoint(Point3d p, Point3d Point, bool isPost)
        {
            try
            {
                var oLine = ORDSignsApp.microstation.CreateLineElement2(null, p, Point);
                var rotation = Math.Atan2(oLine.EndPoint.Y - oLine.StartPoint.Y, oLine.EndPoint.X - oLine.StartPoint.X);
                if (isPost)
                { rotation = rotation - Math.PI / 2; }

                var v1 = ORDSignsApp.microstation.Point3dSubtract(p, Point);
                var v2 = ORDSignsApp.microstation.Point3dSubtract(p, oLine.EndPoint);

                if (ORDSignsApp.microstation.Point3dCrossProductXY(v1, v2) < 0)
                {
                    rotation = rotation + Math.PI;
                }

                return rotation;
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            return 0;
        }

        /// <summary>
        /// Copies the arc's start coordinates into an interop Point3d.
        /// </summary>
        static Point3d GetSPFromArc(CircularArc carc, Application oMSApp)
        {
            var p = carc.StartPoint;
            return oMSApp.Point3dFromXYZ(p.Coordinates.X, p.Coordinates.Y, p.Coordinates.Z);
        }

        /// <summary>
        /// Copies the arc's end coordinates into an interop Point3d.
        /// </summary>
        static Point3d GetEPFromArc(CircularArc carc, Application oMSApp)
        {
            var p = carc.EndPoint;
            return oMSApp.Point3dFromXYZ(p.Coordinates.X, p.Coordinates.Y, p.Coordinates.Z);
        }

        /// <summary>
        /// Point halfway along the arc's length with zero offset, e.g. 20 along an arc of length
        /// 40.
        /// </summary>
        static Point3d GetMidPtFromArc(CircularArc carc, Application oMSApp)
        {
            var p = carc.GetPointAtDistanceOffset(0.5 * carc.Length, 0);
            return oMSApp.Point3dFromXYZ(p.Coordinates.X, p.Coordinates.Y, p.Coordinates.Z);
        }

        /// <summary>
        /// Converts a point from units of resolution to master units of the active model by
        /// removing the global origin and dividing by UorPerMaster. Example: with UorPerMaster
        /// 10000 and a zero origin, X 25000 becomes 2.5.
        /// </summary>
        public static DPoint3d FromUor(this DPoint3d p)
        {
            DgnModelRef dgnModelRef = Session.Instance.GetActiveDgnModel();
            ModelInfo modelInfo = dgnModelRef.GetModelInfo();

            double UorPerMaster = modelInfo.UorPerMaster;
            DPoint3d globalOrigin = modelInfo.GlobalOrigin;

            return new DPoint3d((p.X - globalOrigin.X) / UorPerMaster, (p.Y - globalOrigin.Y) / UorPerMaster, (p.Z - globalOrigin.Z) / UorPerMaster);
        }
        /// <summary>
        /// Example: with a factor of 0.3048, 100 master units give 30.48 meters.
        /// </summary>
        public static double ConvertMasterToMeter(double masterUnits)
        {
            //
            // DGN files are expected to be based on meters, but other master
            // units are possible; the design file's world settings are used,
            // which should be consistent along the design file.

            return masterUnits * m_defaultUnitsToMeters;
        }
        /// <summary>
        /// Inverse of ConvertMasterToMeter: with a factor of 0.3048, 30.48 meters give 100 master
        /// units.
        /// </summary>
        public static double ConvertMeterToMaster(double meters)
        {
            return meters / m_defaultUnitsToMeters;
        }
        /// <summary>
        /// Reverse of FromUor: scales by UorPerMaster, then adds the global origin, so 2.5 becomes
        /// 25000 with 10000 UOR per master unit and a zero origin.
        /// </summary>
        public static DPoint3d ToUor(this DPoint3d p)
        {
            ModelInfo modelInfo = Session.Instance.GetActiveDgnModel().GetModelInfo();

            double UorPerMaster = modelInfo.UorPerMaster;
            DPoint3d globalOrigin = modelInfo.GlobalOrigin;

            return new DPoint3d(p.X * UorPerMaster + globalOrigin.X, p.Y * UorPerMaster + globalOrigin.Y, p.Z * UorPerMaster + globalOrigin.Z);
        }
        /// <summary>
        /// Returns the station string for point on the alignment, or an empty string when no
        /// alignment is given. Each axis is converted from master units to meters before projection
        /// onto the alignment's linear geometry with a 0.0001 tolerance; GetStationFromPoint builds
        /// the string from the projected point.
        /// </summary>
        public static string GetStation(Alignment alignment, DPoint3d point)
        {
            if (alignment == null)
            {
                return string.Empty;
            }
            DPoint3d pointInMeters = new DPoint3d(ConvertMasterToMeter(point.X), ConvertMasterToMeter(point.Y), ConvertMasterToMeter(point.Z));
            LinearPoint pSelect = alignment.LinearGeometry.ProjectPointOnPerpendicular(pointInMeters, 0.0001);
            return GetStationFromPoint(alignment, pSelect);
        }

        /// <summary>
        /// Decimal count implied by the trimmed userStationPrecision text: one character gives 0,
        /// otherwise length minus 2, so "0.000" gives 3.
        /// </summary>
        static int stationprecision
        {
            get
            {
                var d = Dralelin.Properties.Settings.Default.userStationPrecision.Trim();

                if (d.Length == 1)
                    return 0;
                return d.Length - 2;
            }
        }

        /// <summary>
        /// Reads a string from the first data block stored under PeltelinSigns.AttributeId, with
        /// the false flag copying out of the block; it returns an empty string when the cell has no
        /// such data.
        /// </summary>
        static string GetLocation(CellElement cell)
        {
            var rv = "";

            DataBlock[] block = cell.GetUserAttributeData(PeltelinSigns.AttributeId);
            if (block != null)
            {
                block[0].CopyString(ref rv, false);
            }

            return rv;
        }

        /// <summary>
        /// Logs the access string of each property the enumerator yields, numbered from 0.
        /// </summary>
        static void LogPropertyNames(IDgnECInstance ecInstance)
        {
            var enumerator = ecInstance.GetEnumerator(true, true);
            var index = 0;

            while (enumerator.MoveNext())
            {
                ORDSignsApp.Log($"property[{index}] = {enumerator.Current.AccessString}");

                index += 1;
            }
        }

        /// <summary>
        /// Sets a string property and writes the instance at once; a missing property is ignored,
        /// and each call writes separately.
        /// </summary>
        static void SetPropertyValue(IDgnECInstance ecInstance, string name, string value)
        {
            var property = ecInstance.GetPropertyValue(name);

            if (property != null)
            {
                property.StringValue = value;
                ecInstance.WriteChanges();
            }
        }

        /// <summary>
        /// Walks the sub-elements of the assembly, with Reset placing the enumerator before the
        /// first; each nested cell is tagged as a panel of the current assembly, and other elements
        /// are ignored.
        /// </summary>
        private static void AttachPanelWithItemType(CellElement assemblyCell)
        {
            var belements = assemblyCell.GetSubElements();
            belements.Reset();
            while (belements.MoveNext())
            {
                Element e = belements.Current;
                if (e.IsCellElement())
                {
                    new PanelItemType(e).Attach(PeltelinSigns.CurAssembly.Name);
                }
            }
        }

        /// <summary>
        /// Draws a line between the outlines of an assembly cell and a post cell. Each outline is
        /// the rectangle of the cell's range corners, turned about the range midpoint by the cell's
        /// XY rotation, plus a quarter turn for the assembly; rotations within 1e-5 are ignored.
        /// The connector runs between the points where the midpoint-to-midpoint line first meets
        /// each outline, falling back to the midpoints. It is committed on the connector level with
        /// an item type naming both cells and the given graphic group; fromLocate restarts the
        /// DrawConnector locate command.
        /// </summary>
        public static void DrawConnectorLine(CellElement assemblyCellElement, CellElement postCellElement, string assemblyName, bool fromLocate, int graphicGroup)
        {
            try
            {
                List<Point3d> shape_vertices = new List<Point3d>();
                shape_vertices.Add(assemblyCellElement.Range.Low); // low low
                Point3d temp = assemblyCellElement.Range.Low;
                temp.Y = assemblyCellElement.Range.High.Y;
                shape_vertices.Add(temp); // low high
                shape_vertices.Add(assemblyCellElement.Range.High); // high high
                temp = assemblyCellElement.Range.Low;
                temp.X = assemblyCellElement.Range.High.X;
                shape_vertices.Add(temp); // high low
                shape_vertices.Add(assemblyCellElement.Range.Low); // close

                ShapeElement assemblyOutline = ORDSignsApp.microstation.CreateShapeElement1(null, shape_vertices.ToArray(), MsdFillMode.NotFilled);

                LineElement le = ORDSignsApp.microstation.CreateLineElement2(null, assemblyCellElement.Range.Low, assemblyCellElement.Range.High);
                Point3d midPoint1 = le.PointAtDistance(0.5 * le.Length);
                double rot = 0;
                ORDSignsApp.microstation.Matrix3dIsXYRotation(assemblyCellElement.Rotation, ref rot);
                if (Math.Abs(rot) > 1e-05)
                    assemblyOutline.Transform(ORDSignsApp.microstation.Transform3dFromMatrix3dAndFixedPoint3d(ORDSignsApp.microstation.Matrix3dFromVectorAndRotationAngle(ORDSignsApp.microstation.Point3dFromXYZ(0.0, 0.0, 1.0), rot + Math.PI / 2), midPoint1));

                shape_vertices.Clear();
                shape_vertices.Add(postCellElement.Range.Low); // low low
                temp = postCellElement.Range.Low;
                temp.Y = postCellElement.Range.High.Y;
                shape_vertices.Add(temp); // low high
                shape_vertices.Add(postCellElement.Range.High); // high high
                temp = postCellElement.Range.Low;
                temp.X = postCellElement.Range.High.X;
                shape_vertices.Add(temp); // high low
                shape_vertices.Add(postCellElement.Range.Low); // close

                ShapeElement postOutline = ORDSignsApp.microstation.CreateShapeElement1(null, shape_vertices.ToArray(), MsdFillMode.NotFilled);

                le = ORDSignsApp.microstation.CreateLineElement2(null, postCellElement.Range.Low, postCellElement.Range.High);
                Point3d midPoint2 = le.PointAtDistance(0.5 * le.Length);
                rot = 0;
                ORDSignsApp.microstation.Matrix3dIsXYRotation(postCellElement.Rotation, ref rot);
                if (Math.Abs(rot) > 1e-05)
                    postOutline.Transform(ORDSignsApp.microstation.Transform3dFromMatrix3dAndFixedPoint3d(ORDSignsApp.microstation.Matrix3dFromVectorAndRotationAngle(ORDSignsApp.microstation.Point3dFromXYZ(0.0, 0.0, 1.0), rot), midPoint2));

                LineElement centerLine = ORDSignsApp.microstation.CreateLineElement2(null, midPoint1, midPoint2);
                temp = midPoint1;

                // The first intersection with the assembly outline becomes the start; with none,
                // the start stays at the assembly midpoint.
                Point3d[] p = centerLine.GetIntersectionPoints(assemblyOutline, ORDSignsApp.microstation.Matrix3dIdentity());
                if (p.Count() > 0)
                {
                    temp = p[0];
                }
                Point3d point = midPoint2;

                p = centerLine.GetIntersectionPoints(postOutline, ORDSignsApp.microstation.Matrix3dIdentity());
                if (p.Count() > 0)
                {
                    point = p[0];
                }

                LineElement connector = ORDSignsApp.microstation.CreateLineElement2(null, temp, point);
                connector.Level = DrawingLevels.LevelFromName(Dralelin.Properties.Settings.Default.userConnectorLayer);
                connector.Redraw(MsdDrawingMode.Normal);
                ORDSignsApp.microstation.ActiveModelReference.AddElement(connector);

                // The item type is attached after AddElement and records the assembly name and
                // both cells' instance ids.
                SignsItemTypeLibrary.AttachConnectorItemType(connector, assemblyName,
                    ElementUtility.GetElementInstanceId(assemblyCellElement),
                    ElementUtility.GetElementInstanceId(postCellElement));

                connector.GraphicGroup = graphicGroup;
                connector.Rewrite();

                if (fromLocate)
                {
                    ORDSignsApp.microstation.CommandState.StartLocate(new DrawConnector());
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }
    }
}
