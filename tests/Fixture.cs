/*
 * Builds throwaway GeoJSON folders from a fixed table of feature collections and opens them
 * through gvWorkspaceFactory. It also supplies the filters, points, sets and cursor drains that
 * the tests hand to the plug-in. Data runs from Files through Folder, which writes one
 * name.geojson per requested key, to Properties and Open, which pass the folder path to the
 * factory. The assembly attribute runs the tests one at a time, so process-wide state the tests
 * change, such as console input and registry keys, is never touched by two tests at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace gView.ArcGis.Geodatabase.Tests
{
    /// <summary>
    /// Writes small GeoJSON folders and opens them through the plug-in's factory.
    /// </summary>
    internal static class Fixture
    {
        /// <summary>
        /// Each value is the inner text of a FeatureCollection, written with single quotes that
        /// Folder turns into double quotes, so no value here can hold an apostrophe. Only "points"
        /// names a crs. "many" holds 3000 points with ids 1 to 3000, at x equal to the id and y 0.
        /// </summary>
        private static readonly Dictionary<string, string> Files = new Dictionary<string, string>
        {
            { "points", "'crs':{'type':'name','properties':{'name':'EPSG:31256'}},'features':[" +
                Feature(1, "'NAME':'a','FLOORS':1,'HEIGHT':2.5,'OPEN':true", "Point", "[1,1]") + "," +
                Feature(2, "'NAME':'b','FLOORS':2,'HEIGHT':3.5,'OPEN':false", "Point", "[5,5]") + "," +
                Feature(3, "'NAME':'c','FLOORS':3,'HEIGHT':4.5,'OPEN':true", "Point", "[20,20]") + "]" },
            { "lines", "'features':[" + Feature(1, "'ROAD':'r'", "LineString", "[[0,0],[100,0]]") + "]" },
            { "areas", "'features':[" + Feature(1, "'KIND':'k'", "Polygon", "[[[0,0],[10,0],[10,10],[0,10],[0,0]]]") + "]" },
            { "groups", "'features':[" + Feature(1, "'KIND':'g'", "MultiPoint", "[[1,1],[2,2]]") + "]" },
            { "parcels", "'features':[" + Feature(1, "'KIND':'p'", "MultiPolygon", "[[[[0,0],[1,0],[1,1],[0,0]]],[[[2,2],[3,2],[3,3],[2,2]]]]") + "]" },
            { "many", "'features':[" + string.Join(",", Enumerable.Range(1, 3000).Select(i => Feature(i, "", "Point", "[" + i + ",0]"))) + "]" },
        };

        /// <summary>
        /// Concatenates one feature's JSON; properties is the inside of the properties object, so
        /// "" gives {}. Example: Feature(1, "'ROAD':'r'", "LineString", "[[0,0],[100,0]]") yields
        /// {'type':'Feature','id':1,'properties':{'ROAD':'r'},'geometry':{'type':'LineString','coordinates':[[0,0],[100,0]]}}.
        /// </summary>
        private static string Feature(int id, string properties, string type, string coordinates)
        {
            return "{'type':'Feature','id':" + id + ",'properties':{" + properties + "},'geometry':{'type':'" + type + "','coordinates':" + coordinates + "}}";
        }

        /// <summary>
        /// Every call makes a new folder under the temp path, named by a fresh GUID, so tests never
        /// see each other's files. A name missing from Files throws KeyNotFoundException, and no
        /// names give an empty folder.
        /// </summary>
        public static string Folder(params string[] classes)
        {
            string folder = Path.Combine(Path.GetTempPath(), "gvtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in classes)
                File.WriteAllText(Path.Combine(folder, name + ".geojson"), ("{'type':'FeatureCollection'," + Files[name] + "}").Replace('\'', '"'));
            return folder;
        }

        /// <summary>
        /// The guid property carries the GUID of the GeoJsonDataset type. Layers is set only when
        /// given, as a list such as "points;areas".
        /// </summary>
        public static IPropertySet Properties(string folder, string layers = null)
        {
            IPropertySet properties = new PropertySetClass();
            properties.SetProperty("connectionstring", folder);
            properties.SetProperty("guid", typeof(gView.DataSources.File10.GeoJsonDataset).GUID);
            if (layers != null)
                properties.SetProperty("layers", layers);
            return properties;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the factory hands back any other workspace type.
        /// </summary>
        public static gvFeatureWorkspace Open(string folder, string layers = null)
        {
            return (gvFeatureWorkspace)new gvWorkspaceFactory().Open(Properties(folder, layers), 0);
        }

        /// <summary>
        /// Opens a fresh folder holding one file, and the class of the same name.
        /// </summary>
        public static IFeatureClass Class(string name)
        {
            return Open(Folder(name)).OpenFeatureClass(name);
        }

        /// <summary>
        /// Reads a cursor to its end, which the plug-in's cursors report with null.
        /// </summary>
        public static List<IFeature> All(IFeatureCursor cursor)
        {
            List<IFeature> features = new List<IFeature>();
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
                features.Add(feature);
            return features;
        }

        /// <summary>
        /// The ids keep the cursor's order, which the tests compare exactly.
        /// </summary>
        public static List<int> OIDs(IFeatureCursor cursor)
        {
            return All(cursor).ConvertAll(f => f.OID);
        }

        public static IQueryFilter Where(string whereClause)
        {
            IQueryFilter filter = new QueryFilterClass();
            filter.WhereClause = whereClause;
            return filter;
        }

        /// <summary>
        /// The filter carries only the box and the relation, with no where clause.
        /// </summary>
        public static ISpatialFilter Box(double xmin, double ymin, double xmax, double ymax, esriSpatialRelEnum relation)
        {
            IEnvelope envelope = new EnvelopeClass();
            envelope.XMin = xmin;
            envelope.YMin = ymin;
            envelope.XMax = xmax;
            envelope.YMax = ymax;
            ISpatialFilter filter = new SpatialFilterClass();
            filter.Geometry = envelope;
            filter.SpatialRel = relation;
            return filter;
        }

        public static IPoint Point(double x, double y)
        {
            IPoint point = new PointClass();
            point.PutCoords(x, y);
            return point;
        }

        /// <summary>
        /// Items are added in argument order.
        /// </summary>
        public static ISet Set(params object[] items)
        {
            ISet set = new SetClass();
            foreach (object item in items)
                set.Add(item);
            return set;
        }
    }
}
