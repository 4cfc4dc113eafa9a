// Stand-in for the CAD host's API, written from the add-in's calls (not the real host): the
// geometric model of a design model and its alignments, read from the alignments the host side
// recorded on the model (Host.AddAlignment).
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;
using Bentley.StandIn;

namespace Bentley.CifNET.GeometryModel.SDK
{
    public class ConsensusItem
    {
    }

    public class GeometricModel : ConsensusItem
    {
        private readonly ModelData model;

        internal GeometricModel(ModelData model)
        {
            this.model = model;
        }

        public IEnumerable<Alignment> Alignments => model.Alignments.Select(a => new Alignment(a)).ToList();
    }

    public class Alignment : ConsensusItem
    {
        private readonly AlignmentData data;

        internal Alignment(AlignmentData data)
        {
            this.data = data;
        }

        public string Name => data.Name;

        public Bentley.DgnPlatformNET.DgnModel DgnModel => new Bentley.DgnPlatformNET.DgnModel(data.Model);

        /// <summary>The alignment's geometry in meters, in the coordinates of the model it is seen
        /// in: a referenced model's points go through its attachment transform first, then master
        /// units times the file's master units to meters (PlacementGuide.GetStation converts its
        /// master-unit point with ConvertMasterToMeter before projecting). A single arc is a
        /// CircularArc.</summary>
        public Bentley.CifNET.LinearGeometry.LinearElement LinearGeometry
        {
            get
            {
                double toMeters = Host.File.MasterUnitsToMeters;
                var attachment = data.Model.AsAttachment;
                var pieces = data.Elements.Select(e => e.Points.Select(p =>
                {
                    var q = attachment != null ? attachment.ReferenceToMaster.Multiply(p) : p;
                    return new DPoint3d(q.X * toMeters, q.Y * toMeters, q.Z * toMeters);
                }).ToArray()).ToList();
                if (pieces.Count == 1 && pieces[0].Length == 3)
                {
                    return new Bentley.CifNET.LinearGeometry.CircularArc(pieces[0]);
                }
                return new Bentley.CifNET.LinearGeometry.LinearElement(pieces);
            }
        }
    }
}
