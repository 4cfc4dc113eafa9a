// Stand-in for the CAD host (not the real host): the in-memory design file that both API views
// (Bentley.Interop.MicroStationDGN and Bentley.DgnPlatformNET) read and write. Geometry is kept in
// master units; the .NET view converts to units of resolution with ModelData.UorPerMaster.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;

namespace Bentley.StandIn
{
    public enum ElementKind { Cell, Line, LineString, Arc, Shape, ComplexShape, ComplexString, Text, TextNode }

    public enum ChangeKind { Add, Modify, Delete }

    public class LevelData
    {
        public string Name;
        public int Color;
        public uint Id;
    }

    public class TextStyleData
    {
        public string Name;
        public double Height = 1.0;
        public double Width = 1.0;
        public int Justification;
    }

    public class PropertyData
    {
        public string Name;
        public int TypeKind;
        public object DefaultValue;
        public bool IsArray;
        public int Priority;
    }

    public class ItemTypeData
    {
        public uint Id;
        public string Name;
        public List<PropertyData> Properties = new List<PropertyData>();
    }

    public class ItemTypeLibraryData
    {
        public string Name;
        public uint NextItemTypeId = 1;
        public List<ItemTypeData> ItemTypes = new List<ItemTypeData>();

        public ItemTypeLibraryData Copy() => new ItemTypeLibraryData
        {
            Name = Name,
            NextItemTypeId = NextItemTypeId,
            ItemTypes = ItemTypes.Select(t => new ItemTypeData
            {
                Id = t.Id,
                Name = t.Name,
                Properties = t.Properties.Select(p => new PropertyData { Name = p.Name, TypeKind = p.TypeKind, DefaultValue = p.DefaultValue, IsArray = p.IsArray, Priority = p.Priority }).ToList(),
            }).ToList(),
        };
    }

    /// <summary>An item type instance applied to an element: string values by property name.</summary>
    public class CustomItemData
    {
        public string Library;
        public string ItemType;
        public Dictionary<string, string> Values = new Dictionary<string, string>();

        public CustomItemData Copy() => new CustomItemData { Library = Library, ItemType = ItemType, Values = new Dictionary<string, string>(Values) };
    }

    public class ElementData
    {
        public long Id;
        public ElementKind Kind;
        /// <summary>The model that holds the element (set for children too); null until added.</summary>
        public ModelData Model;
        public ElementData Parent;
        public List<ElementData> Children = new List<ElementData>();
        /// <summary>Line: start, end. LineString/Shape: vertices. Arc: start, middle, end.
        /// Cell, Text, TextNode: the origin.</summary>
        public List<DPoint3d> Points = new List<DPoint3d>();
        public DMatrix3d Rotation = DMatrix3d.Identity;
        public string Name = "";
        public string Level = "Default";
        public int Color;
        public int GraphicGroup;
        public Dictionary<int, List<byte[]>> UserData = new Dictionary<int, List<byte[]>>();
        public string Text = "";
        /// <summary>Text: the enter-data fields within the text.</summary>
        public List<string> EnterData = new List<string>();
        /// <summary>TextNode: its lines.</summary>
        public List<string> TextLines = new List<string>();
        public string TextStyle = "";
        public double TextHeight = 1.0;
        public double TextWidth = 1.0;
        public int Justification;
        public bool IsHole;
        public bool IsPointCell;
        public bool Filled;
        public DVector3d Scale = new DVector3d(1, 1, 1);
        public List<CustomItemData> Items = new List<CustomItemData>();
        public bool Deleted;

        public bool InModel => Model != null && !Deleted;

        public DPoint3d Origin
        {
            get => Points.Count > 0 ? Points[0] : DPoint3d.Zero;
            set { if (Points.Count > 0) Points[0] = value; else Points.Add(value); }
        }

        public ElementData Root => Parent == null ? this : Parent.Root;

