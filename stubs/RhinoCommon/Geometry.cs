// Stand-in for Rhino/RhinoCommon: the geometry types the plug-ins read and write, holding only what
// they call, plus the constructors the host needs to draw.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3d operator *(Vector3d vector, double factor) => new Vector3d(vector.X * factor, vector.Y * factor, vector.Z * factor);

        /// <summary>1 when parallel, -1 when anti-parallel, within one degree; else 0.</summary>
        public int IsParallelTo(Vector3d other)
        {
            double cos = Cos(this, other);
            double limit = Math.Cos(Math.PI / 180);
            return cos >= limit ? 1 : cos <= -limit ? -1 : 0;
        }

        /// <summary>The unsigned angle between two vectors, in radians.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b) => Math.Acos(Math.Clamp(Cos(a, b), -1, 1));

        static double Cos(Vector3d a, Vector3d b) => (a.X * b.X + a.Y * b.Y + a.Z * b.Z) / (a.Length * b.Length);
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d xAxis)
        {
            Origin = origin;
            XAxis = xAxis;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
    }

    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        /// <summary>More than two points, the last equal to the first.</summary>
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) == 0;
    }

    public abstract class GeometryBase { }

    public abstract class Curve : GeometryBase
    {
        public abstract bool IsClosed { get; }
        public bool IsPolyline() => TryGetPolyline(out _);
        public abstract bool TryGetPolyline(out Polyline polyline);

        /// <summary>A polyline approximating the curve: each point on the curve, no segment farther
        /// from it than tolerance nor turning more than angleTolerance (radians), and segments kept
        /// between minimumLength and maximumLength where they can.</summary>
        public abstract PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength);
    }

    public class PolylineCurve : Curve
    {
        readonly Polyline points;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            this.points = new Polyline(points);
        }

        public override bool IsClosed => points.IsClosed;

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = ToPolyline();
            return true;
        }

        public override PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength) => new PolylineCurve(points);

        public Polyline ToPolyline() => new Polyline(points);
    }

    /// <summary>A circle parallel to the XY plane: a curve that is no polyline.</summary>
    public class CircleCurve : Curve
    {
        internal readonly Point3d Center;
        internal readonly double Radius;

        public CircleCurve(Point3d center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        public override bool IsClosed => true;

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            return false;
        }

        /// <summary>Divides the circle into equal segments: as few as tolerance and angleTolerance
        /// allow, then fewer while a segment is shorter than minimumLength, or more while one is
        /// longer than maximumLength.</summary>
        public override PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            double step = Math.Min(angleTolerance, 2 * Math.Acos(Math.Max(-1, 1 - tolerance / Radius)));
            int n = Math.Max(3, (int)Math.Ceiling(2 * Math.PI / step));
            double Chord(int count) => 2 * Radius * Math.Sin(Math.PI / count);
            while (n > 3 && Chord(n) < minimumLength) n--;
            while (maximumLength > 0 && Chord(n) > maximumLength) n++;
            var points = Enumerable.Range(0, n).Select(i => Center + new Vector3d(Radius * Math.Cos(2 * Math.PI * i / n), Radius * Math.Sin(2 * Math.PI * i / n), 0)).ToList();
            points.Add(points[0]);
            return new PolylineCurve(points);
        }
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; }
    }

    public class PointCloud : GeometryBase
    {
        readonly Point3d[] points;

        public PointCloud(IEnumerable<Point3d> points)
        {
            this.points = points.ToArray();
        }

        public Point3d[] GetPoints() => (Point3d[])points.Clone();
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d point)
        {
            Text = text;
            Point = point;
        }

        public Point3d Point { get; }
        public string Text { get; }
    }

    /// <summary>A text on a plane.</summary>
    public class AnnotationBase : GeometryBase
    {
        public AnnotationBase(Plane plane, string plainText)
        {
            Plane = plane;
            PlainText = plainText;
        }

        public Plane Plane { get; }
        public string PlainText { get; }
    }

    public class Hatch : GeometryBase
    {
        readonly Curve outerLoop;
        readonly Curve[] innerLoops;

        public Hatch(Curve outerLoop, IEnumerable<Curve> innerLoops)
        {
            this.outerLoop = outerLoop;
            this.innerLoops = innerLoops.ToArray();
        }

        /// <summary>The outer loop when outer is true, else the inner loops.</summary>
        public Curve[] Get3dCurves(bool outer) => outer ? new[] { outerLoop } : (Curve[])innerLoops.Clone();
    }
}
