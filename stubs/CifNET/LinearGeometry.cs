// Stand-in for the CAD host's API, written from the add-in's calls (not the real host): the linear
// geometry of an alignment, a chain of lines and arcs (meters), that projects points onto itself.
using System;
using System.Collections.Generic;
using Bentley.GeometryNET;
using Bentley.StandIn;

namespace Bentley.CifNET.LinearGeometry
{
    public class LinearPoint
    {
        internal LinearPoint(DPoint3d coordinates, double distanceAlong)
        {
            Coordinates = coordinates;
            DistanceAlong = distanceAlong;
        }

        public DPoint3d Coordinates { get; }

        /// <summary>Distance along the geometry from its start to this point.</summary>
        public double DistanceAlong { get; }
    }

    public class LinearElement
    {
        /// <summary>Lines (start, end) and arcs (start, middle, end), in order from the start.</summary>
        internal readonly List<DPoint3d[]> Pieces;

        internal LinearElement(List<DPoint3d[]> pieces)
        {
            Pieces = pieces;
        }

        static double PieceLength(DPoint3d[] piece)
        {
            return piece.Length == 3 ? Geometry.ArcLength(piece[0], piece[1], piece[2]) : piece[0].Distance(piece[1]);
        }

        static DPoint3d PiecePointAt(DPoint3d[] piece, double distance)
        {
            return piece.Length == 3 ? Geometry.ArcPointAtDistance(piece[0], piece[1], piece[2], distance)
                : Geometry.LinePointAtDistance(piece[0], piece[1], distance);
        }

        /// <summary>Foot of the perpendicular from the point on the piece and its signed distance
        /// from the piece's start (negative before the start, above the length after the end).</summary>
        static DPoint3d PieceProject(DPoint3d[] piece, double length, DPoint3d point, out double along)
        {
            if (piece.Length == 2)
            {
                var foot = Geometry.ProjectOnLine(piece[0], piece[1], point, out double fraction);
                along = fraction * length;
                return foot;
            }
            var onCircle = Geometry.ProjectOnArc(piece[0], piece[1], piece[2], point, out along);
            if (along > length && Geometry.ArcCenter(piece[0], piece[1], piece[2], out var center))
            {
                // outside the sweep: before the start when that is nearer than the end
                double circumference = 2 * Math.PI * center.DistanceXY(piece[0]);
                if (circumference - along < along - length)
                {
                    along -= circumference;
                }
            }
            return onCircle;
        }

        /// <summary>The nearest foot of a perpendicular from the point (XY), or at a joint the
        /// point lies beyond both neighbours of; null when the point is off the geometry's ends.
        /// The tolerance is how far past an end a foot may lie.</summary>
        public LinearPoint ProjectPointOnPerpendicular(DPoint3d point, double tolerance)
        {
            LinearPoint best = null;
            double bestDistance = double.MaxValue;
            double start = 0;
            double previousAlong = 0, previousLength = 0;
            for (int i = 0; i < Pieces.Count; i++)
            {
                var piece = Pieces[i];
                double length = PieceLength(piece);
                var foot = PieceProject(piece, length, point, out double along);
                double rawAlong = along;
                if (along >= -tolerance && along <= length + tolerance)
                {
                    if (along < 0 || along > length)
                    {
                        along = Math.Max(0, Math.Min(length, along));
                        foot = PiecePointAt(piece, along);
                    }
                    double distance = foot.DistanceXY(point);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = new LinearPoint(foot, start + along);
                    }
                }
                if (i > 0 && previousAlong > previousLength && rawAlong < 0)
                {
                    double distance = piece[0].DistanceXY(point);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = new LinearPoint(piece[0], start);
                    }
                }
                previousAlong = rawAlong;
                previousLength = length;
                start += length;
            }
            return best;
        }
    }

    public class CircularArc : LinearElement
    {
        internal CircularArc(DPoint3d[] arc)
            : base(new List<DPoint3d[]> { arc })
        {
        }

        DPoint3d[] Arc => Pieces[0];

        public LinearPoint StartPoint => new LinearPoint(Arc[0], 0);

        public LinearPoint EndPoint => new LinearPoint(Arc[2], Length);

        public double Length => Geometry.ArcLength(Arc[0], Arc[1], Arc[2]);

        /// <summary>The point at the distance from the start, offset to the left when positive.</summary>
        public LinearPoint GetPointAtDistanceOffset(double distance, double offset)
        {
            return new LinearPoint(Geometry.ArcPointAtDistance(Arc[0], Arc[1], Arc[2], distance, offset), distance);
        }
    }
}
