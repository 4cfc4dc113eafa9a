// Stand-in for the CAD host's API (Bentley.DgnPlatformNET), written from the add-in's calls: element
// ids, status and drawing enums, prompts, copy context, redraw and highlight agendas. This view works
// in units of resolution (UOR): master-unit points of the stand-in core times ModelData.UorPerMaster,
// plus ModelData.GlobalOrigin (kept in UOR).
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.StandIn;

namespace Bentley.DgnPlatformNET
{
    public struct ElementId
    {
        private readonly long id;

        public ElementId(ref long id)
        {
            this.id = id;
        }

        internal ElementId(long id)
        {
            this.id = id;
        }

        public static implicit operator long(ElementId id) => id.id;

        public static bool operator ==(ElementId a, ElementId b) => a.id == b.id;

        public static bool operator !=(ElementId a, ElementId b) => a.id != b.id;

        public override bool Equals(object obj) => obj is ElementId other && other.id == id;

        public override int GetHashCode() => id.GetHashCode();

        public override string ToString() => id.ToString();
    }

    public enum StatusInt
    {
        Success,
        Error,
    }

    public enum MSElementType
    {
        CellHeader,
        Line,
        LineString,
        Arc,
        Shape,
        ComplexShape,
        ComplexString,
        Text,
        TextNode,
    }

    public enum DgnDrawMode
    {
        Normal,
        TempDraw,
    }

    public enum DrawPurpose
    {
        Dynamics,
    }

    public enum OutputMessagePriority
    {
        Info,
    }

    public enum NotifyTextAttributes
    {
        None,
    }

    public enum OutputMessageAlert
    {
        None,
    }

    /// <summary>Conversions between the core's master units and this view's units of resolution.</summary>
    internal static class Uor
    {
        internal static DPoint3d ToUor(ModelData model, DPoint3d p)
        {
            double u = model.UorPerMaster;
            DPoint3d g = model.GlobalOrigin;
            return new DPoint3d(p.X * u + g.X, p.Y * u + g.Y, p.Z * u + g.Z);
        }

        internal static DPoint3d ToMaster(ModelData model, DPoint3d p)
        {
            double u = model.UorPerMaster;
            DPoint3d g = model.GlobalOrigin;
            return new DPoint3d((p.X - g.X) / u, (p.Y - g.Y) / u, (p.Z - g.Z) / u);
        }

        /// <summary>The master-unit transform that does what the UOR transform does:
        /// p' = (M (p u + G) + t - G) / u = M p + (M G + t - G) / u.</summary>
        internal static DTransform3d ToMaster(ModelData model, DTransform3d t)
        {
            DVector3d g = new DVector3d(model.GlobalOrigin.X, model.GlobalOrigin.Y, model.GlobalOrigin.Z);
            DVector3d translation = (t.Matrix.Multiply(g) + t.Translation - g) * (1.0 / model.UorPerMaster);
            return new DTransform3d(t.Matrix, translation);
        }
    }

    public static class NotificationManager
    {
        /// <summary>
        /// Only records the prompt in Host.Prompts, whereas the host shows it in its prompt field.
        /// </summary>
        public static void OutputPrompt(string prompt)
        {
            Host.Prompts.Add(prompt);
        }
    }

    public class NotifyMessageDetails
    {
        public OutputMessagePriority Priority { get; }
        public string BriefMessage { get; }
        public string DetailedMessage { get; }

        /// <summary>
        /// The attributes and openAlert arguments are ignored in this stub.
        /// </summary>
        public NotifyMessageDetails(OutputMessagePriority priority, string briefMessage, string detailedMessage,
            NotifyTextAttributes attributes, OutputMessageAlert openAlert)
        {
            Priority = priority;
            BriefMessage = briefMessage;
            DetailedMessage = detailedMessage;
        }
    }

    public static class AccuSnap
    {
        public static bool LocateEnabled { get; set; }
        public static bool SnapEnabled { get; set; }
    }

    public class Viewport
    {
        internal Viewport()
        {
        }
    }

    public class TransformInfo
    {
        internal DTransform3d Transform { get; }

        public TransformInfo(DTransform3d transform)
        {
            Transform = transform;
        }
    }

    /// <summary>Temporary drawing: each drawn element's id is recorded in Host.DynamicsDrawn.</summary>
    public class RedrawElems
    {
        public DgnDrawMode DrawMode { get; set; }
        public DrawPurpose DrawPurpose { get; set; }
        public DTransform3d Transform { get; set; } = DTransform3d.Identity;

        /// <summary>
        /// Does nothing in this stub, whereas the host uses it to pick the views that dynamics draw
        /// in.
        /// </summary>
        public void SetDynamicsViewsFromActiveViewSet(Viewport viewport)
        {
        }

        /// <summary>
        /// Only records the element's id. It draws nothing and never reads DrawMode, DrawPurpose or
        /// Transform.
        /// </summary>
        public void DoRedraw(Element element)
        {
            Host.DynamicsDrawn.Add(element.ElementId);
        }
    }

    /// <summary>A set of elements to highlight: Hilite adds their ids to Host.Highlighted, ClearHilite
    /// removes them.</summary>
    public class ElementAgendaDisplayable : IDisposable
    {
        private readonly List<Element> elements = new List<Element>();

        public void Insert(Element element, bool atEnd)
        {
            if (atEnd)
                elements.Add(element);
            else
                elements.Insert(0, element);
        }

        public void Hilite()
        {
            foreach (Element element in elements)
            {
                long id = element.ElementId;
                if (!Host.Highlighted.Contains(id))
                    Host.Highlighted.Add(id);
            }
        }

        public void ClearHilite()
        {
            foreach (Element element in elements)
            {
                long id = element.ElementId;
                Host.Highlighted.RemoveAll(h => h == id);
            }
        }

        public void Dispose()
        {
        }
    }

    public class ElementPropertiesGetter
    {
        private readonly Element element;

        public ElementPropertiesGetter(Element element)
        {
            this.element = element;
        }

        public uint GraphicGroup => (uint)element.StandInData.GraphicGroup;
    }

    /// <summary>Copies elements into a destination model; with WriteElements false the copy is in no
    /// model yet (AddToModel puts it in the destination).</summary>
    public class ElementCopyContext : IDisposable
    {
        private readonly DgnModelRef destination;

        public bool WriteElements { get; set; } = true;
        public bool PreserveElementIds { get; set; }
        public bool DisableAnnotationScaling { get; set; }

        public ElementCopyContext(DgnModelRef destination)
        {
            this.destination = destination;
        }

        /// <summary>
        /// DisableAnnotationScaling is never read in this stub.
        /// </summary>
        public Element DoCopy(Element element)
        {
            ElementData source = element.StandInData;
            ElementData copy = source.Copy();
            if (PreserveElementIds)
            {
                foreach (var pair in source.SelfAndDescendants().Zip(copy.SelfAndDescendants(), (s, c) => new { s, c }))
                    pair.c.Id = pair.s.Id;
            }
            ModelData model = destination.StandInModel;
            if (WriteElements)
            {
                model.Add(copy);
                return Element.Wrap(copy, null);
            }
            return Element.Wrap(copy, model);
        }

        public void Dispose()
        {
        }
    }
}
