// Replacement of the framework library (gView.Framework.*): see README.
using System;
using System.Collections.Generic;
using gView.Framework.Geometry;

namespace gView.Framework.Data
{
    public interface IDataset
    {
        string ConnectionString { get; set; }
        bool Open();
        string DatasetName { get; }
        string DatasetGroupName { get; }
        List<IDatasetElement> Elements { get; }
        object Database { get; }
    }

    public interface IDatasetElement
    {
        IClass Class { get; }
    }

    public class DatasetElement : IDatasetElement
    {
        public DatasetElement(IClass c) { Class = c; }
        public IClass Class { get; private set; }
    }

    public interface IClass
    {
        string Name { get; }
        IDataset Dataset { get; }
    }

    public interface IFeatureClass : IClass
    {
        string IDFieldName { get; }
        string ShapeFieldName { get; }
        IEnumerable<IField> Fields { get; }
        geometryType GeometryType { get; }
        IEnvelope Envelope { get; }
        ISpatialReference SpatialReference { get; }
        int CountFeatures { get; }
        IFeatureCursor GetFeatures(IQueryFilter filter);
    }

    public enum FieldType { ID, Shape, biginteger, integer, smallinteger, Double, Float, boolean, guid, String, Date }

    public interface IField
    {
        string name { get; }
        FieldType type { get; }
        int size { get; }
        int precision { get; }
        bool IsRequired { get; }
    }

    public class Field : IField
    {
        public Field(string name, FieldType type) { this.name = name; this.type = type; }
        public string name { get; private set; }
        public FieldType type { get; private set; }
        public int size { get; set; }
        public int precision { get; set; }
        public bool IsRequired { get; set; }
    }

    public class FieldValue
    {
        public FieldValue(string name, object value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public object Value { get; set; }
    }

    public interface IFeature
    {
        int OID { get; set; }
        IGeometry Shape { get; set; }
        List<FieldValue> Fields { get; }
        FieldValue FindField(string name);
        object this[string name] { get; set; }
    }

    public class Feature : IFeature
    {
        private readonly List<FieldValue> _fields = new List<FieldValue>();

        public int OID { get; set; }
        public IGeometry Shape { get; set; }
        public List<FieldValue> Fields => _fields;

        /// <summary>The value of that name (exact match first, then ignoring case), null when absent.</summary>
        public FieldValue FindField(string name)
        {
            return _fields.Find(f => f.Name == name) ??
                _fields.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public object this[string name]
        {
            get { return FindField(name)?.Value; }
            set
            {
                FieldValue fv = FindField(name);
                if (fv == null) _fields.Add(new FieldValue(name, value));
                else fv.Value = value;
            }
        }
    }

    public interface IFeatureCursor : IDisposable
    {
        /// <summary>The next feature, null at the end.</summary>
        IFeature NextFeature { get; }
    }

    public interface IQueryFilter
    {
        string SubFields { get; set; }
        string WhereClause { get; set; }
        void AddField(string name);
    }

    public class QueryFilter : IQueryFilter
    {
        private string _subFields = String.Empty, _where = String.Empty;

        public string SubFields { get { return _subFields; } set { _subFields = value ?? String.Empty; } }
        public string WhereClause { get { return _where; } set { _where = value ?? String.Empty; } }

        public void AddField(string name)
        {
            if (String.IsNullOrEmpty(name)) return;
            _subFields = _subFields.Length == 0 ? name : _subFields + " " + name;
        }
    }

    public enum spatialRelation
    {
        SpatialRelationIntersects, SpatialRelationEnvelopeIntersects, SpatialRelationMapEnvelopeIntersects,
        SpatialRelationContains, SpatialRelationWithin, SpatialRelationCrosses, SpatialRelationOverlaps, SpatialRelationTouches
    }

    public interface ISpatialFilter : IQueryFilter
    {
        IGeometry Geometry { get; set; }
        spatialRelation SpatialRelation { get; set; }
    }

    public class SpatialFilter : QueryFilter, ISpatialFilter
    {
        public IGeometry Geometry { get; set; }
        public spatialRelation SpatialRelation { get; set; }
    }

    public interface IRowIDFilter : IQueryFilter
    {
        List<int> IDs { get; }
        string RowIDWhereClause { get; }
    }

    public class RowIDFilter : QueryFilter, IRowIDFilter
    {
        private readonly string _idField;
        private readonly List<int> _ids = new List<int>();

        public RowIDFilter(string idField) { _idField = idField; }
        public List<int> IDs => _ids;

        /// <summary>"&lt;idField&gt; in (1,2,3)"; with no IDs "&lt;idField&gt; in (-1)", which matches nothing.</summary>
        public string RowIDWhereClause => _idField + " in (" + (_ids.Count == 0 ? "-1" : String.Join(",", _ids)) + ")";
    }
}
