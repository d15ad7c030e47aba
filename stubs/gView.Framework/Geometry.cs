// Replacement of the framework library (gView.Framework.*): see README.
using System;
using System.Collections.Generic;

namespace gView.Framework.Geometry
{
    public enum geometryType { Unknown, Point, Multipoint, Polyline, Polygon, Envelope, MultiPolygon, Aggregate }

    public interface IGeometry
    {
        geometryType GeometryType { get; }
        IEnvelope Envelope { get; }
    }

    public interface IPoint : IGeometry
    {
        double X { get; set; }
        double Y { get; set; }
    }

    public interface IPointCollection
    {
        int PointCount { get; }
        IPoint this[int i] { get; }
        void AddPoint(IPoint p);
    }

    public interface IMultiPoint : IGeometry, IPointCollection { }
    public interface IPath : IPointCollection { }
    public interface IRing : IPath { }

    public interface IPolyline : IGeometry
    {
        int PathCount { get; }
        IPath this[int i] { get; }
        void AddPath(IPath p);
    }

    public interface IPolygon : IGeometry
    {
        int RingCount { get; }
        IRing this[int i] { get; }
        void AddRing(IRing r);
    }

    public interface IEnvelope : IGeometry
    {
        double minx { get; set; }
        double miny { get; set; }
        double maxx { get; set; }
        double maxy { get; set; }
    }

    public interface ISpatialReference
    {
        string Name { get; }
    }

    public class SpatialReference : ISpatialReference
    {
        public SpatialReference(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class Point : IPoint
    {
        public Point() { }

        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public geometryType GeometryType => geometryType.Point;
        public IEnvelope Envelope => new Envelope(X, Y, X, Y);
    }

    public class Envelope : IEnvelope
    {
        public Envelope() { }

        public Envelope(double minx, double miny, double maxx, double maxy) { this.minx = minx; this.miny = miny; this.maxx = maxx; this.maxy = maxy; }
        public double minx { get; set; }
        public double miny { get; set; }
        public double maxx { get; set; }
        public double maxy { get; set; }
        public geometryType GeometryType => geometryType.Envelope;
        IEnvelope IGeometry.Envelope => new Envelope(minx, miny, maxx, maxy);

        /// <summary>The bounds of both; either may be null.</summary>
        internal static IEnvelope Union(IEnvelope a, IEnvelope b)
        {
            if (a == null || b == null) return a ?? b;
            return new Envelope(Math.Min(a.minx, b.minx), Math.Min(a.miny, b.miny), Math.Max(a.maxx, b.maxx), Math.Max(a.maxy, b.maxy));
        }
    }

    /// <summary>Points in a row: base of multipoint and path.</summary>
    public class PointCollection : IPointCollection
    {
        private readonly List<IPoint> _points = new List<IPoint>();

        public int PointCount => _points.Count;
        public IPoint this[int i] => _points[i];
        public void AddPoint(IPoint p) { _points.Add(p); }
        public IEnvelope Envelope => Bounds(this);

        /// <summary>The bounds of all points of the parts, null when there is none.</summary>
        internal static IEnvelope Bounds(params IPointCollection[] parts)
        {
            IEnvelope env = null;
            foreach (IPointCollection part in parts)
                for (int i = 0; i < part.PointCount; i++)
                    env = Geometry.Envelope.Union(env, part[i].Envelope);
            return env;
        }
    }

    public class MultiPoint : PointCollection, IMultiPoint
    {
        public geometryType GeometryType => geometryType.Multipoint;
    }

    public class Path : PointCollection, IPath { }

    public class Ring : Path, IRing { }

    public class Polyline : IPolyline
    {
        private readonly List<IPath> _paths = new List<IPath>();

        public int PathCount => _paths.Count;
        public IPath this[int i] => _paths[i];
        public void AddPath(IPath p) { _paths.Add(p); }
        public geometryType GeometryType => geometryType.Polyline;
        public IEnvelope Envelope => PointCollection.Bounds(_paths.ToArray());
    }

    public class Polygon : IPolygon
    {
        private readonly List<IRing> _rings = new List<IRing>();

        public int RingCount => _rings.Count;
        public IRing this[int i] => _rings[i];
        public void AddRing(IRing r) { _rings.Add(r); }
        public geometryType GeometryType => geometryType.Polygon;
        public IEnvelope Envelope => PointCollection.Bounds(_rings.ToArray());
    }
}

namespace gView.Framework.SpatialAlgorithms
{
    using gView.Framework.Geometry;

    public static class Algorithm
    {
        /// <summary>
        /// The point of the line nearest to p (null when the line has no segment); dist is its
        /// distance to p, station its distance along the line from the start (paths counted one
        /// after the other).
        /// </summary>
        public static IPoint Point2PolylineDistance(IPolyline line, IPoint p, out double dist, out double station)
        {
            dist = double.MaxValue;
            station = 0;
            IPoint best = null;
            if (line == null || p == null) return null;

            double start = 0;
            for (int i = 0; i < line.PathCount; i++)
            {
                IPath path = line[i];
                for (int j = 1; j < path.PointCount; j++)
                {
                    IPoint a = path[j - 1], b = path[j];
                    double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy, len = Math.Sqrt(len2);
                    double t = len2 > 0 ? ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2 : 0;
                    t = Math.Max(0, Math.Min(1, t));
                    double x = a.X + t * dx, y = a.Y + t * dy;
                    double d = Math.Sqrt((p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y));
                    if (best == null || d < dist)
                    {
                        best = new Point(x, y);
                        dist = d;
                        station = start + t * len;
                    }
                    start += len;
                }
            }
            if (best == null) dist = 0;
            return best;
        }

        /// <summary>
        /// The part of the line between the stations from and to (a to past the end takes it to
        /// the end); each path gives at most one path of two points or more.
        /// </summary>
        public static IPolyline PolylineSplit(IPolyline line, double from, double to)
        {
            Polyline result = new Polyline();
            if (line == null) return result;

            double start = 0;
            for (int i = 0; i < line.PathCount; i++)
            {
                IPath path = line[i];
                Path part = new Path();
                for (int j = 1; j < path.PointCount; j++)
                {
                    IPoint a = path[j - 1], b = path[j];
                    double len = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                    double s0 = start, s1 = start + len;
                    start = s1;
                    if (s1 < from || s0 > to) continue;

                    Add(part, At(a, b, len, Math.Max(s0, from) - s0));
                    Add(part, At(a, b, len, Math.Min(s1, to) - s0));
                }
                if (part.PointCount > 1) result.AddPath(part);
            }
            return result;
        }

        private static IPoint At(IPoint a, IPoint b, double len, double s)
        {
            if (len <= 0 || s <= 0) return new Point(a.X, a.Y);
            if (s >= len) return new Point(b.X, b.Y);
            return new Point(a.X + (b.X - a.X) * s / len, a.Y + (b.Y - a.Y) * s / len);
        }

        private static void Add(Path path, IPoint p)
        {
            if (path.PointCount > 0)
            {
                IPoint last = path[path.PointCount - 1];
                if (last.X == p.X && last.Y == p.Y) return;
            }
            path.AddPoint(p);
        }
    }
}
