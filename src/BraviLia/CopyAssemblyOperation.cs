/*
 * Copies a sign assembly, found from any one of its elements, along with its posts and with the
 * labels and label shapes tied to the assembly, its panels and its posts. Each call makes a fresh
 * instance whose fields carry state between the private steps. Those steps must run in the order
 * of CopyAssemblyElementsForElementOperation, since the assembly element, group number, ids and
 * label list are needed before names are chosen and items copied. All copies share one new graphic
 * group number and an identity transform.
 */
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using System.Collections.Generic;

namespace BraviLia
{
    public class CopyAssemblyOperation
    {
        /// <summary>
        /// When no assembly element is found, this comes back with empty lists, null names, a null
        /// copy and group number 0.
        /// </summary>
        public class Result
        {
            public string OldAssemblyName;
            public string NewAssemblyName;
            public uint GraphicGroupNumber;
            public AssemblyItemType AssemblyItemTypeCopy;
            public List<PostItemType> CopiedPostItemTypes = new List<PostItemType>();
            public List<Element> CopiedElements = new List<Element>();

            void UpdateCopiedElements()
            {               
                // Replaces each copied element in its model with its current in-memory state, so
                // changes made through the item wrappers after copying are stored.
                this.CopiedElements.ForEach(elem =>
                {
                    elem.ReplaceInModel(elem);
                });
            }

            void DrawConnectorLines()
            {
                // Draws one connector line from the copied assembly to each copied post, tagged
                // with the run's graphic group number.
                this.CopiedPostItemTypes.ForEach(pit =>
                {
                    ElementUtility.DrawConnectorLine(this.AssemblyItemTypeCopy, pit, this.GraphicGroupNumber);
                });
            }

            /// <summary>
            /// Not called by CopyAssemblyElementsForElement itself; it is run on the returned
            /// Result.
            /// </summary>
            public void UpdateElementsAndDrawConnectorLines()
            {
                this.UpdateCopiedElements();
                this.DrawConnectorLines();
            }
        }

        /// <summary>
        /// Per-run state shared by the private steps. The private constructor and the static entry
        /// point make sure each instance performs exactly one run.
        /// </summary>
        Result result;
        Element element;
        TransformInfo transform;
        AssemblyItemType assemblyItemType;
        List<PostItemType> postItemTypes = new List<PostItemType>();
        List<ConnectorItemType> allConnectorItemTypes;
        Element assemblyElement;
        /// <summary>
        /// Ids of the assembly element and its panels. CopyLabels looks up labels by these ids.
        /// </summary>
        List<string> assemblyAndPanelIds = new List<string>();
        List<LabelItemType> labelItemTypes = new List<LabelItemType>();

        private CopyAssemblyOperation()
        {
        }

        /// <summary>
        /// Resolves the picked element to its assembly element, passing the active model's
        /// connector items to the lookup. A null result ends the run early.
        /// </summary>
        bool TryToFindAndSetAssemblyElement()
        {
            this.assemblyElement = ElementUtility.FindAssemblyElementForElement(element, this.allConnectorItemTypes);
            return (this.assemblyElement != null);
        }

        void SetGraphicGroupNumber()
        {
            // A single new graphic group number per run, used by every copied element and every
            // connector line.
            this.result.GraphicGroupNumber = (uint)ORDSignsApp.microstation.UpdateGraphicGroupNumber();
        }

        void SetAssemblyItemTypeAndPanelIds()
        {
            this.assemblyItemType = new AssemblyItemType(this.assemblyElement);
            this.assemblyAndPanelIds = ElementUtility.GetAssemblyAndPanelIds(this.assemblyElement);
        }

        void SetAssemblyNames()
        {
            this.result.OldAssemblyName = this.assemblyItemType.Name;
            this.result.NewAssemblyName = PeltelinSigns.GetNextAssemblyName(this.assemblyItemType.Name);
        }

        void CopyAssemblyItemType()
        {
            this.result.AssemblyItemTypeCopy = ElementUtility.Copy(this.assemblyItemType, this.transform, this.result.GraphicGroupNumber);
            this.result.AssemblyItemTypeCopy.Name = this.result.NewAssemblyName;
            // A "Panel and Post Combined" copy carries the post item too.
            PostItemType combinedPostItemType = new PostItemType(this.result.AssemblyItemTypeCopy.Element);
            // Only when the copied element also reads as a valid post item does its post data get
            // the new assembly name.
            if (combinedPostItemType.IsValid)
            {
                combinedPostItemType.AssemblyName = this.result.NewAssemblyName;
            }
            this.result.CopiedElements.Add(this.result.AssemblyItemTypeCopy.Element);
        }

        void UpdateCopiedPanelAssemblyNames()
        {
            // Each child of the copied cell that is a valid panel item gets the new assembly name
            // in its item data and as its cell name. Other children are left exactly as copied.
            foreach (Element elem in this.result.AssemblyItemTypeCopy.Element.GetChildren())
            {
                PanelItemType panelItemType = new PanelItemType(elem);
                if (panelItemType.IsValid)
                {
                    panelItemType.AssemblyName = this.result.NewAssemblyName;
                    ElementUtility.ChangeCellName(elem, this.result.NewAssemblyName);
                }
            }
        }

