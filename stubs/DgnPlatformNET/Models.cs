// Stand-in for the CAD host's API (Bentley.DgnPlatformNET), written from the add-in's calls: models,
// reference attachments, the design file, model info (in units of resolution), levels and view groups,
// all read from the stand-in core (Bentley.StandIn).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.StandIn;

namespace Bentley.DgnPlatformNET
{
    /// <summary>Base of DgnModel and DgnAttachment.</summary>
    public abstract class DgnModelRef
    {
        /// <summary>The stand-in model this reference shows.</summary>
        public abstract ModelData StandInModel { get; }

        public ModelInfo GetModelInfo()
        {
            return new ModelInfo(StandInModel);
        }

        public virtual DgnFile GetDgnFile()
        {
            ModelData model = StandInModel;
            return new DgnFile(model.File, model.AsAttachment?.FileName);
        }

        public abstract DgnModel GetDgnModel();

        public bool IsDgnAttachment => this is DgnAttachment;
    }

    public class DgnModel : DgnModelRef
    {
        private readonly ModelData model;
        private readonly bool followsActive;

        public DgnModel(ModelData model)
        {
            this.model = model;
        }

        private DgnModel()
        {
            followsActive = true;
        }

        /// <summary>The active model of whatever design file the host has open.</summary>
        internal static DgnModel Active() => new DgnModel();

        public override ModelData StandInModel => followsActive ? Host.ActiveModel : model;

        public override DgnFile GetDgnFile()
        {
            return followsActive ? new DgnFile(null, null) : base.GetDgnFile();
        }

        public override DgnModel GetDgnModel() => this;

        public string ModelName => StandInModel.Name;

        /// <summary>The element (top-level or within a cell) with the id, or null.</summary>
        public Element FindElementById(ElementId id)
        {
            return Element.Wrap(StandInModel.Find(id), null);
        }

        public IEnumerable<DgnAttachment> GetDgnAttachments()
        {
            return StandInModel.Attachments.Select(a => new DgnAttachment(a)).ToList();
        }

        /// <summary>
        /// Gives the same elements as GetElements in this stub; in the host GetGraphicElements
        /// leaves out the non-graphic elements that GetElements includes.
        /// </summary>
        public ModelElementsCollection GetGraphicElements()
        {
            return new ModelElementsCollection(StandInModel);
        }

        public ModelElementsCollection GetElements()
        {
            return new ModelElementsCollection(StandInModel);
        }
    }

    public class DgnAttachment : DgnModelRef
    {
        private readonly AttachmentData attachment;

        public DgnAttachment(AttachmentData attachment)
        {
            this.attachment = attachment;
        }

        public AttachmentData StandInAttachment => attachment;

        public override ModelData StandInModel => attachment.Model;

        public override DgnFile GetDgnFile()
        {
            return new DgnFile(attachment.Model?.File, attachment.FileName);
        }

        public override DgnModel GetDgnModel() => new DgnModel(attachment.Model);

        public bool IsMissingFile => attachment.IsMissingFile;

        public string LogicalName => attachment.LogicalName;
    }

    /// <summary>A snapshot of a model's top-level elements, so callers may delete while iterating.</summary>
    public class ModelElementsCollection : IEnumerable<Element>
    {
        private readonly List<Element> elements;

        internal ModelElementsCollection(ModelData model)
        {
            elements = model.Elements.Where(e => !e.Deleted).Select(e => Element.Wrap(e, null)).ToList();
        }

        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ModelInfo
    {
        internal ModelInfo(ModelData model)
        {
            Name = model.Name;
            DefaultRefLogical = model.DefaultLogicalName;
            UorPerMaster = model.UorPerMaster;
            AnnotationScaleFactor = model.AnnotationScale;
            GlobalOrigin = model.GlobalOrigin;
        }

        public string Name { get; }
        public string DefaultRefLogical { get; }
        public double UorPerMaster { get; }
        public double AnnotationScaleFactor { get; }
        /// <summary>In units of resolution.</summary>
        public DPoint3d GlobalOrigin { get; }
    }

    public class DgnFile
    {
        private readonly DesignFileData file;
        private readonly string fileName;

        /// <summary>The given design file; null follows the file the host has open.</summary>
        public DgnFile(DesignFileData file)
            : this(file, null)
        {
        }

        internal DgnFile(DesignFileData file, string fileName)
        {
            this.file = file;
            this.fileName = fileName;
        }

        public DesignFileData StandInFile => file ?? Host.File;

        public string GetFileName()
        {
            return string.IsNullOrEmpty(fileName) ? StandInFile.FileName : fileName;
        }

        public FileLevelCache GetLevelCache()
        {
            return new FileLevelCache(StandInFile);
        }

        public ViewGroupCollection GetViewGroups()
        {
            return new ViewGroupCollection();
        }
    }

    public class FileLevelCache
    {
        private readonly DesignFileData file;

        internal FileLevelCache(DesignFileData file)
        {
            this.file = file;
        }

        public IEnumerable<LevelHandle> GetHandles()
        {
            return file.Levels.Select(l => new LevelHandle(l)).ToList();
        }
    }

    public class LevelHandle
    {
        private readonly LevelData level;

        internal LevelHandle(LevelData level)
        {
            this.level = level;
        }

        public string Name => level.Name;
    }

    public class ViewInformation
    {
        internal int ViewNumber;
    }

    public class ViewGroupCopyOptions
    {
        public string NewName { get; set; }
    }

    /// <summary>Plain: view groups hold no views here; what is done with them is recorded in
    /// Host.ViewActions.</summary>
    public class ViewGroup
    {
        internal string Name;

        internal ViewGroup(string name)
        {
            Name = name;
        }

        /// <summary>
        /// rootModel, createViews and addToFile are ignored in this stub: no views are made and
        /// nothing is added to the file, unlike the host's constructor.
        /// </summary>
        public ViewGroup(DgnModel rootModel, bool createViews, string name, bool addToFile)
            : this(name)
        {
        }

        public void From(ViewGroup source, ViewGroupCopyOptions options)
        {
            if (options?.NewName != null)
                Name = options.NewName;
            Host.ViewActions.Add($"ViewGroup.From {source?.Name} as {Name}");
        }

        /// <summary>
        /// viewInfo is ignored in this stub and only the call is recorded, whereas the host copies
        /// the view settings into that view of the group.
        /// </summary>
        public void SetViewInformation(ViewInformation viewInfo, int viewNumber)
        {
            Host.ViewActions.Add($"ViewGroup.SetViewInformation {Name} view {viewNumber}");
        }
    }

    public class ViewGroupCollection
    {
        internal ViewGroupCollection()
        {
        }

        public ViewInformation GetActiveViewInformation(int viewNumber)
        {
            return new ViewInformation { ViewNumber = viewNumber };
        }

        /// <summary>
        /// A fixed group named "Active" in this stub, not the file's actual active view group as
        /// the host returns.
        /// </summary>
        public ViewGroup GetActive()
        {
            return new ViewGroup("Active");
        }

        public void MakeActive(ViewGroup viewGroup, bool updateViews)
        {
            Host.ViewActions.Add($"ViewGroup.MakeActive {viewGroup.Name}");
        }
    }
}
