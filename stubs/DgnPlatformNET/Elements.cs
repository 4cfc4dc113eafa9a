// Stand-in for the CAD host's API (Bentley.DgnPlatformNET.Elements), written from the add-in's calls:
// elements over the stand-in core's ElementData, in units of resolution. An element read from a model
// shows the stored data; ApplyTransform first takes a copy (same ids), so the stored element changes
// only through ReplaceInModel.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;
using Bentley.StandIn;

namespace Bentley.DgnPlatformNET.Elements
{
    public abstract class Element
    {
        private static readonly Dictionary<ElementData, IntPtr> handles = new Dictionary<ElementData, IntPtr>();
        private static readonly Dictionary<IntPtr, ElementData> handleData = new Dictionary<IntPtr, ElementData>();
        private static long lastHandle;

        private ElementData data;
        /// <summary>The model the element belongs to while its data is in no model: the copy
        /// destination, the model of the stored element it was copied from, or a new line's model.</summary>
        private ModelData home;
        /// <summary>The stored element this one was copied from by ApplyTransform.</summary>
        private ElementData original;

        protected Element(ElementData data, ModelData home)
        {
            this.data = data;
            this.home = home;
        }

        public ElementData StandInData => data;

        public static Element FromStandIn(ElementData data) => Wrap(data, null);

        internal static Element Wrap(ElementData data, ModelData home)
        {
            if (data == null)
                return null;
            switch (data.Kind)
            {
                case ElementKind.Cell:
                    return new CellHeaderElement(data, home);
                case ElementKind.Text:
                    return new TextElement(data, home);
                case ElementKind.TextNode:
                    return new TextNodeElement(data, home);
                case ElementKind.Line:
                    return new LineElement(data, home);
                default:
                    return new OtherGraphicElement(data, home);
            }
        }

        internal ModelData Model => data.Model ?? home ?? Host.ActiveModel;

        /// <summary>The stored element that this element stands for.</summary>
        private ElementData Stored => original ?? data;

        public ElementId ElementId => new ElementId(data.Id);

        /// <summary>An element of a referenced model is reached through its attachment.</summary>
        public DgnModelRef DgnModelRef => Model.AsAttachment != null ? new DgnAttachment(Model.AsAttachment) : (DgnModelRef)new DgnModel(Model);

        public MSElementType ElementType
        {
            get
            {
                switch (data.Kind)
                {
                    case ElementKind.Cell: return MSElementType.CellHeader;
                    case ElementKind.Line: return MSElementType.Line;
                    case ElementKind.LineString: return MSElementType.LineString;
                    case ElementKind.Arc: return MSElementType.Arc;
                    case ElementKind.Shape: return MSElementType.Shape;
                    case ElementKind.ComplexShape: return MSElementType.ComplexShape;
                    case ElementKind.ComplexString: return MSElementType.ComplexString;
                    case ElementKind.Text: return MSElementType.Text;
                    default: return MSElementType.TextNode;
                }
            }
        }

        public Element ParentElement => Wrap(data.Parent, home);

        public IEnumerable<Element> GetChildren()
        {
            return data.Children.Select(c => Wrap(c, home)).ToList();
        }

        /// <summary>Puts this element's content in place of the stored old element (keeping its id);
        /// this element then stands for the stored one.</summary>
        public StatusInt ReplaceInModel(Element oldElement)
        {
            ElementData target = oldElement.Stored;
            if (!target.InModel)
                return StatusInt.Error;
            var oldIds = new HashSet<long>(target.SelfAndDescendants().Select(d => d.Id));
            target.Model.Replace(target, data);
            // The core gives the new children new ids; children of this element keep theirs.
            foreach (var pair in target.SelfAndDescendants().Zip(data.SelfAndDescendants(), (s, c) => new { s, c }))
            {
                if (pair.c.Id != 0 && oldIds.Contains(pair.c.Id))
                    pair.s.Id = pair.c.Id;
            }
            data = target;
            original = null;
            return StatusInt.Success;
        }

        public StatusInt AddToModel()
        {
            if (data.InModel)
                return StatusInt.Error;
            (home ?? data.Model ?? Host.ActiveModel).Add(data);
            original = null;
            return StatusInt.Success;
        }

