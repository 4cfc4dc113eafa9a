// Stand-in for the CAD host's API, written from the add-in's calls (not the real host): the host
// side of alignments. Host.AddAlignment puts an alignment's line and arc elements into a model and
// records the alignment there; the road-geometry view (Bentley.CifNET.*) reads it back.
using System.Collections.Generic;
using Bentley.GeometryNET;

namespace Bentley.StandIn
{
    /// <summary>A line (start, end) or an arc (start, middle, end) of an alignment, in master units.</summary>
    public class AlignmentSegment
    {
        public ElementKind Kind;
        public DPoint3d[] Points;

        public static AlignmentSegment Line(DPoint3d start, DPoint3d end) =>
            new AlignmentSegment { Kind = ElementKind.Line, Points = new[] { start, end } };

        public static AlignmentSegment Arc(DPoint3d start, DPoint3d mid, DPoint3d end) =>
            new AlignmentSegment { Kind = ElementKind.Arc, Points = new[] { start, mid, end } };
    }

    /// <summary>A named alignment of a model: its line and arc elements, in order from its start.</summary>
    public class AlignmentData
    {
        public string Name;
        public ModelData Model;
        public List<ElementData> Elements = new List<ElementData>();
    }

    public static partial class Host
    {
        /// <summary>Adds a named alignment made of the segments (master units, in order from the
        /// start) to the model: each segment becomes a line or arc element of the model.</summary>
        public static AlignmentData AddAlignment(ModelData model, string name, params AlignmentSegment[] segments)
        {
            var alignment = new AlignmentData { Name = name, Model = model };
            foreach (var segment in segments)
            {
                var element = new ElementData { Kind = segment.Kind };
                element.Points.AddRange(segment.Points);
                alignment.Elements.Add(model.Add(element));
            }
            model.Alignments.Add(alignment);
            return alignment;
        }
    }
}
