// Stand-in for the CAD host's API (Bentley.Interop.MicroStationDGN), written from the add-in's
// calls: models, reference attachments, the design file, its levels, text styles and views.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;

namespace Bentley.Interop.MicroStationDGN
{
    public class ElementScanCriteriaClass : ElementScanCriteria
    {
        int? graphicGroup;

        public void IncludeOnlyGraphicGroup(int GraphicGroupNumber) => graphicGroup = GraphicGroupNumber;

        internal bool Matches(Bentley.StandIn.ElementData e) => graphicGroup == null || e.GraphicGroup == graphicGroup.Value;
    }
}

namespace Bentley.StandIn.Interop
{
    internal class ModelReferenceClass : ModelReference
    {
        internal readonly ModelData Model;

        internal ModelReferenceClass(ModelData model) { Model = model; }

        /// <summary>The model as a model reference; a model shown as a reference is its attachment.</summary>
        internal static ModelReference Wrap(ModelData model)
        {
            if (model == null)
                return null;
            return model.AsAttachment != null ? new AttachmentClass(model.AsAttachment) : new ModelReferenceClass(model);
        }

        public string Name => Model.Name;
        public string DefaultLogicalName => Model.DefaultLogicalName;
        public bool Is3D => Model.Is3D;
        public virtual bool IsAttachment => false;
        public double UORsPerMasterUnit => Model.UorPerMaster;
        public virtual DesignFile DesignFile => new DesignFileClass(Model.File ?? Host.File, (Model.File ?? Host.File).FileName);
        public virtual Attachment AsAttachment => null;
        public Attachments Attachments => new AttachmentsClass(Model);
        public ElementCache GraphicalElementCache => new ElementCacheClass(Model);

        /// <summary>Throws when the id is not in this model.</summary>
        public Element GetElementByID64(long ElementID) =>
            ElementClass.Wrap(Model.Find(ElementID)) ?? throw new ArgumentException($"No element {ElementID} in model {Model.Name}.");

        public Element GetElementByID(ref long ElementID) => GetElementByID64(ElementID);

        public Element GetElementByID(long ElementID) => GetElementByID64(ElementID);

        public void AddElement(Element Element) => Model.Add(ElementClass.DataOf(Element));

        /// <summary>The stand-in stores annotations like any other element and scales nothing
        /// itself: the add-in applies the annotation scale when it places them.</summary>
        public void PropagateAnnotationScale()
        {
        }
    }

    internal class AttachmentClass : ModelReferenceClass, Attachment
    {
        internal readonly AttachmentData Data;

        internal AttachmentClass(AttachmentData attachment) : base(attachment.Model) { Data = attachment; }

        public override bool IsAttachment => true;
        public override Attachment AsAttachment => this;

        public override DesignFile DesignFile =>
            new DesignFileClass(Model?.File ?? Host.File, string.IsNullOrEmpty(Data.FileName) ? (Model?.File ?? Host.File).FileName : Data.FileName);

        public string LogicalName => Data.LogicalName;

        public Transform3d GetReferenceToMasterTransform() => Data.ReferenceToMaster;

        /// <summary>Applies the transform after the attachment's reference-to-master transform.</summary>
        public void Transform(ref Transform3d Transform, bool TransformClipElements) =>
            Data.ReferenceToMaster = DTransform3d.Then(Data.ReferenceToMaster, Transform);

        /// <summary>The attachment data is changed in place; there is nothing more to write.</summary>
        public void Rewrite()
        {
        }
    }

    internal class AttachmentsClass : Attachments
    {
        readonly ModelData model;

        internal AttachmentsClass(ModelData model) { this.model = model; }

        public IEnumerator GetEnumerator() => model.Attachments.Select(a => (Attachment)new AttachmentClass(a)).ToList().GetEnumerator();
    }

    internal class ElementCacheClass : ElementCache
    {
        readonly ModelData model;

        internal ElementCacheClass(ModelData model) { this.model = model; }

        /// <summary>The model's top-level elements that meet the criteria.</summary>
        public ElementEnumerator Scan(ElementScanCriteria Criteria) =>
            new ElementEnumeratorClass(model.Elements.Where(e => !e.Deleted && ((ElementScanCriteriaClass)Criteria).Matches(e)));
    }

    internal class DesignFileClass : DesignFile
    {
        readonly DesignFileData file;

        internal DesignFileClass(DesignFileData file, string fileName)
        {
            this.file = file;
            Name = Path.GetFileName(fileName);
        }

        public string Name { get; }
        public Levels Levels => new LevelsClass(file);
        public TextStyles TextStyles => new TextStylesClass(file);
        public Views Views => new ViewsClass();
    }

    internal class LevelsClass : Levels
    {
        readonly DesignFileData file;

        internal LevelsClass(DesignFileData file) { this.file = file; }

        public Level Find(string Name) => LevelClass.Wrap(file.FindLevel(Name));
    }

    internal class LevelClass : Level
    {
        internal readonly LevelData Data;

        LevelClass(LevelData data) { Data = data; }

        internal static Level Wrap(LevelData data) => data == null ? null : new LevelClass(data);

        public int ElementColor => Data.Color;
    }

    internal class TextStylesClass : TextStyles
    {
        readonly DesignFileData file;

        internal TextStylesClass(DesignFileData file) { this.file = file; }

        public IEnumerator GetEnumerator() =>
            file.TextStyles.Select(s => (TextStyle)new TextStyleClass(s.Name, s.Height, s.Width, s.Justification)).ToList().GetEnumerator();
    }

    internal class ViewsClass : Views
    {
        /// <summary>Views are numbered from 1.</summary>
        public View this[int Index] => new ViewClass(Index);
    }

    /// <summary>A view records what is done to it in Host.ViewActions: "view N zoom about (x, y, z)
    /// factor f" and "view N redraw".</summary>
    internal class ViewClass : View
    {
        internal readonly int Number;

        internal ViewClass(int number) { Number = number; }

        /// <summary>Host.File.ViewRotations holds what the host side sets; a view without one is unrotated.</summary>
        public Matrix3d Rotation => Host.File.ViewRotations.TryGetValue(Number, out DMatrix3d rotation) ? rotation : DMatrix3d.Identity;

        public void ZoomAboutPoint(Point3d ZoomPoint, double ZoomFactor) =>
            Host.ViewActions.Add(string.Format(CultureInfo.InvariantCulture, "view {0} zoom about ({1}, {2}, {3}) factor {4}",
                Number, ZoomPoint.X, ZoomPoint.Y, ZoomPoint.Z, ZoomFactor));

        public void Redraw() => Host.ViewActions.Add(string.Format(CultureInfo.InvariantCulture, "view {0} redraw", Number));
    }
}
