// Replacement of the framework library (gView.Framework.*): see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using gView.Framework.Carto;
using gView.Framework.Data;
using gView.Framework.FDB;
using gView.Framework.Geometry;
using gView.Framework.UI;
using gView.Framework.UI.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetTopologySuite.IO;
using Nts = NetTopologySuite.Geometries;

namespace gView.DataSources.File10
{
    /// <summary>A folder of GeoJSON files; each *.geojson file is one feature class.</summary>
    [Guid("C2B6CA9B-6D60-43E0-BC99-24F41720DD44")]
    public class GeoJsonDataset : IDataset
    {
        private readonly List<IDatasetElement> _elements = new List<IDatasetElement>();
        private readonly GeoJsonDatabase _database = new GeoJsonDatabase();

        public string ConnectionString { get; set; }

        /// <summary>False for a folder that does not exist; files that do not parse are left out.</summary>
        public bool Open()
        {
            _elements.Clear();
            if (String.IsNullOrWhiteSpace(ConnectionString) || !Directory.Exists(ConnectionString)) return false;

            foreach (string file in Directory.GetFiles(ConnectionString, "*.geojson").OrderBy(f => f, StringComparer.Ordinal))
            {
                try { _elements.Add(new DatasetElement(new GeoJsonFeatureClass(this, file))); }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine(file + ": " + ex.Message); }
            }
            return true;
        }

