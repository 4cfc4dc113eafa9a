// Stand-in for the CAD host (not the real host): the plane geometry both API views compute with:
// arcs through three points, projections onto lines and arcs, intersections, point in polygon.
using System;
using System.Collections.Generic;
using Bentley.GeometryNET;

namespace Bentley.StandIn
{
    public static class Geometry
    {
        /// <summary>Center of the circle through three points (XY), or false when they are in line.</summary>
        public static bool ArcCenter(DPoint3d a, DPoint3d b, DPoint3d c, out DPoint3d center)
        {
            double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
            if (Math.Abs(d) < 1e-12)
            {
                center = a;
                return false;
            }
            double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
            center = new DPoint3d((a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d,
                (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d, a.Z);
            return true;
        }

        /// <summary>Start angle and signed sweep of the arc from start through middle to end.</summary>
        public static void ArcAngles(DPoint3d start, DPoint3d mid, DPoint3d end, DPoint3d center, out double startAngle, out double sweep)
        {
            startAngle = Math.Atan2(start.Y - center.Y, start.X - center.X);
            double m = Normalize(Math.Atan2(mid.Y - center.Y, mid.X - center.X) - startAngle);
            double e = Normalize(Math.Atan2(end.Y - center.Y, end.X - center.X) - startAngle);
            // counter-clockwise when the middle comes before the end going counter-clockwise
            sweep = m <= e ? e : e - 2 * Math.PI;
        }

        static double Normalize(double a)
        {
            while (a < 0) a += 2 * Math.PI;
            while (a >= 2 * Math.PI) a -= 2 * Math.PI;
            return a;
        }

        public static double ArcLength(DPoint3d start, DPoint3d mid, DPoint3d end)
        {
            if (!ArcCenter(start, mid, end, out var c))
                return start.Distance(end);
            ArcAngles(start, mid, end, c, out _, out double sweep);
            return Math.Abs(sweep) * c.DistanceXY(start);
        }

        public static IEnumerable<DPoint3d> ArcSamplePoints(DPoint3d start, DPoint3d mid, DPoint3d end, int count)
        {
            if (!ArcCenter(start, mid, end, out var c))
            {
                yield return start;
                yield return end;
                yield break;
            }
            ArcAngles(start, mid, end, c, out double a0, out double sweep);
            double r = c.DistanceXY(start);
            for (int i = 0; i <= count; i++)
            {
                double a = a0 + sweep * i / count;
                yield return new DPoint3d(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a), start.Z + (end.Z - start.Z) * i / count);
            }
        }

        /// <summary>The point at a distance along the arc from its start (offset to the left when positive).</summary>
        public static DPoint3d ArcPointAtDistance(DPoint3d start, DPoint3d mid, DPoint3d end, double distance, double offset = 0)
        {
            if (!ArcCenter(start, mid, end, out var c))
                return LinePointAtDistance(start, end, distance, offset);
            ArcAngles(start, mid, end, c, out double a0, out double sweep);
            double r = c.DistanceXY(start);
            double a = a0 + Math.Sign(sweep) * distance / r;
            // left of the direction of travel: toward the center on a counter-clockwise arc
            double rr = sweep > 0 ? r - offset : r + offset;
            return new DPoint3d(c.X + rr * Math.Cos(a), c.Y + rr * Math.Sin(a), start.Z);
        }

        public static DPoint3d LinePointAtDistance(DPoint3d start, DPoint3d end, double distance, double offset = 0)
        {
            var dir = new DVector3d(start, end).Normalize();
            var left = new DVector3d(-dir.Y, dir.X, 0);
            return start + dir * distance + left * offset;
        }

        /// <summary>Foot of the perpendicular from the point to the infinite line through a and b (XY).</summary>
        public static DPoint3d ProjectOnLine(DPoint3d a, DPoint3d b, DPoint3d p, out double fraction)
        {
            var ab = new DVector3d(a, b);
            double len2 = ab.X * ab.X + ab.Y * ab.Y;
            fraction = len2 == 0 ? 0 : ((p.X - a.X) * ab.X + (p.Y - a.Y) * ab.Y) / len2;
            return new DPoint3d(a.X + ab.X * fraction, a.Y + ab.Y * fraction, a.Z + ab.Z * fraction);
        }

        /// <summary>Nearest point on the circle of the arc to the point, with its distance along the arc
        /// from the start (may lie outside the arc's sweep).</summary>
        public static DPoint3d ProjectOnArc(DPoint3d start, DPoint3d mid, DPoint3d end, DPoint3d p, out double distanceAlong)
        {
            if (!ArcCenter(start, mid, end, out var c))
            {
                var q = ProjectOnLine(start, end, p, out double f);
                distanceAlong = f * start.Distance(end);
                return q;
            }
            ArcAngles(start, mid, end, c, out double a0, out double sweep);
            double r = c.DistanceXY(start);
            double ap = Math.Atan2(p.Y - c.Y, p.X - c.X);
            double delta = sweep > 0 ? Normalize(ap - a0) : -Normalize(a0 - ap);
            distanceAlong = Math.Abs(delta) * r;
            return new DPoint3d(c.X + r * Math.Cos(ap), c.Y + r * Math.Sin(ap), start.Z);
        }

        /// <summary>Intersection of two segments in XY, or false when they do not meet.</summary>
        public static bool SegmentIntersection(DPoint3d a, DPoint3d b, DPoint3d c, DPoint3d d, out DPoint3d point)
        {
            point = a;
            double den = (b.X - a.X) * (d.Y - c.Y) - (b.Y - a.Y) * (d.X - c.X);
            if (Math.Abs(den) < 1e-12)
                return false;
            double t = ((c.X - a.X) * (d.Y - c.Y) - (c.Y - a.Y) * (d.X - c.X)) / den;
            double u = ((c.X - a.X) * (b.Y - a.Y) - (c.Y - a.Y) * (b.X - a.X)) / den;
            if (t < -1e-9 || t > 1 + 1e-9 || u < -1e-9 || u > 1 + 1e-9)
                return false;
            point = new DPoint3d(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y), a.Z + t * (b.Z - a.Z));
            return true;
        }