        /// <summary>
        /// Points a copied label at the matching copy rather than the original. A label whose id is
        /// the original assembly's gets the copied assembly's id. A label on a panel gets the id of
        /// the copied panel at the same location, because the copy's panels have new element ids.
        /// With neither match it returns "", and the copied label keeps an empty id.
        /// </summary>
        string FindLabelSourceId(LabelItemType labelItemType, string id)
        {
            if (labelItemType.Id == this.assemblyItemType.Element.ElementId.ToString())
                return this.result.AssemblyItemTypeCopy.Element.ElementId.ToString();

            PanelItemType sourcePanelItemType = ElementUtility.FindPanelItemTypeForId(this.assemblyItemType, id);
            if (sourcePanelItemType != null)
            {
                var location = sourcePanelItemType.Location;
                PanelItemType destinationPanelItemType = ElementUtility.FindPanelItemTypeForLocation(
                    this.result.AssemblyItemTypeCopy, location);
                if (destinationPanelItemType != null)
                    return destinationPanelItemType.Element.ElementId.ToString();
            }

            return string.Empty;
        }

        void CopyLabels()
        {
            // At most one label per assembly or panel id is copied, because the lookup returns a
            // single label. Its shape, if any, is copied too and relinked to the copied label's
            // element id.
            foreach (string id in this.assemblyAndPanelIds)
            {
                LabelItemType labelItemType = ElementUtility.FindLabelItemTypeForAssemblyId(id, this.labelItemTypes);
                {
                    if (labelItemType != null)
                    {
                        ShapeItemType shapeItemType = ElementUtility.FindShapeItemTypeForLabelItemType(labelItemType);
                        LabelItemType copiedLabelItemType = ElementUtility.Copy(labelItemType, this.transform, this.result.GraphicGroupNumber);
                        string labelSourceId = FindLabelSourceId(labelItemType, id);
                        copiedLabelItemType.Id = labelSourceId;
                        this.result.CopiedElements.Add(copiedLabelItemType.Element);

                        if (shapeItemType != null)
                        {
                            ShapeItemType copiedShapeItemType = ElementUtility.Copy(shapeItemType, this.transform, this.result.GraphicGroupNumber);
                            copiedShapeItemType.LabelId = copiedLabelItemType.Element.ElementId.ToString();
                            this.result.CopiedElements.Add(copiedShapeItemType.Element);
                        }
                    }
                }
            }
        }

        void CopyPosts()
        {
            // Posts are found from the original assembly element. Each copy gets the new assembly
            // name, and its copied label is pointed at the copied post's element id.
            this.postItemTypes = PeltelinSigns.FindAllPostsFromAssemblyElement(this.assemblyElement);
            foreach (PostItemType postItemType in this.postItemTypes)
            {
                var copiedPostItemType = ElementUtility.Copy(postItemType, this.transform, this.result.GraphicGroupNumber);

                copiedPostItemType.AssemblyName = this.result.NewAssemblyName;
                this.result.CopiedElements.Add(copiedPostItemType.Element);
                this.result.CopiedPostItemTypes.Add(copiedPostItemType);

                var labelItemType = ElementUtility.FindLabelItemTypeForPostItemType(postItemType, this.labelItemTypes);
                if (labelItemType != null)
                {
                    var copiedLabelItemType = ElementUtility.Copy(labelItemType, this.transform, this.result.GraphicGroupNumber);
                    copiedLabelItemType.Id = copiedPostItemType.Element.ElementId.ToString();
                    this.result.CopiedElements.Add(copiedLabelItemType.Element);

                    var shapeItemType = ElementUtility.FindShapeItemTypeForLabelItemType(labelItemType);
                    if (shapeItemType != null)
                    {
                        var copiedShapeItemType = ElementUtility.Copy(shapeItemType, this.transform, this.result.GraphicGroupNumber);
                        copiedShapeItemType.LabelId = copiedLabelItemType.Element.ElementId.ToString();
                        this.result.CopiedElements.Add(copiedShapeItemType.Element);
                    }
                }

                ElementUtility.UpdatePostAndLabelStation(copiedPostItemType.Element);
            }
        }

        CopyAssemblyOperation.Result CopyAssemblyElementsForElementOperation(Bentley.DgnPlatformNET.Elements.Element e)
        {
            this.result = new CopyAssemblyOperation.Result();

            this.element = e;
            // The identity transform makes every copy land exactly on top of its original.
            this.transform = new TransformInfo(DTransform3d.Identity);
            this.allConnectorItemTypes = PeltelinSigns.FindConnectorItemTypeInActiveDgnModel();

            // With no assembly element, the empty Result is returned before any graphic group
            // number is taken.
            if (!this.TryToFindAndSetAssemblyElement()) return this.result;

            this.SetGraphicGroupNumber();
            this.SetAssemblyItemTypeAndPanelIds();
   
            // Loaded once per run and searched by both CopyLabels and CopyPosts.
            this.labelItemTypes = ElementUtility.FindLabelItemTypesFromActiveDgnModel();
            // Makes the assembly's alignment current before posts are copied and their stations
            // updated. If the name matches nothing, the previously current alignment stays in
            // place.
            AlignmentUtility.SetCurrentAlignmentFromName(this.assemblyItemType.Alignment);

            this.SetAssemblyNames();
            this.CopyAssemblyItemType();
            this.UpdateCopiedPanelAssemblyNames();
            this.CopyLabels();
            this.CopyPosts();

            return this.result;
        }

        public static CopyAssemblyOperation.Result CopyAssemblyElementsForElement(Bentley.DgnPlatformNET.Elements.Element element)
        {
            CopyAssemblyOperation copyAssemblyOperation = new CopyAssemblyOperation();
            return copyAssemblyOperation.CopyAssemblyElementsForElementOperation(element);
        }

    }
}