        public string DatasetName => new DirectoryInfo(ConnectionString ?? ".").Name;
        public string DatasetGroupName => "GeoJSON";
        public List<IDatasetElement> Elements => _elements;
        public object Database => _database;
    }

    /// <summary>Quotes column names for DataTable.Select and writes edits back to the file.</summary>
    public class GeoJsonDatabase : IDatabaseNames, IFeatureUpdater
    {
        public string DbColName(string name) => "[" + name + "]";
        public bool Insert(IFeatureClass fc, IFeature feature) => feature != null && (fc as GeoJsonFeatureClass)?.Edit(feature, 0) == true;
        public bool Update(IFeatureClass fc, IFeature feature) => feature != null && (fc as GeoJsonFeatureClass)?.Edit(feature, 1) == true;
        public bool Delete(IFeatureClass fc, int oid) => (fc as GeoJsonFeatureClass)?.Edit(new Feature { OID = oid }, 2) == true;
    }

    public class GeoJsonFeatureClass : IFeatureClass
    {
        private class Row
        {
            public int Id;
            public Nts.Geometry Geom;
            public Dictionary<string, object> Props = new Dictionary<string, object>();
        }

        private const string RowColumn = "\u0001row";
        private readonly IDataset _dataset;
        private readonly string _path;
        private JObject _doc;
        private List<Row> _rows = new List<Row>();
        private List<IField> _fields = new List<IField>();
        private geometryType _geometryType = geometryType.Unknown;
        private string _firstType;
        private IEnvelope _envelope;
        private ISpatialReference _sr;

        public GeoJsonFeatureClass(IDataset dataset, string path) { _dataset = dataset; _path = path; Load(); }

        public string Name => System.IO.Path.GetFileNameWithoutExtension(_path);
        public IDataset Dataset => _dataset;
        public string IDFieldName => "FID";
        public string ShapeFieldName => "SHAPE";
        public IEnumerable<IField> Fields => _fields;
        public geometryType GeometryType => _geometryType;
        public IEnvelope Envelope => _envelope;
        public ISpatialReference SpatialReference => _sr;
        public int CountFeatures => _rows.Count;

        #region reading

        private void Load()
        {
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(_path)) { DateParseHandling = DateParseHandling.None })
                _doc = JObject.Load(reader);

            // FID: the feature's integer id, else its 1-based position.
            GeoJsonReader geoReader = new GeoJsonReader();
            List<JObject> features = (_doc["features"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            List<Row> rows = new List<Row>();
            for (int pos = 0; pos < features.Count; pos++)
            {
                JToken id = features[pos]["id"];
                Row row = new Row { Id = id != null && id.Type == JTokenType.Integer ? id.Value<int>() : pos + 1 };

                JToken g = features[pos]["geometry"];
                if (g != null && g.Type == JTokenType.Object)
                    row.Geom = geoReader.Read<Nts.Geometry>(g.ToString(Formatting.None));

                JObject props = features[pos]["properties"] as JObject;
                if (props != null)
                    foreach (JProperty p in props.Properties())
                        if (!IsKey(p.Name)) row.Props[p.Name] = ValueOf(p.Value);
                rows.Add(row);
            }
            _rows = rows;

            // Fields: FID, SHAPE, then the properties in order of first appearance, typed from values.
            List<string> names = new List<string>();
            Dictionary<string, FieldType?> types = new Dictionary<string, FieldType?>();
            foreach (Row row in rows)
            {
                foreach (KeyValuePair<string, object> kv in row.Props)
                {
                    if (!types.ContainsKey(kv.Key))
                    {
                        names.Add(kv.Key);
                        types[kv.Key] = null;
                    }
                    FieldType? t = TypeOf(kv.Value), old = types[kv.Key];
                    if (t == null || old == null || old == t) types[kv.Key] = t ?? old;
                    else if (Numeric(old.Value) && Numeric(t.Value))
                        types[kv.Key] = old == FieldType.Double || t == FieldType.Double ? FieldType.Double : FieldType.biginteger;
                    else types[kv.Key] = FieldType.String;
                }
            }
            _fields = new List<IField> { new Field(IDFieldName, FieldType.ID), new Field(ShapeFieldName, FieldType.Shape) };
            foreach (string name in names) _fields.Add(new Field(name, types[name] ?? FieldType.String));

            // Geometry type from the first feature with a shape; an empty class keeps the type it had.
            Row first = rows.FirstOrDefault(r => r.Geom != null);
            if (first != null)
            {
                _firstType = first.Geom.GeometryType;
                switch (_firstType)
                {
                    case "Point": _geometryType = geometryType.Point; break;
                    case "MultiPoint": _geometryType = geometryType.Multipoint; break;
                    case "LineString":
                    case "MultiLineString": _geometryType = geometryType.Polyline; break;
                    case "Polygon": _geometryType = geometryType.Polygon; break;
                    case "MultiPolygon": _geometryType = geometryType.MultiPolygon; break;
                    default: _geometryType = geometryType.Aggregate; break;
                }
            }

            _envelope = null;
            foreach (Row row in rows)
                if (row.Geom != null && !row.Geom.IsEmpty)
                {
                    Nts.Envelope e = row.Geom.EnvelopeInternal;
                    _envelope = gView.Framework.Geometry.Envelope.Union(_envelope, new gView.Framework.Geometry.Envelope(e.MinX, e.MinY, e.MaxX, e.MaxY));
                }

            // {"type":"name","properties":{"name":"EPSG:31256"}}, also urn:ogc:def:crs:EPSG::31256.
            _sr = null;
            string crs = (string)_doc.SelectToken("crs.properties.name", false);
            if (!String.IsNullOrWhiteSpace(crs))
            {
                Match m = Regex.Match(crs, @"EPSG:+(\d+)\s*$", RegexOptions.IgnoreCase);
                _sr = new SpatialReference(m.Success ? "EPSG:" + m.Groups[1].Value : crs.Trim());
            }
        }

        private bool IsKey(string name) =>
            String.Equals(name, IDFieldName, StringComparison.OrdinalIgnoreCase) || String.Equals(name, ShapeFieldName, StringComparison.OrdinalIgnoreCase);

        private static object Get(Row row, string name) => row.Props.TryGetValue(name, out object v) ? v : null;

        private static object ValueOf(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                case JTokenType.Integer:
                case JTokenType.Float:
                case JTokenType.Boolean:
                case JTokenType.String: return ((JValue)t).Value;
                default: return t.ToString(Formatting.None);
            }
        }

        private static FieldType? TypeOf(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is bool) return FieldType.boolean;
            if (v is long || v is int || v is short || v is byte)
                return Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue ? FieldType.integer : FieldType.biginteger;
            if (v is double || v is float || v is decimal) return FieldType.Double;
            return FieldType.String;
        }

        private static bool Numeric(FieldType t) => t == FieldType.integer || t == FieldType.biginteger || t == FieldType.Double;

        /// <summary>The value as the field type gives it: integer int, biginteger long, Double double.</summary>
        private static object Norm(object v, FieldType t)
        {
            if (v == null || v is DBNull) return null;
            try
            {
                switch (t)
                {
                    case FieldType.integer: return Convert.ToInt32(v, CultureInfo.InvariantCulture);
                    case FieldType.biginteger: return Convert.ToInt64(v, CultureInfo.InvariantCulture);
                    case FieldType.Double: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    case FieldType.boolean: return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
                    default: return Convert.ToString(v, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception) { return null; }
        }

        #endregion

        #region querying

        /// <summary>
        /// Fresh features with all fields. The where clause (and a row-ID filter's ID list) goes
        /// through DataTable.Select over FID and the properties. A spatial filter keeps the features
        /// whose shape stands in the relation to the filter geometry, read as "filter geometry
        /// [relation] feature shape", as the plug-in's edit cache reads it: Contains = the filter
        /// geometry contains the feature, Within = the filter geometry lies within the feature;
        /// the envelope relations compare the two envelopes.
        /// </summary>
        public IFeatureCursor GetFeatures(IQueryFilter filter)
        {
            IEnumerable<Row> rows = _rows;
            if (filter == null) return new Cursor(this, rows.ToList());

            List<string> clauses = new List<string>();
            if (filter is IRowIDFilter) clauses.Add(((IRowIDFilter)filter).RowIDWhereClause);
            if (!String.IsNullOrWhiteSpace(filter.WhereClause)) clauses.Add(filter.WhereClause);
            if (clauses.Count > 0)
            {
                System.Data.DataTable table = new System.Data.DataTable();
                table.Columns.Add(RowColumn, typeof(int));
                table.Columns.Add(IDFieldName, typeof(int));
                foreach (IField f in _fields.Skip(2))
                    table.Columns.Add(f.name, f.type == FieldType.integer ? typeof(int) : f.type == FieldType.biginteger ? typeof(long) :
                        f.type == FieldType.Double ? typeof(double) : f.type == FieldType.boolean ? typeof(bool) : typeof(string));
                for (int i = 0; i < _rows.Count; i++)
                {
                    System.Data.DataRow dr = table.NewRow();
                    dr[RowColumn] = i;
                    dr[IDFieldName] = _rows[i].Id;
                    foreach (IField f in _fields.Skip(2))
                        dr[f.name] = Norm(Get(_rows[i], f.name), f.type) ?? DBNull.Value;
                    table.Rows.Add(dr);
                }
                string where = "(" + String.Join(") AND (", clauses) + ")";
                rows = table.Select(where.Replace("\"", "")).Select(dr => _rows[(int)dr[RowColumn]]).ToList();
            }

            ISpatialFilter sf = filter as ISpatialFilter;
            if (sf != null && sf.Geometry != null)
            {
                Nts.Geometry g = NtsConvert.FromGView(sf.Geometry, false, false);
                spatialRelation rel = sf.SpatialRelation;
                rows = rows.Where(r => g != null && r.Geom != null && !r.Geom.IsEmpty && Test(rel, g, r.Geom)).ToList();
            }
            return new Cursor(this, rows.ToList());
        }

        private static bool Test(spatialRelation rel, Nts.Geometry filter, Nts.Geometry shape)
        {
            switch (rel)
            {
                case spatialRelation.SpatialRelationEnvelopeIntersects:
                case spatialRelation.SpatialRelationMapEnvelopeIntersects: return filter.EnvelopeInternal.Intersects(shape.EnvelopeInternal);
                case spatialRelation.SpatialRelationContains: return filter.Contains(shape);
                case spatialRelation.SpatialRelationWithin: return filter.Within(shape);
                case spatialRelation.SpatialRelationCrosses: return filter.Crosses(shape);
                case spatialRelation.SpatialRelationOverlaps: return filter.Overlaps(shape);
                case spatialRelation.SpatialRelationTouches: return filter.Touches(shape);
                default: return filter.Intersects(shape);
            }
        }

        private Feature ToFeature(Row row)
        {
            Feature feature = new Feature { OID = row.Id, Shape = NtsConvert.ToGView(row.Geom) };
            feature.Fields.Add(new FieldValue(IDFieldName, row.Id));
            foreach (IField f in _fields.Skip(2))
                feature.Fields.Add(new FieldValue(f.name, Norm(Get(row, f.name), f.type)));
            return feature;
        }

        private class Cursor : IFeatureCursor
        {
            private readonly GeoJsonFeatureClass _fc;
            private List<Row> _rows;
            private int _pos;

            public Cursor(GeoJsonFeatureClass fc, List<Row> rows) { _fc = fc; _rows = rows; }
            public IFeature NextFeature => _rows != null && _pos < _rows.Count ? _fc.ToFeature(_rows[_pos++]) : null;
            public void Dispose() { _rows = null; }
        }

        #endregion

        #region editing

        /// <summary>
        /// mode 0 insert (new OID past the largest, set on the feature), 1 update by OID, 2 delete
        /// by OID; then the file is rewritten and read again. Insert and update take the shape and
        /// the feature's field values except FID and SHAPE; a null value is left out when no such
        /// property exists yet; update keeps stored properties the feature does not carry.
        /// </summary>
        internal bool Edit(IFeature feature, int mode)
        {
            List<Row> rows = new List<Row>(_rows);
            int index = rows.FindIndex(r => r.Id == feature.OID);
            if (mode != 0 && index < 0) return false;
            if (mode == 2)
            {
                rows.RemoveAt(index);
            }
            else
            {
                Row row = new Row { Id = mode == 0 ? rows.Select(r => r.Id).DefaultIfEmpty(0).Max() + 1 : feature.OID };
                if (mode == 1) row.Props = new Dictionary<string, object>(rows[index].Props);
                row.Geom = NtsConvert.FromGView(feature.Shape, _firstType == "MultiLineString", _geometryType == geometryType.MultiPolygon);
                foreach (FieldValue fv in feature.Fields)
                {
                    if (fv == null || String.IsNullOrEmpty(fv.Name) || IsKey(fv.Name)) continue;
                    IField field = _fields.Skip(2).FirstOrDefault(f => f.name == fv.Name) ??
                        _fields.Skip(2).FirstOrDefault(f => String.Equals(f.name, fv.Name, StringComparison.OrdinalIgnoreCase));
                    object value = fv.Value is DBNull ? null : fv.Value;
                    if (value == null && field == null) continue;
                    row.Props[field != null ? field.name : fv.Name] = value;
                }
                if (mode == 0) rows.Add(row);
                else rows[index] = row;
                if (mode == 0) feature.OID = row.Id;
            }
            Save(rows);
            return true;
        }

        private void Save(List<Row> rows)
        {
            GeoJsonWriter writer = new GeoJsonWriter();
            JArray features = new JArray();
            foreach (Row row in rows)
            {
                JObject props = new JObject();
                foreach (KeyValuePair<string, object> kv in row.Props)
                    props[kv.Key] = kv.Value == null ? JValue.CreateNull() : JToken.FromObject(kv.Value);
                features.Add(new JObject
                {
                    { "type", "Feature" },
                    { "id", row.Id },
                    { "properties", props },
                    { "geometry", row.Geom == null ? JValue.CreateNull() : JToken.Parse(writer.Write(row.Geom)) }
                });
            }
            // The other members, such as crs, stay as they were.
            _doc.Remove("bbox");
            _doc["features"] = features;
            File.WriteAllText(_path, _doc.ToString(Formatting.Indented));
            Load();
        }

        #endregion
    }

    /// <summary>Geometry between NetTopologySuite and the framework's types.</summary>
    internal static class NtsConvert
    {
        private static readonly Nts.GeometryFactory Factory = new Nts.GeometryFactory();

        /// <summary>Multipolygons come as one polygon with all rings, multilines as one polyline with all paths.</summary>
        public static IGeometry ToGView(Nts.Geometry g)
        {
            if (g == null || g.IsEmpty) return null;
            if (g is Nts.Point) return new Point(((Nts.Point)g).X, ((Nts.Point)g).Y);
            if (g is Nts.MultiPoint)
            {
                MultiPoint mp = new MultiPoint();
                foreach (Nts.Coordinate c in g.Coordinates) mp.AddPoint(new Point(c.X, c.Y));
                return mp;
            }
            if (g is Nts.LineString || g is Nts.MultiLineString)
            {
                Polyline line = new Polyline();
                for (int i = 0; i < g.NumGeometries; i++) line.AddPath(Fill(new gView.Framework.Geometry.Path(), g.GetGeometryN(i).Coordinates));
                return line;
            }
            if (g is Nts.Polygon || g is Nts.MultiPolygon)
            {
                Polygon poly = new Polygon();
                for (int i = 0; i < g.NumGeometries; i++)
                {
                    Nts.Polygon part = (Nts.Polygon)g.GetGeometryN(i);
                    poly.AddRing(Fill(new Ring(), part.ExteriorRing.Coordinates));
                    foreach (Nts.LineString hole in part.InteriorRings) poly.AddRing(Fill(new Ring(), hole.Coordinates));
                }
                return poly;
            }
            return null;
        }

        private static T Fill<T>(T path, Nts.Coordinate[] coords) where T : IPointCollection
        {
            foreach (Nts.Coordinate c in coords) path.AddPoint(new Point(c.X, c.Y));
            return path;
        }

        private static Nts.Coordinate[] Coords(IPointCollection pc)
        {
            List<Nts.Coordinate> coords = new List<Nts.Coordinate>();
            for (int i = 0; i < pc.PointCount; i++)
                if (pc[i] != null && !double.IsNaN(pc[i].X) && !double.IsNaN(pc[i].Y)) coords.Add(new Nts.Coordinate(pc[i].X, pc[i].Y));
            return coords.ToArray();
        }

        /// <summary>
        /// Null for an empty geometry. Polygon rings nest by containment: a ring inside an odd
        /// number of others is a hole of the smallest shell around it.
        /// </summary>
        public static Nts.Geometry FromGView(IGeometry g, bool multiLine, bool multiPolygon)
        {
            if (g is IPoint)
            {
                IPoint p = (IPoint)g;
                return double.IsNaN(p.X) || double.IsNaN(p.Y) ? null : Factory.CreatePoint(new Nts.Coordinate(p.X, p.Y));
            }
            if (g is IMultiPoint)
            {
                Nts.Coordinate[] coords = Coords((IMultiPoint)g);
                return coords.Length == 0 ? null : Factory.CreateMultiPointFromCoords(coords);
            }
            if (g is IEnvelope)
            {
                IEnvelope e = (IEnvelope)g;
                return Factory.ToGeometry(new Nts.Envelope(e.minx, e.maxx, e.miny, e.maxy));
            }
            if (g is IPolyline)
            {
                IPolyline line = (IPolyline)g;
                List<Nts.LineString> lines = new List<Nts.LineString>();
                for (int i = 0; i < line.PathCount; i++)
                {
                    Nts.Coordinate[] coords = Coords(line[i]);
                    if (coords.Length > 1) lines.Add(Factory.CreateLineString(coords));
                }
                if (lines.Count == 0) return null;
                return lines.Count == 1 && !multiLine ? (Nts.Geometry)lines[0] : Factory.CreateMultiLineString(lines.ToArray());
            }
            if (g is IPolygon)
            {
                IPolygon polygon = (IPolygon)g;
                List<Nts.LinearRing> rings = new List<Nts.LinearRing>();
                for (int i = 0; i < polygon.RingCount; i++)
                {
                    List<Nts.Coordinate> coords = Coords(polygon[i]).ToList();
                    if (coords.Count > 0 && !coords[0].Equals2D(coords[coords.Count - 1])) coords.Add(coords[0].Copy());
                    if (coords.Count > 3) rings.Add(Factory.CreateLinearRing(coords.ToArray()));
                }
                Nts.Polygon[] simple = rings.Select(r => Factory.CreatePolygon(r)).ToArray();
                Func<int, int, bool> inside = (i, j) => i != j && simple[j].Area > simple[i].Area && simple[j].Contains(simple[i].InteriorPoint);
                int[] depth = simple.Select((s, i) => Enumerable.Range(0, simple.Length).Count(j => inside(i, j))).ToArray();
                List<int> shells = Enumerable.Range(0, simple.Length).Where(i => depth[i] % 2 == 0).ToList();
                Nts.Polygon[] parts = shells.Select(s => Factory.CreatePolygon(rings[s], Enumerable.Range(0, simple.Length)
                    .Where(h => depth[h] % 2 == 1 && shells.Where(o => inside(h, o)).OrderBy(o => simple[o].Area).FirstOrDefault() == s && inside(h, s))
                    .Select(h => rings[h]).ToArray())).ToArray();
                if (parts.Length == 0) return null;
                return parts.Length == 1 && !multiPolygon ? (Nts.Geometry)parts[0] : Factory.CreateMultiPolygon(parts);
            }
            return null;
        }
    }

    /// <summary>
    /// The add-data tool. Standing in for the framework's picker dialog, it reads one line, a data
    /// set folder, from standard input and puts the opened GeoJSON data set and its feature
    /// classes into the event's map; an empty line, the end of input or a folder that does not
    /// open adds nothing.
    /// </summary>
    [Guid("11BA5E40-A537-4651-B475-5C7C2D65F36E")]
    public class AddDataTool : ITool
    {
        public void OnEvent(object mapEvent)
        {
            MapEvent e = mapEvent as MapEvent;
            if (e == null || e.Map == null) return;

            string line = Console.In.ReadLine();
            if (line == null) return;
            line = line.Trim().Trim('"');
            if (line.Length == 0) return;

            GeoJsonDataset dataset = new GeoJsonDataset { ConnectionString = line };
            if (!dataset.Open()) return;

            e.Map.AddDataset(dataset);
            e.Map.MapElements.AddRange(dataset.Elements);
        }
    }
}