        /// <summary>1 inside, 0 on the boundary (within tolerance), -1 outside (XY, even-odd rule).</summary>
        public static int PointInPolygon(DPoint3d p, IList<DPoint3d> polygon, double tolerance)
        {
            int n = polygon.Count;
            for (int i = 0; i < n; i++)
            {
                var a = polygon[i];
                var b = polygon[(i + 1) % n];
                var q = ProjectOnLine(a, b, p, out double f);
                if (f >= 0 && f <= 1 && q.DistanceXY(p) <= tolerance)
                    return 0;
            }
            bool inside = false;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                var a = polygon[i];
                var b = polygon[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside ? 1 : -1;
        }

        /// <summary>Area of a polygon in XY (absolute value).</summary>
        public static double PolygonArea(IList<DPoint3d> polygon)
        {
            double s = 0;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
                s += (polygon[j].X + polygon[i].X) * (polygon[j].Y - polygon[i].Y);
            return Math.Abs(s / 2);
        }

        /// <summary>The segments that make up an element's outline (XY), arcs sampled.</summary>
        public static IEnumerable<(DPoint3d, DPoint3d)> Segments(ElementData e)
        {
            List<DPoint3d> pts;
            switch (e.Kind)
            {
                case ElementKind.Arc:
                    pts = new List<DPoint3d>(ArcSamplePoints(e.Points[0], e.Points[1], e.Points[2], 64));
                    break;
                case ElementKind.Line:
                case ElementKind.LineString:
                case ElementKind.Shape:
                    pts = e.Points;
                    break;
                default:
                    pts = new List<DPoint3d>();
                    break;
            }
            for (int i = 0; i + 1 < pts.Count; i++)
                yield return (pts[i], pts[i + 1]);
            if (e.Kind == ElementKind.Shape && pts.Count > 2 && pts[0] != pts[pts.Count - 1])
                yield return (pts[pts.Count - 1], pts[0]);
            foreach (var c in e.Children)
                foreach (var s in Segments(c))
                    yield return s;
        }
    }
}