        public StatusInt DeleteFromModel()
        {
            ElementData target = Stored;
            if (!target.InModel)
                return StatusInt.Error;
            target.Model.Delete(target);
            return StatusInt.Success;
        }

        /// <summary>Transforms this element (UOR transform); a stored element is first copied, so the
        /// model keeps the stored one until ReplaceInModel.</summary>
        public StatusInt ApplyTransform(TransformInfo transform)
        {
            if (data.InModel)
            {
                original = data;
                home = data.Model;
                data = DetachedCopy(data);
            }
            data.Transform(Uor.ToMaster(Model, transform.Transform));
            return StatusInt.Success;
        }

        private static ElementData DetachedCopy(ElementData stored)
        {
            ElementData copy = stored.Copy();
            foreach (var pair in stored.SelfAndDescendants().Zip(copy.SelfAndDescendants(), (s, c) => new { s, c }))
                pair.c.Id = pair.s.Id;
            copy.Parent = stored.Parent;
            return copy;
        }

        public IntPtr GetNativeElementRef()
        {
            return HandleOf(Stored);
        }

        /// <summary>The element behind a native reference; a deleted element's data is still read.</summary>
        public static Element GetFromElementRef(IntPtr elementRef)
        {
            ElementData stored;
            return handleData.TryGetValue(elementRef, out stored) ? FromStandIn(stored) : null;
        }

        internal static IntPtr HandleOf(ElementData stored)
        {
            IntPtr handle;
            if (!handles.TryGetValue(stored, out handle))
            {
                handle = new IntPtr(++lastHandle);
                handles.Add(stored, handle);
                handleData.Add(handle, stored);
            }
            return handle;
        }
    }

    public abstract class DisplayableElement : Element
    {
        protected DisplayableElement(ElementData data, ModelData home)
            : base(data, home)
        {
        }

        /// <summary>The element's origin in UOR.</summary>
        public void GetSnapOrigin(out DPoint3d origin)
        {
            origin = Uor.ToUor(Model, StandInData.Origin);
        }

        /// <summary>The element's origin in UOR.</summary>
        public void GetTransformOrigin(out DPoint3d origin)
        {
            origin = Uor.ToUor(Model, StandInData.Origin);
        }

        /// <summary>The range of the element and its children in UOR.</summary>
        public void CalcElementRange(out DRange3d range)
        {
            DRange3d master = StandInData.Range;
            range = new DRange3d { Low = Uor.ToUor(Model, master.Low), High = Uor.ToUor(Model, master.High) };
        }
    }

    public class CellHeaderElement : DisplayableElement
    {
        internal CellHeaderElement(ElementData data, ModelData home)
            : base(data, home)
        {
        }

        public DVector3d Scale => StandInData.Scale;
    }

    public class TextElement : DisplayableElement
    {
        internal TextElement(ElementData data, ModelData home)
            : base(data, home)
        {
        }
    }

    public class TextNodeElement : DisplayableElement
    {
        internal TextNodeElement(ElementData data, ModelData home)
            : base(data, home)
        {
        }
    }

    public class LineElement : DisplayableElement
    {
        internal LineElement(ElementData data, ModelData home)
            : base(data, home)
        {
        }

        /// <summary>A line in no model (segment in UOR of the model), with the template's level,
        /// color and graphic group.</summary>
        public LineElement(DgnModel dgnModel, Element templateElement, DSegment3d segment)
            : base(NewLine(dgnModel.StandInModel, templateElement, segment), dgnModel.StandInModel)
        {
        }

        private static ElementData NewLine(ModelData model, Element template, DSegment3d segment)
        {
            var line = new ElementData { Kind = ElementKind.Line };
            line.Points.Add(Uor.ToMaster(model, segment.StartPoint));
            line.Points.Add(Uor.ToMaster(model, segment.EndPoint));
            if (template != null)
            {
                line.Level = template.StandInData.Level;
                line.Color = template.StandInData.Color;
                line.GraphicGroup = template.StandInData.GraphicGroup;
            }
            return line;
        }
    }

    /// <summary>Line strings, arcs, shapes and complex elements.</summary>
    public class OtherGraphicElement : DisplayableElement
    {
        internal OtherGraphicElement(ElementData data, ModelData home)
            : base(data, home)
        {
        }
    }
}
