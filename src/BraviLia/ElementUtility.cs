/*
 * Supports a MicroStation add-in that manages sign assemblies, posts, panel and post labels, label
 * shapes and connector lines. It looks elements up by id in the active model and then in its
 * attachments, copies and regroups them, rewrites station text, and draws temporary dynamics. Two
 * APIs are bridged by the 64-bit element id, so a DgnPlatformNET element is edited through its COM
 * counterpart, which works only once a model lookup can resolve that id. Elements are referenced
 * by an instance id: the bare id for the active model, and "file:model:logical:id" for an
 * attachment. Related elements are tied together by item-type properties holding ids (label Id,
 * shape LabelId, connector SourceItemId and TargetItemId), and the Find methods follow those links
 * from any member back to its assembly, which FindAssemblyElementsForElement then collects or
 * copies along with everything linked to it.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using System;
using System.Collections.Generic;
using System.Linq;


namespace BraviLia
{
    public static class ElementUtility
    {
    
        /// <summary>
        /// Copies the element into the active model, moves it by the transform and stamps the
        /// graphic group. Any exception is logged and swallowed, so the caller gets whatever
        /// newElement held at that point: null when the copy itself failed, otherwise a copy that
        /// may be only partly set up.
        /// </summary>
        public static Element CopyElement(Element element, TransformInfo transform, uint graphicGroupNumber)
        {
            Element newElement = null;
            try
            {
                using (var copyContext = new ElementCopyContext(ORDSignsApp.GetActiveDgnModel()))
                {
                    // With writing off, DoCopy only builds the copy, and the transform is applied
                    // before AddToModel so the element is added already in its new place.
                    copyContext.WriteElements = false;
                    copyContext.PreserveElementIds = true;
                    newElement = copyContext.DoCopy(element);
                    newElement.ApplyTransform(transform);
                    newElement.AddToModel();
                    // Must follow AddToModel, because SetGraphicGroupNumber finds the element
                    // through the COM API by its element id and rewrites it there.
                    SetGraphicGroupNumber(newElement, graphicGroupNumber);
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            return newElement;
        }

        /// <summary>
        /// Takes the midpoint of the element's COM range in X and Y; Z keeps the default of the new
        /// point. Each end is halved before adding, e.g. High.X 300 and Low.X 100 give 150 + 50 =
        /// 200.
        /// </summary>
        public static Bentley.Interop.MicroStationDGN.Point3d GetCentroid(long id)
        {
            Bentley.Interop.MicroStationDGN.Point3d p3d = new Bentley.Interop.MicroStationDGN.Point3d();
            Bentley.Interop.MicroStationDGN.Element elem = GetElementByID64(id);
            p3d.X = (elem.Range.High.X / 2) + (elem.Range.Low.X / 2);
            p3d.Y = (elem.Range.High.Y / 2) + (elem.Range.Low.Y / 2);
            return p3d;
        }

        /// <summary>
        /// The middle of the range spanned by the elements themselves (not their origins: a label
        /// shape cell's origin is at zero), in UOR; zero for an empty list. The elements may be
        /// unwritten clones, so only their own data is read.
        /// </summary>
        public static Bentley.GeometryNET.DPoint3d FindCenterOfElements(List<Element> elements)
        {
            // Both corners start at the origin, and only an empty list keeps them, giving a centre
            // of zero; the first element's range replaces them outright rather than being merged
            // with zero.
            Bentley.GeometryNET.DPoint3d low = new Bentley.GeometryNET.DPoint3d(0, 0, 0);
            Bentley.GeometryNET.DPoint3d high = low;
            for (int i = 0; i < elements.Count; i++)
            {
                (elements[i] as DisplayableElement).CalcElementRange(out Bentley.GeometryNET.DRange3d range);
                // Later ranges widen the box axis by axis, e.g. ranges (0,0,0)-(10,4,0) and
                // (6,2,0)-(20,8,0) give low (0,0,0), high (20,8,0) and a centre of (10,4,0). Each
                // entry is cast to DisplayableElement before its range is read.
                low = i == 0 ? range.Low : new Bentley.GeometryNET.DPoint3d(Math.Min(low.X, range.Low.X), Math.Min(low.Y, range.Low.Y), Math.Min(low.Z, range.Low.Z));
                high = i == 0 ? range.High : new Bentley.GeometryNET.DPoint3d(Math.Max(high.X, range.High.X), Math.Max(high.Y, range.High.Y), Math.Max(high.Z, range.High.Z));
            }
            return new Bentley.GeometryNET.DPoint3d((low.X + high.X) / 2, (low.Y + high.Y) / 2, (low.Z + high.Z) / 2);
        }

        /// <summary>
        /// Searches the active model and then its attachments; an id found nowhere yields 0, so 0
        /// cannot tell a missing element from one whose group is 0.
        /// </summary>
        public static uint GetGraphicGroupNumber(long id)
        {
            Element dgnElement = FindElementById(id);
            if (dgnElement == null)
            {
                return 0;
            }
            return GetGraphicGroupNumber(dgnElement);
        }

        /// <summary>
        /// Reads the group through ElementPropertiesGetter straight from the element, with no model
        /// lookup.
        /// </summary>
        public static uint GetGraphicGroupNumber(Element element)
        {
            ElementPropertiesGetter peg = new ElementPropertiesGetter(element);
            return peg.GraphicGroup;
        }

        /// <summary>
        /// The element must already carry an id that GetElementByID64 can resolve in the active
        /// model or an attachment; the uint is cast to the COM int property and the change is
        /// stored with Rewrite.
        /// </summary>
        public static void SetGraphicGroupNumber(Element element, uint graphicGroupNumber)
        {
            Bentley.Interop.MicroStationDGN.Element elem = GetElementByID64((long)element.ElementId);
            elem.GraphicGroup = (int)graphicGroupNumber;
            elem.Rewrite();
        }

        /// <summary>
        /// Renames cell elements only; any other element is left untouched. The lookup uses the
        /// active model reference alone.
        /// </summary>
        public static void ChangeCellName(Element element, string name)
        {
            Bentley.Interop.MicroStationDGN.Element e = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.GetElementByID64((long)element.ElementId);
            if (e.IsCellElement())
            {
                Bentley.Interop.MicroStationDGN.CellElement ce = e.AsCellElement();
                ce.Name = name;
                ce.Rewrite();
            }
        }

        /// <summary>
        /// Replaces the station line of a post label with the given station
        /// </summary>
        /// <param name="postLabelElement"></param>
        /// <param name="station"></param>
        public static void UpdatePostLabelStation(Element postLabelElement, string station)
        {
            // A null or empty station becomes "STA. N/A"; otherwise e.g. "12+50" becomes "STA.
            // 12+50".
            string newStationLabel = $"STA. {(string.IsNullOrEmpty(station) ? "N/A" : station)}";
            if (postLabelElement is TextNodeElement)
            {
                Bentley.Interop.MicroStationDGN.TextNodeElement tne = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)postLabelElement.ElementId).AsTextNodeElement();
                // COM text lines are numbered from 1. Every line containing "+" is taken for a
                // station line and replaced, and each replacement is redrawn and rewritten at
                // once.
                for (int i = 1; i <= tne.TextLinesCount; i++)
                {
                    if (tne.TextLine[i].Contains("+"))
                    {
                        tne.TextLine[i] = newStationLabel;
                        tne.Redraw(Bentley.Interop.MicroStationDGN.MsdDrawingMode.msdDrawingModeNormal);
                        tne.Rewrite();
                    }
                }
            } else if (postLabelElement is TextElement)
            {
                // A plain text element has a single text, replaced only when it contains "+".
                Bentley.Interop.MicroStationDGN.TextElement tne = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)postLabelElement.ElementId).AsTextElement();
                if (tne.Text.Contains("+"))
                {
                    tne.Text = newStationLabel;
                    tne.Redraw(Bentley.Interop.MicroStationDGN.MsdDrawingMode.msdDrawingModeNormal);
                    tne.Rewrite();
                }
            }
        }

        /// <summary>
        /// Searches the active model first, then each attachment in order; the first model holding
        /// the id wins, so an id present in two attachments resolves to the earlier one. Returns
        /// null when no model holds it.
        /// </summary>
        internal static Element FindElement(Bentley.Interop.MicroStationDGN.Element element)
        {
            Int64 elementId = element.ID64;

            Bentley.DgnPlatformNET.ElementId id = new Bentley.DgnPlatformNET.ElementId(ref elementId);
           
            Element dgnElement = ORDSignsApp.GetActiveDgnModel().FindElementById(id);
            if (dgnElement != null)
            {
                return dgnElement;
            }
            else if (dgnElement == null)
            {
                foreach (DgnAttachment attachment in ORDSignsApp.GetActiveDgnModel().GetDgnAttachments())
                {
                    dgnElement = attachment.GetDgnModel().FindElementById(id);
                    if (dgnElement != null)
                    {
                        return dgnElement;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same search order as FindElement, but returns the name reported by GetFileName for the
        /// file holding the id, or an empty string when no model holds it.
        /// </summary>
        internal static string GetFileNameForElement(Bentley.Interop.MicroStationDGN.Element element)
        {
            Int64 elementId = element.ID64;

            Bentley.DgnPlatformNET.ElementId id = new Bentley.DgnPlatformNET.ElementId(ref elementId);

            if (ORDSignsApp.GetActiveDgnModel().FindElementById(id) != null)
            {
                return ORDSignsApp.GetActiveDgnModel().GetDgnFile().GetFileName();
            }
            else
            {
                foreach (DgnAttachment attachment in ORDSignsApp.GetActiveDgnModel().GetDgnAttachments())
                {
                    if (attachment.GetDgnModel().FindElementById(id) != null)
                    {
                        return attachment.GetDgnFile().GetFileName();
                    }
                }
            }
            return string.Empty;
        }

        public static Bentley.Interop.MicroStationDGN.Element GetElementByID64(long id)
        {
            // Id 0 returns null without any lookup.
            if (id == 0)
            {
                return null;
            }

            Bentley.DgnPlatformNET.ElementId fixId = new Bentley.DgnPlatformNET.ElementId(ref id);

            Bentley.Interop.MicroStationDGN.Element element = null;
            // The active model reference is tried first; only when that lookup throws are the
            // attachments tried. A failure in one attachment is ignored, the first non-null result
            // stops the loop, and null is returned when every attempt fails.
            try
            {
                element = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.GetElementByID64((long)fixId);
            }
            catch
            {
                foreach (Bentley.Interop.MicroStationDGN.Attachment attachment in Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.Attachments)
                {
                    try
                    {
                        element = attachment.GetElementByID64((long)fixId);
                        if (element != null)
                        {
                            break;
                        }
                    }
                    catch
                    {

                    }
                }
            }
            return element;
        }

        /// <summary>
        /// DgnPlatformNET counterpart of GetElementByID64: active model first, then attachments in
        /// order, stopping at the first hit; null when no model has the id.
        /// </summary>
        public static Element FindElementById(long id)
        {
            Element element = null;
            ElementId elementId = new ElementId(ref id);
            element = ORDSignsApp.GetActiveDgnModel().FindElementById(elementId);
            if (element == null)
            {
                foreach (DgnAttachment attachment in ORDSignsApp.GetActiveDgnModel().GetDgnAttachments())
                {
                    element = attachment.GetDgnModel().FindElementById(elementId);
                    if (element != null)
                    {
                        break;
                    }
                }
            }
            return element;
        }

        /// <summary>
        /// Logs one line for every item type the element satisfies, so an element valid as several
        /// types logs several lines and one valid as none logs nothing.
        /// </summary>
        public static void DebugItemTypeIsValid(Element element)
        {
            AssemblyItemType assemblyItemType = new AssemblyItemType(element);
            if (assemblyItemType.IsValid)
            {
                ORDSignsApp.Log("DebugIsValid - Element is Assembly");
            }
            ConnectorItemType connectorItemType = new ConnectorItemType(element);
            if (connectorItemType.IsValid)
            {
                ORDSignsApp.Log("DebugIsValid - Element is Connector");
            }
            LabelItemType labelItemType = new LabelItemType(element);
            if (labelItemType.IsValid)
            {
                ORDSignsApp.Log("DebugIsValid - Element is Label");
            }
            PanelItemType panelItemType = new PanelItemType(element);
            if (panelItemType.IsValid)
            {
                ORDSignsApp.Log("DebugIsValid - Element is Panel");
            }
            PostItemType postItemType = new PostItemType(element);
            if (postItemType.IsValid)
            {
                ORDSignsApp.Log("DebugIsValid - Element is Post");
            }
            ShapeItemType shapeItemType = new ShapeItemType(element);
            if (shapeItemType.IsValid)
            {
                ORDSignsApp.Log("DebugIsValid - Element is Shape");
            }
        }

        /// <summary>
        /// Gathers the model's element enumeration into a list in enumeration order.
        /// </summary>
        public static List<Element> GetElementsFromModel(DgnModel model)
        {
            List<Element> elements = new List<Element>();
            foreach (Element element in model.GetElements())
            {
                elements.Add(element);
            }
            return elements;
        }

        /// <summary>
        /// Scans every element of the model, graphic or not, and keeps those that read as valid
        /// posts, in model order.
        /// </summary>
        public static List<PostItemType> FindPostItemTypesFromModel(DgnModel model)
        {
            List<PostItemType> postItemTypes = new List<PostItemType>();
            foreach (Element element in model.GetElements())
            {
                PostItemType postItemType = new PostItemType(element);
                if (postItemType.IsValid)
                {
                    postItemTypes.Add(postItemType);
                }
            }
            return postItemTypes;
        }

        /// <summary>
        /// Draws a temporary line in the active view set as dynamics; the line element is built
        /// only for display and is never added to the model.
        /// </summary>
        public static void DrawDynamicLine(Bentley.GeometryNET.DPoint3d startPoint, Bentley.GeometryNET.DPoint3d endPoint)
        {
            Bentley.DgnPlatformNET.RedrawElems redrawElems = new Bentley.DgnPlatformNET.RedrawElems();
            redrawElems.SetDynamicsViewsFromActiveViewSet(Bentley.MstnPlatformNET.Session.GetActiveViewport());
            redrawElems.DrawMode = Bentley.DgnPlatformNET.DgnDrawMode.TempDraw;
            redrawElems.DrawPurpose = Bentley.DgnPlatformNET.DrawPurpose.Dynamics;
            Bentley.GeometryNET.DSegment3d lineSegment3d = new Bentley.GeometryNET.DSegment3d(startPoint, endPoint);
            Bentley.DgnPlatformNET.Elements.LineElement lineElement = new Bentley.DgnPlatformNET.Elements.LineElement(ORDSignsApp.GetActiveDgnModel(), null, lineSegment3d);
            redrawElems.DoRedraw(lineElement);
        }

        /// <summary>
        /// Draws elements dynamically from start to end point
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        public static void DrawDynamicElements(List<Element> elements, Bentley.GeometryNET.DPoint3d startPoint, Bentley.GeometryNET.DPoint3d endPoint)
        {
            // The shift is end minus start, e.g. start (10,0,0) and end (15,3,0) move every
            // element by (5,3,0). The offset is applied through the redraw transform, not to the
            // elements, and each element is drawn through a clone from PlacementGuide.Clone.
            Bentley.GeometryNET.DVector3d dVector3d = new Bentley.GeometryNET.DVector3d(startPoint, endPoint);
            Bentley.DgnPlatformNET.RedrawElems redrawElems = new Bentley.DgnPlatformNET.RedrawElems();
            redrawElems.SetDynamicsViewsFromActiveViewSet(Bentley.MstnPlatformNET.Session.GetActiveViewport());
            redrawElems.DrawMode = Bentley.DgnPlatformNET.DgnDrawMode.TempDraw;
            redrawElems.DrawPurpose = Bentley.DgnPlatformNET.DrawPurpose.Dynamics;
            redrawElems.Transform = Bentley.GeometryNET.DTransform3d.FromTranslation(dVector3d);
            foreach (Element element in elements)
            {
                redrawElems.DoRedraw(PlacementGuide.Clone(element));
            }
        }

        /// <summary>
        /// Returns the first graphic element of the active model whose assembly item type is valid
        /// and whose Name equals the given name exactly; null when none does. Attachments are not
        /// searched.
        /// </summary>
        public static Element FindAssemblyByName(string name)
        {
            foreach (Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                AssemblyItemType assemblyItemType = new AssemblyItemType(element);
                if (assemblyItemType.IsValid)
                {
                    if (name == assemblyItemType.Name)
                    {
                        return element;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches attachments of the active model reference by Name and returns the first; null
        /// when none matches. GetDgnTransformInfo relies on this to reach an attachment from its
        /// model name.
        /// </summary>
        public static Bentley.Interop.MicroStationDGN.ModelReference GetModelReference(string modelName)
        {
            foreach (Bentley.Interop.MicroStationDGN.ModelReference modelReference in ORDSignsApp.microstation.ActiveModelReference.Attachments)
            {
                if (modelReference.Name == modelName)
                {
                    return modelReference;
                }
            }
            return null;
        }

        /// <summary>
        /// An element of the active model keeps its bare id, e.g. "1234"; one in an attachment is
        /// qualified as "file:model:logical:id", the format FindElementByInstanceId splits.
        /// </summary>
        public static string GetElementInstanceId(Bentley.Interop.MicroStationDGN.Element element)
        {
            string elementId = element.ID64.ToString();

            if (!element.ModelReference.IsAttachment)
            {
                return elementId;
            }

            string fileName = element.ModelReference.DesignFile.Name;
            string modelName = element.ModelReference.Name;
            string logicalName = element.ModelReference.AsAttachment.LogicalName;
            return $"{fileName}:{modelName}:{logicalName}:{elementId}";
        }

        /// <summary>
        /// Builds the same format from a DgnPlatformNET element. It counts as local only when its
        /// model name, default logical name and bare file name all equal the active ones, and then
        /// only the id is returned.
        /// </summary>
        public static string GetElementInstanceId(Element element)
        {
            string elementId = element.ElementId.ToString();
			string modelName = element.DgnModelRef.GetModelInfo().Name;
			string logicalName = element.DgnModelRef.GetModelInfo().DefaultRefLogical;
			string fileName = element.DgnModelRef.GetDgnFile().GetFileName();
                // Only the file name without folders is kept, so it compares with the active
                // design file's Name and with the attachment names matched in
                // FindElementByInstanceId.
                fileName = System.IO.Path.GetFileName(fileName);

                string activeFileName = ORDSignsApp.microstation.ActiveDesignFile.Name;
                string activeModelName = ORDSignsApp.microstation.ActiveModelReference.Name;
                string activeLogicalName = ORDSignsApp.microstation.ActiveModelReference.DefaultLogicalName;
                if (modelName == activeModelName && logicalName == activeLogicalName && fileName == activeFileName)
                {
                    return elementId;
                }
                else
                {
                    return $"{fileName}:{modelName}:{logicalName}:{elementId}";
                }
        }

		

		public static Element FindElementByInstanceId(string instanceId)
        {
            // A null or empty id yields null.
            if (string.IsNullOrEmpty(instanceId))
            {
                return null;
            }
            // A bare id is parsed as Int64, which throws on non-numeric text, and is looked up in
            // the active model only.
            if (!instanceId.Contains(':'))
            {
                long id = Convert.ToInt64(instanceId);
                Bentley.DgnPlatformNET.ElementId elementId = new Bentley.DgnPlatformNET.ElementId(ref id);
                return ORDSignsApp.GetActiveDgnModel().FindElementById(elementId);
            }
            string[] split = instanceId.Split(':');
            // Anything that does not split into exactly four parts, including a file name that
            // itself contains ':', yields null.
            if (split.Length != 4)
            {
                return null;
            }
            string fileName = split[0];
            string modelName = split[1];
            string logicalName = split[2];
            string elementIdText = split[3];
            // The first attachment whose file name, model name and logical name all match is used,
            // and the method returns from it even when the id is not found there, without trying
            // later attachments.
            foreach (DgnAttachment attachment in ORDSignsApp.GetActiveDgnModel().GetDgnAttachments())
            {

                string sFilename = System.IO.Path.GetFileName(attachment.GetDgnFile().GetFileName());

                if (fileName != sFilename)
                {
                    continue;
                }
                DgnModel model = attachment.GetDgnModel();
                string sName = model.ModelName;
                if (modelName != sName)
                {
                    continue;
                }
                string sLogicalName = attachment.LogicalName;
                if (logicalName != sLogicalName)
                {
                    continue;
                }
                long id = Convert.ToInt64(elementIdText);
                Bentley.DgnPlatformNET.ElementId elementId = new Bentley.DgnPlatformNET.ElementId(ref id);
                Element element = model.FindElementById(elementId);
                // A found element is shifted by the attachment's offset so its coordinates read in
                // the active model's space; when the element is missing the shift is skipped and
                // null is returned.
                TransformInfo transformInfo = GetDgnTransformInfo(model);
                element?.ApplyTransform(transformInfo);
                return element;
            }
            return null;
        }

        /// <summary>
        /// Keeps only the translation part of the attachment's reference-to-master transform;
        /// rotation and scale are dropped. The point is multiplied by the attached model's UOR per
        /// master unit, e.g. (100,50,0) at 1000 becomes a translation of (100000,50000,0).
        /// </summary>
        public static TransformInfo GetDgnTransformInfo(DgnModel dgnModel)
        {
            double uorPerMaster = dgnModel.GetModelInfo().UorPerMaster;
            Bentley.Interop.MicroStationDGN.Transform3d t3d = GetModelReference(dgnModel.ModelName).AsAttachment.GetReferenceToMasterTransform();
            Bentley.Interop.MicroStationDGN.Point3d p3d = ORDSignsApp.microstation.Point3dFromTransform3d(ref t3d);
            Bentley.GeometryNET.DPoint3d dpoint3d = new Bentley.GeometryNET.DPoint3d(p3d.X * uorPerMaster, p3d.Y * uorPerMaster, p3d.Z * uorPerMaster);
            return new TransformInfo(Bentley.GeometryNET.DTransform3d.FromTranslation(new Bentley.GeometryNET.DVector3d(Bentley.GeometryNET.DPoint3d.Zero, dpoint3d)));
        }

        /// <summary>
        /// Returns the station of a valid post's snap origin along the alignment named on the post,
        /// or an empty string when the element is not a valid post or that alignment cannot be made
        /// current.
        /// </summary>
        internal static string GetNewStation(Element post)
        {
            PostItemType postItemType = new PostItemType(post);
            if (postItemType.IsValid)
            {
                Bentley.GeometryNET.DPoint3d snapOrigin = new Bentley.GeometryNET.DPoint3d(0, 0, 0);
                Bentley.GeometryNET.DPoint3d masterPoint = new Bentley.GeometryNET.DPoint3d(0, 0, 0);
                (post as CellHeaderElement).GetSnapOrigin(out snapOrigin);
                // The snap origin is in UOR and is divided by the active model's UOR per master
                // unit, e.g. (250000,120000,0) at 1000 becomes (250,120,0), the point handed to
                // GetStation. The post must be a cell header for the cast to reach GetSnapOrigin.
                double uorsPerMaster = ORDSignsApp.microstation.ActiveModelReference.UORsPerMasterUnit;
                masterPoint.X = snapOrigin.X / uorsPerMaster;
                masterPoint.Y = snapOrigin.Y / uorsPerMaster;
                masterPoint.Z = snapOrigin.Z / uorsPerMaster;
                // GetStation is given PeltelinSigns.m_al, so the post's alignment has to be made
                // current first.
                if (AlignmentUtility.SetCurrentAlignmentFromName(postItemType.Alignment))
                {
                    return PlacementGuide.GetStation(PeltelinSigns.m_al, masterPoint);
                }
            }
            return string.Empty;
        }

        public static void UpdatePostAndLabelStation(Element postElement)
        {
            // prevent the events from occurring in Schematics independent of the platform
            using (new SuspendElementEventHandler())
            {
                // A post whose instance id is composite, i.e. not in the active model, file and
                // logical name, is left unchanged.
                string id = GetElementInstanceId(postElement);
                if (id.Contains(':'))
                {
                    return;
                }
                // The raw station, possibly empty, is stored on the post's item type; only the
                // label text gets the "STA." prefix, with "N/A" for an empty station.
                string newStationLabel = GetNewStation(postElement);
                (new PostItemType(postElement)).Station = newStationLabel;
                newStationLabel = $"STA. {(string.IsNullOrEmpty(newStationLabel) ? "N/A" : newStationLabel)}";
                // The label is found by the post's bare element id. With no label, or a label that
                // is neither a text node nor a text element, only the post's item type changes;
                // otherwise lines containing "+" are replaced as in UpdatePostLabelStation.
                Element labelElement = PeltelinSigns.FindLabelWithPostId((long)postElement.ElementId);
                if (labelElement is TextNodeElement)
                {
                    Bentley.Interop.MicroStationDGN.TextNodeElement tne = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)labelElement.ElementId).AsTextNodeElement();
                    for (int i = 1; i <= tne.TextLinesCount; i++)
                    {
                        if (tne.TextLine[i].Contains("+"))
                        {
                            tne.TextLine[i] = newStationLabel;
                            tne.Redraw(Bentley.Interop.MicroStationDGN.MsdDrawingMode.msdDrawingModeNormal);
                            tne.Rewrite();
                        }
                    }
                }
                else if (labelElement is TextElement)
                {
                    Bentley.Interop.MicroStationDGN.TextElement tne = ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)labelElement.ElementId).AsTextElement();
                    if (tne.Text.Contains("+"))
                    {
                        tne.Text = newStationLabel;
                        tne.Redraw(Bentley.Interop.MicroStationDGN.MsdDrawingMode.msdDrawingModeNormal);
                        tne.Rewrite();
                    }
                }
            }
        }

        /// <summary>
        /// Both cells must resolve through GetElementByID64, otherwise nothing changes, not even
        /// the old connector. The old connector is deleted before the user setting is read, so with
        /// userConnectOnPlace off the post is left without one; when on, a new line is drawn in the
        /// assembly cell's graphic group.
        /// </summary>
        public static void ReplaceConnector(Element assemblyElement, Element postElement, Element connectorElement, string assemblyName)
        {
            Bentley.Interop.MicroStationDGN.Element assemblyCell = GetElementByID64((long)assemblyElement.ElementId);
            Bentley.Interop.MicroStationDGN.Element postCell = GetElementByID64((long)postElement.ElementId);
            if (assemblyCell == null || postCell == null)
            {
                return;
            }
            if (connectorElement != null)
            {
                connectorElement.DeleteFromModel();
            }
            if (Dralelin.Properties.Settings.Default.userConnectOnPlace)
            {
                PlacementGuide.DrawConnectorLine(assemblyCell.AsCellElement(), postCell.AsCellElement(), assemblyName, false, assemblyCell.GraphicGroup);
            }
        }

        /// <summary>
        /// Compares the post's instance id with each connector's TargetItemId, skipping connectors
        /// whose source or target is empty; the first match wins and null means none. Because the
        /// instance id is used, a post in an attachment matches only a target holding its composite
        /// id.
        /// </summary>
        public static ConnectorItemType FindConnectorItemTypeForPost(PostItemType postItemType, List<ConnectorItemType> connectorItemTypes)
        {
            string postId = GetElementInstanceId(postItemType.Element);
            foreach (ConnectorItemType connectorItemType in connectorItemTypes)
            {
                if (!string.IsNullOrEmpty(connectorItemType.TargetItemId) && !string.IsNullOrEmpty(connectorItemType.SourceItemId))
                {
                    if (postId == connectorItemType.TargetItemId)
                    {
                        return connectorItemType;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// HasShape is a string compared with "True" exactly, so "true" or an empty value means no
        /// shape. The shape's LabelId is matched against the label's bare element id, and the whole
        /// active model is scanned on each call.
        /// </summary>
        public static ShapeItemType FindShapeItemTypeForLabelItemType(LabelItemType labelItemType)
        {
            if (labelItemType.HasShape != "True")
            {
                return null;
            }
            string labelId = labelItemType.Element.ElementId.ToString();
            List<ShapeItemType> shapeItemTypes = FindShapeItemTypesFromActiveDgnModel();
            foreach (ShapeItemType shapeItemType in shapeItemTypes)
            {
                if (shapeItemType.LabelId == labelId)
                {
                    return shapeItemType;
                }
            }
            return null;
        }

        /// <summary>
        /// The reverse link: the first label in the active model whose element id text equals the
        /// shape's LabelId, or null.
        /// </summary>
        public static LabelItemType FindLabelItemTypeForShapeItemType(ShapeItemType shapeItemType)
        {
            List<LabelItemType> labelItemTypes = FindLabelItemTypesFromActiveDgnModel();

            foreach (LabelItemType labelItemType in labelItemTypes)
            {
                if (labelItemType.Element.ElementId.ToString() == shapeItemType.LabelId)
                {
                    return labelItemType;
                }
            }
            return null;
        }

        public static void ReplaceConnectors(List<PostItemType> postItemTypes)
        {
            // prevent the events from occurring in Schematics independent of the platform
            using (new SuspendElementEventHandler())
            {
                // The early returns sit inside the using block, so the event suspension is still
                // disposed.
                if (postItemTypes.Count == 0)
                {
                    return;
                }
                // Connectors are read once and shared by every post in the loop.
                List<ConnectorItemType> connectorItemTypes = PeltelinSigns.FindConnectorItemTypeInActiveDgnModel();
                if (connectorItemTypes.Count == 0)
                {
                    return;
                }
                foreach (PostItemType postItemType in postItemTypes)
                {
                    ConnectorItemType connectorItemType = FindConnectorItemTypeForPost(postItemType, connectorItemTypes);
                    if (connectorItemType != null)
                    {
                        // SourceItemId is parsed as Int64; connectors with an empty source were
                        // already skipped by FindConnectorItemTypeForPost.
                        Element sourceElement = FindElementById(Convert.ToInt64(connectorItemType.SourceItemId));
                        if (sourceElement == null)
                        {
                            // use the assemblyname when the source of the connector has been deleted
                            sourceElement = FindAssemblyByName(postItemType.AssemblyName);
                        }
                        if (sourceElement != null)
                        {
                            // A post whose connector source, or assembly of the same name, is
                            // found gets a fresh connector and a recomputed station; posts with no
                            // connector are skipped.
                            ReplaceConnector(sourceElement, postItemType.Element, connectorItemType.Element, postItemType.AssemblyName);
                            UpdatePostAndLabelStation(postItemType.Element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes stations for every post in the active model; UpdatePostAndLabelStation itself
        /// skips any whose instance id is composite.
        /// </summary>
        public static void UpdatePostAndLabelStationFromActiveDgnModel()
        {
            List<PostItemType> postItemTypes = FindPostItemTypesFromActiveDgnModel();
            foreach (PostItemType postItemType in postItemTypes)
            {
                UpdatePostAndLabelStation(postItemType.Element);
            }
        }

        public static List<PostItemType> FindPostItemTypesFromActiveDgnModel()
        {
            // Unlike the label and shape searches below, this scans all elements of the model, not
            // only graphic ones.
            return FindPostItemTypesFromModel(ORDSignsApp.GetActiveDgnModel());
        }

        public static List<LabelItemType> FindLabelItemTypesFromActiveDgnModel()
        {
            // Keeps every graphic element of the active model that reads as a valid label, in
            // model order.
            List<LabelItemType> labelItemTypes = new List<LabelItemType>();
            foreach (Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                LabelItemType labelItemType = new LabelItemType(element);
                if (labelItemType.IsValid)
                {
                    labelItemTypes.Add(labelItemType);
                }
            }
            return labelItemTypes;
        }

        public static List<ShapeItemType> FindShapeItemTypesFromActiveDgnModel()
        {
            // Keeps every graphic element of the active model that reads as a valid shape, in
            // model order.
            List<ShapeItemType> shapeItemTypes = new List<ShapeItemType>();
            foreach (Element element in ORDSignsApp.GetActiveDgnModel().GetGraphicElements())
            {
                ShapeItemType shapeItemType = new ShapeItemType(element);
                if (shapeItemType.IsValid)
                {
                    shapeItemTypes.Add(shapeItemType);
                }
            }
            return shapeItemTypes;
        }

        public static List<string> GetAssemblyAndPanelIds(Element assemblyElement)
        {
            // Returns the assembly's id first, then the id of each sub-element in enumerator
            // order; these are the ids a panel label may point to. An element that does not
            // resolve as a COM cell gives an empty list.
            List<string> ids = new List<string>();
            Bentley.Interop.MicroStationDGN.CellElement assemblyCell = GetElementByID64((long)assemblyElement.ElementId) as Bentley.Interop.MicroStationDGN.CellElement;
            if (assemblyCell == null)
            {
                return ids;
            }
            ids.Add(assemblyCell.ID64.ToString());
            Bentley.Interop.MicroStationDGN.ElementEnumerator subElements = assemblyCell.GetSubElements();
            // Reset places the enumerator before the first sub-element so the first MoveNext
            // yields it.
            subElements.Reset();
            while (subElements.MoveNext())
            {
                ids.Add(subElements.Current.ID64.ToString());
            }
            return ids;
        }

        private static Element FindAssemblyElementFromItemType(ShapeItemType shapeItemType, List<ConnectorItemType> connectorItemTypes)
        {
            // A shape is followed back to the label it belongs to, and then on through that
            // label's target.
            LabelItemType labelItemType = FindLabelItemTypeForShapeItemType(shapeItemType);
            // now we have the end of the leader need to follow it to the assembly
            if (labelItemType == null)
            {
                return null;
            }
            return FindAssemblyElementFromItemType(labelItemType, connectorItemTypes);
        }

        private static Element FindAssemblyElementFromItemType(PanelItemType panelItemType)
        {
            // A panel's assembly is its parent cell, accepted only when that parent reads as an
            // assembly.
            Element parent = panelItemType.Element.ParentElement;
            if (parent != null && SignsItemTypeLibrary.IsAssemblyElement(parent))
            {
                return parent;
            }
            return null;
        }

        private static Element FindAssemblyElementFromItemType(ConnectorItemType connectorItemType)
        {
            // A connector's source id names its assembly.
            return FindElementById(Convert.ToInt64(connectorItemType.SourceItemId));
        }

        private static Element FindAssemblyElementFromItemType(PostItemType postItemType, List<ConnectorItemType> connectorItemTypes)
        {            
            // A post reaches its assembly through the connector targeting it; with no matching
            // connector the null id converts to 0 rather than throwing.
            return FindElementById(Convert.ToInt64(FindConnectorItemTypeForPost(postItemType, connectorItemTypes)?.SourceItemId));
        }

        private static Element FindAssemblyElementFromItemType(LabelItemType labelItemType, List<ConnectorItemType> connectorItemTypes)
        {
            // A label's Id names its target, which may be the assembly, a panel in it, or a post;
            // each case is resolved on to the assembly, and any other target gives null.
            Element labelTarget = FindElementById(Convert.ToInt64(labelItemType.Id));
            if (SignsItemTypeLibrary.IsAssemblyElement(labelTarget))
            {
                return labelTarget;
            }
            if (SignsItemTypeLibrary.IsPanelElement(labelTarget))
            {
                return FindAssemblyElementFromItemType(new PanelItemType(labelTarget));
            }
            if (SignsItemTypeLibrary.IsPostElement(labelTarget))
            {
                return FindElementById(Convert.ToInt64(FindConnectorItemTypeForPost(new PostItemType(labelTarget), connectorItemTypes)?.SourceItemId));
            }
            return null;
        }

        /// <summary>
        /// Always returns assembly element first when transform is null
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static List<Element> FindAssemblyElementsForElement(Element element)
        {
            // Passing no transform makes the private overload only collect the elements and copy
            // nothing.
            return FindAssemblyElementsForElement(element, null);
        }

        public static Element FindAssemblyElementForElement(Element element, List<ConnectorItemType> connectorItemTypes)
        {
            // Checks the element's kind in a fixed order and resolves through the matching link,
            // so an element that reads as more than one kind takes the first branch; an element of
            // no kind, or a broken link, yields null.
            Element assemblyElement = null;
            if (SignsItemTypeLibrary.IsAssemblyElement(element))
            {
                assemblyElement = element;
            }
            else if (SignsItemTypeLibrary.IsPostElement(element))
            {
                assemblyElement = FindAssemblyElementFromItemType(new PostItemType(element), connectorItemTypes);
            }
            else if (SignsItemTypeLibrary.IsConnectorElement(element))
            {
                assemblyElement = FindAssemblyElementFromItemType(new ConnectorItemType(element));
            }
            else if (SignsItemTypeLibrary.IsLabelElement(element))
            {
                assemblyElement = FindAssemblyElementFromItemType(new LabelItemType(element), connectorItemTypes);
            }
            else if (SignsItemTypeLibrary.IsShapeElement(element))
            {
                assemblyElement = FindAssemblyElementFromItemType(new ShapeItemType(element), connectorItemTypes);
            }
            else if (SignsItemTypeLibrary.IsPanelElement(element))
            {
                assemblyElement = FindAssemblyElementFromItemType(new PanelItemType(element));
            }
            return assemblyElement;
        }

        public static PanelItemType Copy(PanelItemType panelItemType, TransformInfo transform,  uint graphicGroupNumber)
        {
            // Each Copy overload wraps the element returned by CopyElement in a new item type of
            // the same kind; when the copy failed that element is null.
            PanelItemType copy = new PanelItemType(CopyElement(panelItemType.Element, transform, graphicGroupNumber));
            return copy;
        }

        public static AssemblyItemType Copy(AssemblyItemType assemblyItemType, TransformInfo transform, uint graphicGroupNumber)
        {
            AssemblyItemType copy = new AssemblyItemType(CopyElement(assemblyItemType.Element, transform, graphicGroupNumber));
            return copy;
        }

        public static PostItemType Copy(PostItemType postItemType, TransformInfo transform, uint graphicGroupNumber)
        {
            PostItemType copy = new PostItemType(CopyElement(postItemType.Element, transform, graphicGroupNumber));
            return copy;
        }

        public static LabelItemType Copy(LabelItemType labelItemType , TransformInfo transform, uint graphicGroupNumber)
        {
            LabelItemType copy = new LabelItemType(CopyElement(labelItemType.Element, transform, graphicGroupNumber));
            return copy;
        }

        public static ShapeItemType Copy(ShapeItemType shapeItemType, TransformInfo transform, uint graphicGroupNumber)
        {
            ShapeItemType copy = new ShapeItemType(CopyElement(shapeItemType.Element, transform, graphicGroupNumber));
            return copy;
        }

        /// <summary>
        /// Use when the post has been copied
        /// </summary>
        /// <param name="assemblyItemType"></param>
        /// <param name="postItemType"></param>
        public static void DrawConnectorLine(AssemblyItemType assemblyItemType, PostItemType postItemType, uint graphicGroupNumber)
        {
            string assemblyName = assemblyItemType.Name;
            // Both cells are looked up in the active model reference only. The line takes the
            // given graphic group rather than the assembly's own, so it joins the copies' group.
            Bentley.Interop.MicroStationDGN.CellElement assemblyCell = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.GetElementByID64((long)assemblyItemType.Element.ElementId).AsCellElement();
            Bentley.Interop.MicroStationDGN.CellElement postCell = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveModelReference.GetElementByID64((long)postItemType.Element.ElementId).AsCellElement();
            PlacementGuide.DrawConnectorLine(assemblyCell, postCell, assemblyName, false, (int)graphicGroupNumber);
        }

        public static LabelItemType FindLabelItemTypeForPostItemType(PostItemType postItemType, List<LabelItemType> labelItemTypes)
        {
            // Only post labels are considered, and their Id is compared with the post's bare
            // element id; the first match wins.
            foreach (LabelItemType labelItemType in labelItemTypes)
            {
                if (labelItemType.IsPostLabel)
                {
                    if (labelItemType.Id == postItemType.Element.ElementId.ToString())
                    {
                        return labelItemType;
                    }
                }
            }
            return null;
        }

        public static LabelItemType FindLabelItemTypeForAssemblyId(string assemblyId, List<LabelItemType> labelItemTypes)
        {
            // Only panel labels are considered; assemblyId comes from GetAssemblyAndPanelIds, so
            // the label may point at the assembly itself or at one of its panels.
            foreach (LabelItemType labelItemType in labelItemTypes)
            {
                if (labelItemType.IsPanelLabel)
                {
                    if (assemblyId == labelItemType.Id)
                    {
                        return labelItemType;
                    }
                }
            }
            return null;
        }

        public static PanelItemType FindPanelItemTypeForId(AssemblyItemType assemblyItemType, string id)
        {
            // Searches only the assembly's children. A null or empty id gives null, a non-numeric
            // id throws, and a child with that id that is not a valid panel also gives null.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            long lid = Convert.ToInt64(id);
            foreach (Element element in assemblyItemType.Element.GetChildren())
            {
                if ((long)element.ElementId == lid)
                {
                    PanelItemType panelItemType = new PanelItemType(element);
                    if (panelItemType.IsValid)
                    {
                        return panelItemType;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        public static PanelItemType FindPanelItemTypeForLocation(AssemblyItemType assemblyItemType, string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return null;
            }
            // Used to find the copy's panel at the same Location as an original; the first valid
            // panel with an equal Location wins, so panels sharing a Location all map to the
            // first.
            foreach (Element element in assemblyItemType.Element.GetChildren())
            {
                PanelItemType panelItemType = new PanelItemType(element);
                if (panelItemType.IsValid && panelItemType.Location == location)
                {
                    return panelItemType;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Collects the assembly of the element with its posts, labels, connectors and shapes,
        /// or copies them all when a transform is given
        /// </summary>
        /// <param name="element"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        private static List<Element> FindAssemblyElementsForElement(Element element, TransformInfo transform)
        {            
            // Filled only in collect mode; in copy mode an empty list is returned.
            List<Element> result = new List<Element>();
            void AddElementOfItemTypeToResultsIfValid(BaseItemType itemType)
            {
                // Adds an item type's element only when the item type is valid.
                if (itemType.IsValid)
                {
                    result.Add(itemType.Element);
                }
            }
            AssemblyItemType assemblyItemType = null;
            List<PostItemType> postItemTypes = new List<PostItemType>();
            List<LabelItemType> panelLabelItemTypes = new List<LabelItemType>();
            List<LabelItemType> postLabelItemTypes = new List<LabelItemType>();
            List<ConnectorItemType> connectorItemTypes = new List<ConnectorItemType>();
            List<ShapeItemType> shapeItemTypes = new List<ShapeItemType>();
            List<ShapeItemType> postShapeItemTypes = new List<ShapeItemType>();
            AssemblyItemType newAssemblyItemType = null;
            // All connectors of the active model are read once, both to find the assembly and to
            // match each post below.
            List<ConnectorItemType> allConnectorItemTypes = PeltelinSigns.FindConnectorItemTypeInActiveDgnModel();

            Element assemblyElement = FindAssemblyElementForElement(element, allConnectorItemTypes);
            // With no assembly found nothing is collected or copied.
            if(assemblyElement == null) { return result; }
            // One graphic group number from UpdateGraphicGroupNumber is shared by every copy so
            // they group together; it is taken even in collect mode.
            uint graphicGroup = (uint)ORDSignsApp.microstation.UpdateGraphicGroupNumber();
            
            assemblyItemType = new AssemblyItemType(assemblyElement);
            // The assembly and panel ids drive the panel label search below; labels are read once
            // from the active model.
            List<string> ids = GetAssemblyAndPanelIds(assemblyElement);
            List<LabelItemType> labelItemTypes = FindLabelItemTypesFromActiveDgnModel();
            AlignmentUtility.SetCurrentAlignmentFromName(assemblyItemType.Alignment); // necessary for some PeltelinSigns method calls

            // *****************************************************
            // ******** copy the assembly and all of its children
            string newName;
            PanelItemType newPanelItemType;
            
            // In copy mode the copied assembly gets the next assembly name, and each valid panel
            // inside it gets that name both as its AssemblyName property and as its cell name.
            if (transform != null)
            {
                newName = PeltelinSigns.GetNextAssemblyName(assemblyItemType.Name);
                newAssemblyItemType = Copy(assemblyItemType, transform, graphicGroup);
                newAssemblyItemType.Name = newName;
                foreach (Element child in newAssemblyItemType.Element.GetChildren())
                {
                    newPanelItemType = new PanelItemType(child);
                    if (newPanelItemType.IsValid)
                    {
                        newPanelItemType.AssemblyName = newName;
                        ChangeCellName(child, newName);
                    }
                }
            }

            // *****************************************************
            // ******** copy the panel/post labels
            LabelItemType labelItemType;
            ShapeItemType shapeItemType;
            LabelItemType newLabelItemType;
            string id;

            // Each id may have a panel label, and that label may have a shape; both are remembered
            // for the collect result.
            foreach (string eachId in ids)
            {
                labelItemType = FindLabelItemTypeForAssemblyId(eachId, labelItemTypes);
                if (labelItemType != null)
                {
                    panelLabelItemTypes.Add(labelItemType);
                    shapeItemType = FindShapeItemTypeForLabelItemType(labelItemType);
                    if (shapeItemType != null)
                    {
                        shapeItemTypes.Add(shapeItemType);
                    }
                    if (transform != null)
                    {
                        // The copied label must point at the copied target: the new assembly when
                        // the original label pointed at the assembly, otherwise the copy's panel
                        // at the original panel's Location, e.g. a label on the panel at "Top"
                        // moves to the new assembly's "Top" panel. With no such panel the copy's
                        // Id stays empty.
                        newLabelItemType = Copy(labelItemType, transform, graphicGroup);
                        id = string.Empty;
                        if (labelItemType.Id == assemblyItemType.Element.ElementId.ToString())
                        {
                            id = newAssemblyItemType.Element.ElementId.ToString();
                        }
                        else
                        {
                            PanelItemType panelItemType = FindPanelItemTypeForId(assemblyItemType, eachId);
                            if (panelItemType != null)
                            {
                                string location = panelItemType.Location;
                                PanelItemType newPanelItemTypeAtLocation = FindPanelItemTypeForLocation(newAssemblyItemType, location);
                                if (newPanelItemTypeAtLocation != null)
                                {
                                    id = newPanelItemTypeAtLocation.Element.ElementId.ToString();
                                }
                            }
                        }
                        newLabelItemType.Id = id;
                        if (shapeItemType != null)
                        {
                            // The copied shape is tied to the copied label by the label's new
                            // element id.
                            ShapeItemType newShapeItemType = Copy(shapeItemType, transform, graphicGroup);
                            newShapeItemType.LabelId = newLabelItemType.Element.ElementId.ToString();
                        }
                    }
                }
            }
            
            // *****************************************************
            // ******* copy the posts, post labels, and the connectors
            postItemTypes = PeltelinSigns.FindAllPostsFromAssemblyElement(assemblyElement);
            // Each copied post gets a new connector drawn from the new assembly instead of a copy
            // of the old connector line.
            foreach (PostItemType postItemType in postItemTypes)
            {
                PostItemType newPostItemType = null;
           
                if (transform != null)
                {
                    newPostItemType = Copy(postItemType, transform, graphicGroup);
                    DrawConnectorLine(newAssemblyItemType, newPostItemType, graphicGroup);
                }
                // The original connector is kept only for the collect result.
                ConnectorItemType connectorItemType = FindConnectorItemTypeForPost(postItemType, allConnectorItemTypes);
                if (connectorItemType != null)
                    connectorItemTypes.Add(connectorItemType);
                LabelItemType postLabelItemType = FindLabelItemTypeForPostItemType(postItemType, labelItemTypes);
                if (postLabelItemType != null)
                {
                    postLabelItemTypes.Add(postLabelItemType);
                    LabelItemType newPostLabelItemType = null;
                    if (transform != null)
                    {
                        // newPostItemType was set in the copy-mode branch above, so the new label
                        // can point at the new post.
                        newPostLabelItemType = Copy(postLabelItemType, transform, graphicGroup);
                        newPostLabelItemType.Id = newPostItemType.Element.ElementId.ToString();
                    }
                    ShapeItemType postShapeItemType = FindShapeItemTypeForLabelItemType(postLabelItemType);
                    if (postShapeItemType != null)
                    {
                        postShapeItemTypes.Add(postShapeItemType);
                        if (transform != null)
                        {
                            ShapeItemType newPostShapeItemType = Copy(postShapeItemType, transform, graphicGroup);
                            newPostShapeItemType.LabelId = newPostLabelItemType.Element.ElementId.ToString();
                        }
                    }                    
                }                
                if (transform != null)
                {
                    // The copied post sits at a new location, so its station and label are
                    // recomputed.
                    UpdatePostAndLabelStation(newPostItemType.Element);
                }
            }
            // Result order is the assembly, posts, panel labels, post labels, connectors, panel
            // shapes, then post shapes. The assembly is added without a validity check; every
            // other entry only when its item type is valid.
            if(transform == null){
                result.Add(assemblyItemType.Element);
                foreach (PostItemType postItemType in postItemTypes)
                {
                    AddElementOfItemTypeToResultsIfValid(postItemType);
                }
                foreach (LabelItemType panelLabelItemType in panelLabelItemTypes)
                {
                    AddElementOfItemTypeToResultsIfValid(panelLabelItemType);
                }
                foreach (LabelItemType postLabelItemType in postLabelItemTypes)
                {
                    AddElementOfItemTypeToResultsIfValid(postLabelItemType);
                }
                foreach (ConnectorItemType connectorItemType in connectorItemTypes)
                {
                    AddElementOfItemTypeToResultsIfValid(connectorItemType);
                }
                foreach (ShapeItemType panelShapeItemType in shapeItemTypes)
                {
                    AddElementOfItemTypeToResultsIfValid(panelShapeItemType);
                }
                foreach (ShapeItemType postShapeItemType in postShapeItemTypes)
                {
                    AddElementOfItemTypeToResultsIfValid(postShapeItemType);
                }
            }
            return result;
        }
    }
}
