// Stand-in for the CAD host's API (Bentley.GeometryNET), written from the add-in's calls: plain
// points, vectors, matrices, transforms and angles with real math.
using System;

namespace Bentley.GeometryNET
{
    public struct DPoint3d
    {
        public double X, Y, Z;

        public DPoint3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public DPoint3d(double x, double y) : this(x, y, 0) { }

        public static DPoint3d Zero => new DPoint3d(0, 0, 0);

        public double Distance(DPoint3d other) => (other - this).Magnitude;
        public double DistanceXY(DPoint3d other) => Math.Sqrt((other.X - X) * (other.X - X) + (other.Y - Y) * (other.Y - Y));

        public static DVector3d operator -(DPoint3d a, DPoint3d b) => new DVector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static DPoint3d operator +(DPoint3d a, DVector3d v) => new DPoint3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static DPoint3d operator -(DPoint3d a, DVector3d v) => new DPoint3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
        public static DPoint3d operator *(DPoint3d a, double s) => new DPoint3d(a.X * s, a.Y * s, a.Z * s);
        public static bool operator ==(DPoint3d a, DPoint3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(DPoint3d a, DPoint3d b) => !(a == b);
        public override bool Equals(object obj) => obj is DPoint3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public struct DVector3d
    {
        public double X, Y, Z;

        public DVector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public DVector3d(DPoint3d start, DPoint3d end) : this(end.X - start.X, end.Y - start.Y, end.Z - start.Z) { }

        public double Magnitude => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DotProduct(DVector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public DVector3d CrossProduct(DVector3d v) => new DVector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public DVector3d Normalize() { double m = Magnitude; return m == 0 ? this : new DVector3d(X / m, Y / m, Z / m); }
        public static DVector3d operator *(DVector3d v, double s) => new DVector3d(v.X * s, v.Y * s, v.Z * s);
        public static DVector3d operator +(DVector3d a, DVector3d b) => new DVector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static DVector3d operator -(DVector3d a, DVector3d b) => new DVector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public struct DSegment3d
    {
        public DPoint3d StartPoint, EndPoint;

        public DSegment3d(DPoint3d start, DPoint3d end) { StartPoint = start; EndPoint = end; }

        public double Length => StartPoint.Distance(EndPoint);
    }

    public struct Angle
    {
        public double Radians { get; private set; }
        public double Degrees => Radians * 180.0 / Math.PI;

        public static Angle FromRadians(double radians) => new Angle { Radians = radians };
        public static Angle FromDegrees(double degrees) => new Angle { Radians = degrees * Math.PI / 180.0 };
        public static Angle operator -(Angle a, Angle b) => FromRadians(a.Radians - b.Radians);
        public static Angle operator +(Angle a, Angle b) => FromRadians(a.Radians + b.Radians);
    }

    /// <summary>Row-major 3x3 matrix: M[row, column].</summary>
    public struct DMatrix3d
    {
        public double[,] M;

        public DMatrix3d(double xx, double xy, double xz, double yx, double yy, double yz, double zx, double zy, double zz)
        {
            M = new double[,] { { xx, xy, xz }, { yx, yy, yz }, { zx, zy, zz } };
        }

        public static DMatrix3d Identity => new DMatrix3d(1, 0, 0, 0, 1, 0, 0, 0, 1);

        public static DMatrix3d Scale(double s) => new DMatrix3d(s, 0, 0, 0, s, 0, 0, 0, s);

        public static DMatrix3d XYRotation(Angle angle) => Rotation(new DVector3d(0, 0, 1), angle.Radians);

        /// <summary>Rotation about an axis through the origin (right hand rule).</summary>
        public static DMatrix3d Rotation(DVector3d axis, double radians)
        {
            DVector3d a = axis.Normalize();
            double c = Math.Cos(radians), s = Math.Sin(radians), t = 1 - c;
            return new DMatrix3d(
                t * a.X * a.X + c, t * a.X * a.Y - s * a.Z, t * a.X * a.Z + s * a.Y,
                t * a.X * a.Y + s * a.Z, t * a.Y * a.Y + c, t * a.Y * a.Z - s * a.X,
                t * a.X * a.Z - s * a.Y, t * a.Y * a.Z + s * a.X, t * a.Z * a.Z + c);
        }

        public double this[int row, int col] => (M ?? Identity.M)[row, col];

        public DVector3d Multiply(DVector3d v) => new DVector3d(
            this[0, 0] * v.X + this[0, 1] * v.Y + this[0, 2] * v.Z,
            this[1, 0] * v.X + this[1, 1] * v.Y + this[1, 2] * v.Z,
            this[2, 0] * v.X + this[2, 1] * v.Y + this[2, 2] * v.Z);

        public static DMatrix3d operator *(DMatrix3d a, DMatrix3d b)
        {
            var r = new DMatrix3d(0, 0, 0, 0, 0, 0, 0, 0, 0);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        r.M[i, j] += a[i, k] * b[k, j];
            return r;
        }

        /// <summary>Angle of the rotated x axis in the XY plane.</summary>
        public double XYAngle => Math.Atan2(this[1, 0], this[0, 0]);

        /// <summary>True when the matrix is a pure rotation about the z axis (no scale, no tilt).</summary>
        public bool IsXYRotation(out double radians)
        {
            radians = XYAngle;
            var r = XYRotation(Angle.FromRadians(radians));
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (Math.Abs(r[i, j] - this[i, j]) > 1e-9)
                        return false;
            return true;
        }
    }

    /// <summary>Affine transform: point' = Matrix * point + Translation.</summary>
    public struct DTransform3d
    {
        public DMatrix3d Matrix;
        public DVector3d Translation;

        public DTransform3d(DMatrix3d matrix, DVector3d translation) { Matrix = matrix; Translation = translation; }

        public static DTransform3d Identity => new DTransform3d(DMatrix3d.Identity, new DVector3d(0, 0, 0));

        public static DTransform3d FromTranslation(DVector3d translation) => new DTransform3d(DMatrix3d.Identity, translation);

        public static DTransform3d FromMatrixAndFixedPoint(DMatrix3d matrix, DPoint3d fixedPoint)
        {
            // p' = M (p - f) + f = M p + (f - M f)
            DVector3d f = new DVector3d(fixedPoint.X, fixedPoint.Y, fixedPoint.Z);
            return new DTransform3d(matrix, f - matrix.Multiply(f));
        }

        public static DTransform3d FromUniformScaleAndFixedPoint(DPoint3d fixedPoint, double scale) =>
            FromMatrixAndFixedPoint(DMatrix3d.Scale(scale), fixedPoint);

        public DPoint3d Multiply(DPoint3d p)
        {
            DVector3d v = Matrix.Multiply(new DVector3d(p.X, p.Y, p.Z)) + Translation;
            return new DPoint3d(v.X, v.Y, v.Z);
        }

        /// <summary>The transform that applies <paramref name="first"/> and then <paramref name="second"/>.</summary>
        public static DTransform3d Then(DTransform3d first, DTransform3d second) =>
            new DTransform3d(second.Matrix * first.Matrix, second.Matrix.Multiply(first.Translation) + second.Translation);

        public static DTransform3d operator *(DTransform3d a, DTransform3d b) => Then(b, a);
    }

    public struct DRange3d
    {
        public DPoint3d Low, High;
        public bool IsNull;

        public static DRange3d NullRange => new DRange3d { IsNull = true };

        public DRange3d Extend(DPoint3d p)
        {
            if (IsNull)
                return new DRange3d { Low = p, High = p };
            return new DRange3d
            {
                Low = new DPoint3d(Math.Min(Low.X, p.X), Math.Min(Low.Y, p.Y), Math.Min(Low.Z, p.Z)),
                High = new DPoint3d(Math.Max(High.X, p.X), Math.Max(High.Y, p.Y), Math.Max(High.Z, p.Z)),
            };
        }

        public DRange3d Extend(DRange3d r) => r.IsNull ? this : Extend(r.Low).Extend(r.High);

        public DPoint3d Center => new DPoint3d((Low.X + High.X) / 2, (Low.Y + High.Y) / 2, (Low.Z + High.Z) / 2);
    }
}