        public IEnumerable<ElementData> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in Children)
                foreach (var d in c.SelfAndDescendants())
                    yield return d;
        }

        public ElementData AddChild(ElementData child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        /// <summary>Range over the element's own points (text: its box) and its children.</summary>
        public DRange3d Range
        {
            get
            {
                DRange3d r = DRange3d.NullRange;
                if (Kind == ElementKind.Text || Kind == ElementKind.TextNode)
                {
                    foreach (var p in TextBox())
                        r = r.Extend(p);
                }
                else if (Kind == ElementKind.Arc && Points.Count == 3)
                {
                    foreach (var p in Geometry.ArcSamplePoints(Points[0], Points[1], Points[2], 32))
                        r = r.Extend(p);
                }
                else if (Kind != ElementKind.Cell || Children.Count == 0)
                {
                    foreach (var p in Points)
                        r = r.Extend(p);
                }
                foreach (var c in Children)
                    r = r.Extend(c.Range);
                return r;
            }
        }

        /// <summary>Corners of a text's box: each character TextWidth wide, each line TextHeight high,
        /// from the origin along the text's rotation.</summary>
        public IEnumerable<DPoint3d> TextBox()
        {
            var lines = Kind == ElementKind.TextNode ? TextLines : new List<string> { Text };
            int chars = lines.Count == 0 ? 0 : lines.Max(l => (l ?? "").Length);
            double w = chars * TextWidth, h = Math.Max(1, lines.Count) * TextHeight;
            var o = Origin;
            foreach (var c in new[] { new DVector3d(0, 0, 0), new DVector3d(w, 0, 0), new DVector3d(w, h, 0), new DVector3d(0, h, 0) })
                yield return o + Rotation.Multiply(c);
        }

        /// <summary>Applies the transform to the element's points, rotation and children.</summary>
        public void Transform(DTransform3d t)
        {
            for (int i = 0; i < Points.Count; i++)
                Points[i] = t.Multiply(Points[i]);
            Rotation = t.Matrix * Rotation;
            if (Kind == ElementKind.Text || Kind == ElementKind.TextNode)
            {
                double s = t.Matrix.Multiply(new DVector3d(1, 0, 0)).Magnitude;
                TextHeight *= s;
                TextWidth *= s;
                // The size is kept in TextHeight/TextWidth only; the rotation stays unscaled.
                if (s > 0)
                    Rotation = DMatrix3d.Scale(1 / s) * Rotation;
            }
            if (Kind == ElementKind.Cell)
            {
                Scale = new DVector3d(Scale.X * t.Matrix.Multiply(new DVector3d(1, 0, 0)).Magnitude,
                    Scale.Y * t.Matrix.Multiply(new DVector3d(0, 1, 0)).Magnitude,
                    Scale.Z * t.Matrix.Multiply(new DVector3d(0, 0, 1)).Magnitude);
            }
            foreach (var c in Children)
                c.Transform(t);
        }

        /// <summary>A deep copy that is in no model and has no id yet.</summary>
        public ElementData Copy()
        {
            var e = (ElementData)MemberwiseClone();
            e.Id = 0;
            e.Model = null;
            e.Parent = null;
            e.Deleted = false;
            e.Points = new List<DPoint3d>(Points);
            e.UserData = UserData.ToDictionary(kv => kv.Key, kv => kv.Value.Select(b => (byte[])b.Clone()).ToList());
            e.EnterData = new List<string>(EnterData);
            e.TextLines = new List<string>(TextLines);
            e.Items = Items.Select(i => i.Copy()).ToList();
            e.Children = new List<ElementData>();
            foreach (var c in Children)
                e.AddChild(c.Copy());
            return e;
        }

        /// <summary>Copies the content of another element into this one, keeping this id and model.</summary>
        public void CopyContentFrom(ElementData other)
        {
            var copy = other.Copy();
            Kind = copy.Kind; Points = copy.Points; Rotation = copy.Rotation; Name = copy.Name; Level = copy.Level;
            Color = copy.Color; GraphicGroup = copy.GraphicGroup; UserData = copy.UserData; Text = copy.Text;
            EnterData = copy.EnterData; TextLines = copy.TextLines; TextStyle = copy.TextStyle; TextHeight = copy.TextHeight;
            TextWidth = copy.TextWidth; Justification = copy.Justification; IsHole = copy.IsHole; IsPointCell = copy.IsPointCell;
            Filled = copy.Filled; Scale = copy.Scale; Items = copy.Items;
            Children = new List<ElementData>();
            foreach (var c in copy.Children)
                AddChild(c);
        }

        public CustomItemData FindItem(string library, string itemType) =>
            Items.FirstOrDefault(i => i.Library == library && i.ItemType == itemType);
    }

    public class AttachmentData
    {
        public string LogicalName = "";
        public string FileName = "";
        public ModelData Model;
        public bool IsMissingFile;
        /// <summary>Maps the reference's master-unit coordinates into the parent model's.</summary>
        public DTransform3d ReferenceToMaster = DTransform3d.Identity;
    }

    public class ModelData
    {
        public string Name = "Default";
        public DesignFileData File;
        public double UorPerMaster = 10000.0;
        public DPoint3d GlobalOrigin = DPoint3d.Zero;
        public double AnnotationScale = 1.0;
        public bool Is3D = true;
        public string DefaultLogicalName = "";
        /// <summary>Set on a model that is shown in another model as a reference.</summary>
        public AttachmentData AsAttachment;
        public List<ElementData> Elements = new List<ElementData>();
        public List<AttachmentData> Attachments = new List<AttachmentData>();
        /// <summary>The model's alignments (Host.AddAlignment).</summary>
        public List<AlignmentData> Alignments = new List<AlignmentData>();

        public IEnumerable<ElementData> AllElements() => Elements.SelectMany(e => e.SelfAndDescendants());

        public ElementData Find(long id) => AllElements().FirstOrDefault(e => e.Id == id);

        /// <summary>Adds a top-level element, giving it and its children new ids.</summary>
        public ElementData Add(ElementData e)
        {
            foreach (var d in e.SelfAndDescendants())
            {
                d.Id = File.NextId();
                d.Model = this;
                d.Deleted = false;
            }
            Elements.Add(e);
            Host.RaiseChanged(ChangeKind.Add, e);
            return e;
        }

        public void Delete(ElementData e)
        {
            var root = e.Root;
            if (!Elements.Remove(root))
                return;
            foreach (var d in root.SelfAndDescendants())
                d.Deleted = true;
            Host.RaiseChanged(ChangeKind.Delete, root);
        }

        /// <summary>Puts new content in place of a stored element, keeping its id.</summary>
        public void Replace(ElementData stored, ElementData content)
        {
            if (!ReferenceEquals(stored, content))
                stored.CopyContentFrom(content);
            foreach (var d in stored.SelfAndDescendants())
            {
                if (d.Id == 0)
                    d.Id = File.NextId();
                d.Model = this;
            }
            Host.RaiseChanged(ChangeKind.Modify, stored);
        }
    }

    public class DesignFileData
    {
        private long lastId = 1000;
        public string FileName = "Untitled.dgn";
        public ModelData ActiveModel;
        public List<ModelData> Models = new List<ModelData>();
        public List<LevelData> Levels = new List<LevelData>();
        public List<TextStyleData> TextStyles = new List<TextStyleData>();
        /// <summary>The text style new text takes (key-in "textstyle active").</summary>
        public string ActiveTextStyle = "";
        /// <summary>The rotation of each view by number (View.Rotation); the host side sets it.</summary>
        public Dictionary<int, DMatrix3d> ViewRotations = new Dictionary<int, DMatrix3d>();
        public List<ItemTypeLibraryData> ItemTypeLibraries = new List<ItemTypeLibraryData>();
        public int LastGraphicGroup;
        /// <summary>Master units to meters (1.0: master units are meters).</summary>
        public double MasterUnitsToMeters = 1.0;

        public long NextId() => ++lastId;

        public LevelData FindLevel(string name) => Levels.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

        public LevelData AddLevel(string name, int color = 0)
        {
            var level = FindLevel(name);
            if (level == null)
            {
                level = new LevelData { Name = name, Color = color, Id = (uint)(Levels.Count + 1) };
                Levels.Add(level);
            }
            return level;
        }

        public ModelData AddModel(string name)
        {
            var model = new ModelData { Name = name, File = this };
            Models.Add(model);
            return model;
        }
    }

    /// <summary>The host side of the stand-in: the open design file and what the host records for
    /// a test to read. Other files add the host's user actions (data points, picks, resets).</summary>
    public static partial class Host
    {
        public static DesignFileData File { get; private set; }
        public static ModelData ActiveModel => File.ActiveModel;

        public static readonly List<string> Messages = new List<string>();
        public static readonly List<string> Prompts = new List<string>();
        public static readonly List<string> Commands = new List<string>();
        public static readonly List<string> Keyins = new List<string>();
        public static readonly List<long> Highlighted = new List<long>();
        public static readonly List<string> ViewActions = new List<string>();

        /// <summary>Raised on every add, change and delete of a top-level element.</summary>
        public static event Action<ChangeKind, ElementData> ElementChanged;

        static Host()
        {
            NewDesignFile();
        }

        /// <summary>Opens a new empty design file with one model, a default level and a text style.</summary>
        public static DesignFileData NewDesignFile(string fileName = "Untitled.dgn", double uorPerMaster = 10000.0)
        {
            File = new DesignFileData { FileName = fileName };
            File.ActiveModel = File.AddModel("Default");
            File.ActiveModel.UorPerMaster = uorPerMaster;
            File.AddLevel("Default");
            File.TextStyles.Add(new TextStyleData { Name = "Standard" });
            Messages.Clear(); Prompts.Clear(); Commands.Clear(); Keyins.Clear(); Highlighted.Clear(); ViewActions.Clear();
            OnNewDesignFile();
            return File;
        }

        static partial void OnNewDesignFile();

        internal static void RaiseChanged(ChangeKind kind, ElementData e) => ElementChanged?.Invoke(kind, e);

        /// <summary>Finds an element by id in the active model and its references.</summary>
        public static ElementData FindElement(long id)
        {
            return ActiveModel.Find(id) ?? ActiveModel.Attachments.Select(a => a.Model?.Find(id)).FirstOrDefault(e => e != null);
        }
    }
}
