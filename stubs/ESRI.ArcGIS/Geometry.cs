// Stand-in for the host's object library (ESRI.ArcGIS.*): see README.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Polygonize;
using G = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType
    {
        esriGeometryNull, esriGeometryPoint, esriGeometryMultipoint, esriGeometryPolyline, esriGeometryPolygon,
        esriGeometryEnvelope, esriGeometryPath, esriGeometryAny, esriGeometryLine, esriGeometryRing
    }

    public interface GeometryEnvironment { }

    // Spatial references: a code and a name, no projection engine. Codes 4000 to 4999 stand for
    // the geographic systems, which the projected factory method refuses.
    public interface ISpatialReference
    {
        string Name { get; }
        int FactoryCode { get; }
    }

    public interface IProjectedCoordinateSystem : ISpatialReference { }

    public interface IGeographicCoordinateSystem : ISpatialReference { }

    public interface ISpatialReferenceFactory2
    {
        IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int code);
        IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int code);
    }

    public class SpatialReferenceEnvironmentClass : ISpatialReferenceFactory2
    {
        /// <summary>
        /// Unlike ArcObjects, which accepts only codes it knows as projected systems, this stub
        /// refuses just 4000 to 4999 and builds a system for any other integer, such as 0 or a
        /// negative number.
        /// </summary>
        public IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int code)
        {
            if (code >= 4000 && code < 5000)
                throw new ArgumentException("Not a projected coordinate system: " + code);
            return new ProjectedCoordinateSystemClass(code);
        }

        /// <summary>
        /// Any integer is accepted here, whereas ArcObjects fails for a code it does not know as a
        /// geographic system.
        /// </summary>
        public IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int code)
        {
            return new GeographicCoordinateSystemClass(code);
        }
    }

    // Both kinds of coordinate system: an EPSG code and its name.
    public abstract class CoordinateSystemClass : ISpatialReference
    {
        protected CoordinateSystemClass(int code)
        {
            FactoryCode = code;
        }

        public int FactoryCode { get; private set; }

        public string Name
        {
            // ArcObjects gives the system's own name; this stub builds one from the code, so code
            // 3857 gives "EPSG:3857".
            get { return "EPSG:" + FactoryCode; }
        }
    }

    public class GeographicCoordinateSystemClass : CoordinateSystemClass, IGeographicCoordinateSystem
    {
        public GeographicCoordinateSystemClass(int code) : base(code) { }
    }

    public class ProjectedCoordinateSystemClass : CoordinateSystemClass, IProjectedCoordinateSystem
    {
        public ProjectedCoordinateSystemClass(int code) : base(code) { }
    }

    public class UnknownCoordinateSystemClass : ISpatialReference
    {
        public int FactoryCode
        {
            get { return 0; }
        }

        public string Name
        {
            get { return "Unknown"; }
        }
    }

    // Geometry interfaces
    public interface IGeometry
    {
        ISpatialReference SpatialReference { get; set; }
        IEnvelope Envelope { get; }
        esriGeometryType GeometryType { get; }
        bool IsEmpty { get; }
        void SetEmpty();
        void Project(ISpatialReference sr);
    }

    public interface IPoint : IGeometry
    {
        double X { get; set; }
        double Y { get; set; }
        void PutCoords(double x, double y);
    }

    public interface ICurve : IGeometry { }
    public interface IPath : ICurve { }
    public interface IRing : IPath { }
    public interface IPolycurve : ICurve { }
    public interface IPolyline : IPolycurve { }
    public interface IPolygon : IPolycurve { }
    public interface IMultipoint : IGeometry { }

    public interface ILine : ICurve
    {
        IPoint FromPoint { get; set; }
        IPoint ToPoint { get; set; }
    }

    public interface IEnvelope : IGeometry
    {
        double XMin { get; set; }
        double YMin { get; set; }
        double XMax { get; set; }
        double YMax { get; set; }
    }

    public interface IPointCollection
    {
        int PointCount { get; }
        IPoint get_Point(int i);
        void AddPoint(IPoint p, ref object before, ref object after);
    }

    public interface IGeometryCollection
    {
        int GeometryCount { get; }
        IGeometry get_Geometry(int i);
        void AddGeometry(IGeometry g, ref object before, ref object after);
    }

    public interface ITransform2D
    {
        void MoveVector(ILine moveVector);
        void Rotate(IPoint origin, double angle);
    }

    public interface IRelationalOperator
    {
        bool Contains(IGeometry other);
        bool Overlaps(IGeometry other);
        bool Crosses(IGeometry other);
        bool Within(IGeometry other);
        bool Touches(IGeometry other);
    }

    public interface ITopologicalOperator
    {
        void Simplify();
    }

    public interface ITopologicalOperator4 : ITopologicalOperator
    {
        IGeometryCollection Cut2(IPolyline cutter);
    }

    /// <summary>
    /// What all geometry classes share: reference, envelope, clone, move, rotate, and the
    /// relational tests, which NetTopologySuite answers.
    /// </summary>
    public abstract class GeometryBase : IGeometry, IClone, ITransform2D, IRelationalOperator, ITopologicalOperator
    {
        public ISpatialReference SpatialReference { get; set; }
        public abstract esriGeometryType GeometryType { get; }
        public abstract bool IsEmpty { get; }
        public abstract void SetEmpty();
        protected abstract GeometryBase Copy();
        internal abstract IEnumerable<PointClass> Vertices { get; }

        internal virtual IEnumerable<IEnumerable<PointClass>> Paths
        {
            get { return new[] { Vertices }; }
        }

        public virtual IEnvelope Envelope
        {
            get
            {
                EnvelopeClass env = new EnvelopeClass();
                foreach (PointClass p in Vertices.Where(v => !v.IsEmpty))
                    env.Include(p.X, p.Y);
                env.SpatialReference = SpatialReference;
                return env;
            }
        }

        /// <summary>
        /// Only the reference is replaced and the coordinates stay as they are, whereas ArcObjects
        /// converts them into the new system.
        /// </summary>
        public void Project(ISpatialReference sr)
        {
            SpatialReference = sr;
        }

        public IClone Clone()
        {
            GeometryBase copy = Copy();
            copy.SpatialReference = SpatialReference;
            return copy;
        }

        public void MoveVector(ILine moveVector)
        {
            double dx = moveVector.ToPoint.X - moveVector.FromPoint.X, dy = moveVector.ToPoint.Y - moveVector.FromPoint.Y;
            Apply((x, y) => new[] { x + dx, y + dy });
        }

        public void Rotate(IPoint origin, double angle)
        {
            double cos = Math.Cos(angle), sin = Math.Sin(angle), ox = origin.X, oy = origin.Y;
            Apply((x, y) => new[] { ox + (x - ox) * cos - (y - oy) * sin, oy + (x - ox) * sin + (y - oy) * cos });
        }

        internal virtual void Apply(Func<double, double, double[]> f)
        {
            foreach (PointClass p in Vertices.Where(v => !v.IsEmpty))
            {
                double[] xy = f(p.X, p.Y);
                p.PutCoords(xy[0], xy[1]);
            }
        }

        public bool Contains(IGeometry other) => other != null && Nts.ToNts(this).Contains(Nts.ToNts(other));
        public bool Overlaps(IGeometry other) => other != null && Nts.ToNts(this).Overlaps(Nts.ToNts(other));
        public bool Crosses(IGeometry other) => other != null && Nts.ToNts(this).Crosses(Nts.ToNts(other));
        public bool Within(IGeometry other) => other != null && Nts.ToNts(this).Within(Nts.ToNts(other));
        public bool Touches(IGeometry other) => other != null && Nts.ToNts(this).Touches(Nts.ToNts(other));

        public virtual void Simplify()
        {
        }
    }

    public class PointClass : GeometryBase, IPoint
    {
        private double _x = double.NaN, _y = double.NaN;

        public PointClass()
        {
        }

        internal PointClass(double x, double y)
        {
            PutCoords(x, y);
        }

        public double X
        {
            get { return _x; }
            set { _x = value; if (double.IsNaN(_y)) _y = 0; }
        }

        public double Y
        {
            get { return _y; }
            set { _y = value; if (double.IsNaN(_x)) _x = 0; }
        }

        public void PutCoords(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryPoint;
        public override bool IsEmpty => double.IsNaN(_x);
        public override void SetEmpty() { _x = _y = double.NaN; }
        protected override GeometryBase Copy() { return new PointClass { _x = _x, _y = _y }; }
        internal override IEnumerable<PointClass> Vertices => new[] { this };
    }

    public class LineClass : GeometryBase, ILine
    {
        private PointClass _from = new PointClass(), _to = new PointClass();

        public IPoint FromPoint
        {
            get { return _from; }
            set { _from = new PointClass(value.X, value.Y); }
        }

        public IPoint ToPoint
        {
            get { return _to; }
            set { _to = new PointClass(value.X, value.Y); }
        }

        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryLine;
        public override bool IsEmpty => _from.IsEmpty && _to.IsEmpty;
        public override void SetEmpty() { _from.SetEmpty(); _to.SetEmpty(); }
        protected override GeometryBase Copy() { return new LineClass { FromPoint = _from, ToPoint = _to }; }
        internal override IEnumerable<PointClass> Vertices => new[] { _from, _to };
    }

    /// <summary>
    /// A list of points (multipoint, path, ring). Added points are copied.
    /// </summary>
    public abstract class PointListBase : GeometryBase, IPointCollection
    {
        internal List<PointClass> Pts = new List<PointClass>();

        public int PointCount => Pts.Count;
        public IPoint get_Point(int i) { return (IPoint)Pts[i].Clone(); }

        public void AddPoint(IPoint p, ref object before, ref object after)
        {
            Pts.Insert(Nts.Index(before, after, Pts.Count), new PointClass(p.X, p.Y));
        }

        public override bool IsEmpty => Pts.Count == 0;
        public override void SetEmpty() { Pts.Clear(); }
        internal override IEnumerable<PointClass> Vertices => Pts;

        protected override GeometryBase Copy()
        {
            PointListBase copy = (PointListBase)Activator.CreateInstance(GetType());
            copy.Pts = Pts.Select(p => (PointClass)p.Clone()).ToList();
            return copy;
        }
    }

    public class MultipointClass : PointListBase, IMultipoint
    {
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryMultipoint;

        public override void Simplify()
        {
            Pts = Pts.Where(p => !p.IsEmpty).GroupBy(p => new { p.X, p.Y }).Select(g => g.First()).ToList();
        }
    }

    public class PathClass : PointListBase, IPath
    {
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryPath;
    }

    public class RingClass : PathClass, IRing
    {
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryRing;
    }

    /// <summary>
    /// Parts (paths or rings) that are copied in; the points of all parts form the point
    /// collection, and an added point goes to the last part.
    /// </summary>
    public abstract class PartsBase : GeometryBase, IGeometryCollection, IPointCollection, ITopologicalOperator4
    {
        internal List<PathClass> Parts = new List<PathClass>();
        internal abstract PathClass NewPart();

        public int GeometryCount => Parts.Count;
        public IGeometry get_Geometry(int i) { return Parts[i]; }

        public void AddGeometry(IGeometry g, ref object before, ref object after)
        {
            PathClass part = NewPart();
            IPointCollection points = (IPointCollection)g;
            for (int i = 0; i < points.PointCount; i++)
                part.Pts.Add(new PointClass(points.get_Point(i).X, points.get_Point(i).Y));
            part.SpatialReference = SpatialReference;
            Parts.Insert(Nts.Index(before, after, Parts.Count), part);
        }

        public int PointCount => Parts.Sum(p => p.PointCount);
        public IPoint get_Point(int i) { return (IPoint)Vertices.ElementAt(i).Clone(); }

        public void AddPoint(IPoint p, ref object before, ref object after)
        {
            if (Parts.Count == 0)
                Parts.Add(NewPart());
            Parts[Parts.Count - 1].Pts.Add(new PointClass(p.X, p.Y));
        }

        public override bool IsEmpty => PointCount == 0;
        public override void SetEmpty() { Parts.Clear(); }
        internal override IEnumerable<PointClass> Vertices => Parts.SelectMany(p => p.Pts);
        internal override IEnumerable<IEnumerable<PointClass>> Paths => Parts.Select(p => p.Pts);

        protected override GeometryBase Copy()
        {
            PartsBase copy = (PartsBase)Activator.CreateInstance(GetType());
            copy.Parts = Parts.Select(p => (PathClass)p.Clone()).ToList();
            return copy;
        }

        public override void Simplify()
        {
            G.Geometry fixedGeometry = GeometryFixer.Fix(Nts.ToNts(this));
            Parts = Nts.FromNts(Nts.Flat(fixedGeometry), this is PolygonClass, SpatialReference).Parts;
        }

        /// <summary>
        /// A polygon: the faces of its boundary noded with the cutter that lie inside it. A
        /// polyline: its pieces outside the cutter, split where they meet it. What the cutter
        /// does not divide comes back whole, as one piece.
        /// </summary>
        public IGeometryCollection Cut2(IPolyline cutter)
        {
            G.Geometry me = Nts.ToNts(this), blade = Nts.ToNts(cutter);
            List<G.Geometry> pieces;
            if (this is PolygonClass)
            {
                var polygonizer = new Polygonizer();
                polygonizer.Add(me.Boundary.Union(blade));
                pieces = polygonizer.GetPolygons().Where(p => me.Contains(p.InteriorPoint)).ToList();
            }
            else
            {
                pieces = Nts.Flat(me.Difference(blade)).ToList();
            }
            GeometryBagClass bag = new GeometryBagClass();
            if (!me.Intersects(blade) || pieces.Count <= Nts.Flat(me).Count())
                bag.Items.Add((IGeometry)Clone());
            else
                foreach (G.Geometry piece in pieces.OrderBy(p => p.EnvelopeInternal.MinX).ThenBy(p => p.EnvelopeInternal.MinY))
                    bag.Items.Add(Nts.FromNts(new[] { piece }, this is PolygonClass, SpatialReference));
            return bag;
        }
    }

    public class PolylineClass : PartsBase, IPolyline
    {
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryPolyline;
        internal override PathClass NewPart() { return new PathClass(); }
    }

    public class PolygonClass : PartsBase, IPolygon
    {
        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryPolygon;
        internal override PathClass NewPart() { return new RingClass(); }
    }

    /// <summary>
    /// The pieces Cut2 gives.
    /// </summary>
    public class GeometryBagClass : IGeometryCollection
    {
        public List<IGeometry> Items = new List<IGeometry>();
        public int GeometryCount => Items.Count;
        public IGeometry get_Geometry(int i) { return Items[i]; }

        public void AddGeometry(IGeometry g, ref object before, ref object after)
        {
            Items.Insert(Nts.Index(before, after, Items.Count), g);
        }
    }

    public class EnvelopeClass : GeometryBase, IEnvelope
    {
        private double _xMin = double.NaN, _yMin = double.NaN, _xMax = double.NaN, _yMax = double.NaN;

        public double XMin { get { return _xMin; } set { _xMin = value; } }
        public double YMin { get { return _yMin; } set { _yMin = value; } }
        public double XMax { get { return _xMax; } set { _xMax = value; } }
        public double YMax { get { return _yMax; } set { _yMax = value; } }

        public override esriGeometryType GeometryType => esriGeometryType.esriGeometryEnvelope;
        public override bool IsEmpty => double.IsNaN(_xMin) || double.IsNaN(_yMin) || double.IsNaN(_xMax) || double.IsNaN(_yMax);
        public override void SetEmpty() { _xMin = _yMin = _xMax = _yMax = double.NaN; }
        public override IEnvelope Envelope => (IEnvelope)Clone();
        internal override IEnumerable<PointClass> Vertices => Enumerable.Empty<PointClass>();
        protected override GeometryBase Copy() { return new EnvelopeClass { _xMin = _xMin, _yMin = _yMin, _xMax = _xMax, _yMax = _yMax }; }

        internal void Include(double x, double y)
        {
            bool empty = IsEmpty;
            _xMin = empty ? x : Math.Min(_xMin, x);
            _yMin = empty ? y : Math.Min(_yMin, y);
            _xMax = empty ? x : Math.Max(_xMax, x);
            _yMax = empty ? y : Math.Max(_yMax, y);
        }

        internal override void Apply(Func<double, double, double[]> f)
        {
            if (IsEmpty)
                return;
            double[][] corners = { f(_xMin, _yMin), f(_xMin, _yMax), f(_xMax, _yMin), f(_xMax, _yMax) };
            SetEmpty();
            foreach (double[] c in corners)
                Include(c[0], c[1]);
        }
    }

    /// <summary>
    /// Converts between these geometries and NetTopologySuite's.
    /// </summary>
    internal static class Nts
    {
        private static readonly G.GeometryFactory Factory = new G.GeometryFactory();

        internal static int Index(object before, object after, int count)
        {
            if (before is int)
                return Math.Max(0, Math.Min((int)before, count));
            if (after is int)
                return Math.Max(0, Math.Min((int)after + 1, count));
            return count;
        }

        private static G.Coordinate[] Coordinates(IEnumerable<PointClass> points, bool close)
        {
            List<G.Coordinate> c = points.Where(p => !p.IsEmpty).Select(p => new G.Coordinate(p.X, p.Y)).ToList();
            if (close && c.Count > 0 && !c[0].Equals2D(c[c.Count - 1]))
                c.Add(c[0].Copy());
            return c.ToArray();
        }

        internal static G.Geometry ToNts(IGeometry g)
        {
            if (g is PointClass)
                return g.IsEmpty ? Factory.CreatePoint() : Factory.CreatePoint(new G.Coordinate(((PointClass)g).X, ((PointClass)g).Y));
            if (g is EnvelopeClass)
            {
                EnvelopeClass e = (EnvelopeClass)g;
                return e.IsEmpty ? Factory.CreatePolygon() : Factory.ToGeometry(new G.Envelope(e.XMin, e.XMax, e.YMin, e.YMax));
            }
            if (g is MultipointClass)
                return Factory.CreateMultiPointFromCoords(Coordinates(((MultipointClass)g).Pts, false));
            if (g is RingClass || g is PolygonClass)
            {
                // Rings are combined even-odd, so a ring inside another is a hole.
                G.Geometry area = Factory.CreatePolygon();
                foreach (IEnumerable<PointClass> ring in ((GeometryBase)g).Paths)
                {
                    G.Coordinate[] c = Coordinates(ring, true);
                    if (c.Length < 4)
                        continue;
                    G.Geometry p = Factory.CreatePolygon(c);
                    area = area.SymmetricDifference(p.IsValid ? p : GeometryFixer.Fix(p));
                }
                return area;
            }
            if (g is GeometryBase)
            {
                G.LineString[] lines = ((GeometryBase)g).Paths.Select(p => Coordinates(p, false))
                    .Where(c => c.Length > 1).Select(c => Factory.CreateLineString(c)).ToArray();
                return lines.Length == 1 ? (G.Geometry)lines[0] : Factory.CreateMultiLineString(lines);
            }
            throw new ArgumentException("Geometry not supported: " + g);
        }

        internal static IEnumerable<G.Geometry> Flat(G.Geometry g)
        {
            for (int i = 0; i < g.NumGeometries; i++)
            {
                G.Geometry part = g.GetGeometryN(i);
                if (part is G.GeometryCollection)
                {
                    foreach (G.Geometry p in Flat(part))
                        yield return p;
                }
                else if (!part.IsEmpty)
                {
                    yield return part;
                }
            }
        }

        /// <summary>
        /// A polygon of the polygons given (outer rings clockwise, holes counter-clockwise), or a
        /// polyline of the lines given.
        /// </summary>
        internal static PartsBase FromNts(IEnumerable<G.Geometry> parts, bool polygon, ISpatialReference sr)
        {
            PartsBase result = polygon ? (PartsBase)new PolygonClass() : new PolylineClass();
            result.SpatialReference = sr;
            foreach (G.Geometry part in parts)
            {
                if (polygon && part is G.Polygon)
                {
                    G.Polygon p = (G.Polygon)part;
                    result.Parts.Add(Part(result, p.Shell.Coordinates, false));
                    foreach (G.LinearRing hole in p.Holes)
                        result.Parts.Add(Part(result, hole.Coordinates, true));
                }
                else if (!polygon && part is G.LineString)
                {
                    result.Parts.Add(Part(result, part.Coordinates, null));
                }
            }
            return result;
        }

        private static PathClass Part(PartsBase owner, G.Coordinate[] c, bool? counterClockwise)
        {
            if (counterClockwise.HasValue && Orientation.IsCCW(c) != counterClockwise.Value)
                c = c.Reverse().ToArray();
            PathClass part = owner.NewPart();
            part.SpatialReference = owner.SpatialReference;
            part.Pts.AddRange(c.Select(x => new PointClass(x.X, x.Y)));
            return part;
        }
    }
}
