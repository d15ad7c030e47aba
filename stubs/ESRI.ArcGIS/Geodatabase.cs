// Stand-in for the host's object library (ESRI.ArcGIS.*): see README.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType
    {
        esriFieldTypeSmallInteger, esriFieldTypeInteger, esriFieldTypeSingle, esriFieldTypeDouble,
        esriFieldTypeString, esriFieldTypeDate, esriFieldTypeOID, esriFieldTypeGeometry, esriFieldTypeBlob,
        esriFieldTypeRaster, esriFieldTypeGUID, esriFieldTypeGlobalID, esriFieldTypeXML
    }
    public enum esriDatasetType { esriDTFeatureDataset = 4, esriDTFeatureClass = 5 }
    public enum esriWorkspaceType { esriFileSystemWorkspace, esriLocalDatabaseWorkspace, esriRemoteDatabaseWorkspace }
    public enum esriFeatureType { esriFTSimple = 1 }
    public enum esriDrawStyle { esriDSNormal, esriDSVertices, esriDSInvisible }
    public enum esriSelectionType { esriSelectionTypeIDSet, esriSelectionTypeSnapshot, esriSelectionTypeHybrid }
    public enum esriSelectionOption { esriSelectionOptionNormal, esriSelectionOptionOnlyOne, esriSelectionOptionEmpty }
    public enum esriSetOperation { esriSetUnion, esriSetIntersection, esriSetDifference, esriSetSymDifference }
    public enum esriRelRole { esriRelRoleAny, esriRelRoleOrigin, esriRelRoleDestination }
    /// <summary>
    /// This stub leaves out esriSpatialRelIndexIntersects and esriSpatialRelRelation, which the
    /// library's enum has, so its members do not carry the library's numbers.
    /// </summary>
    public enum esriSpatialRelEnum
    {
        esriSpatialRelUndefined, esriSpatialRelIntersects, esriSpatialRelEnvelopeIntersects, esriSpatialRelContains,
        esriSpatialRelWithin, esriSpatialRelCrosses, esriSpatialRelOverlaps, esriSpatialRelTouches
    }

    public delegate void ITopologyGraphEvents_OnTopologyGraphModifiedEventHandler();

    // Listed by the plug-in's classes, never called through.
    public interface IFeatureChanges { }
    public interface IRowChanges { }
    public interface IRowCompare { }
    public interface IRowEdit { }
    public interface IRowEvents { }
    public interface IFeatureEvents { }
    public interface IValidate { }
    public interface IRowSubtypes { }
    public interface IRelatedObjectEvents { }
    public interface TopologyGraph { }
    public interface ITopologyGraphEvents_Event { }
    public interface TopologyErrorFeature { }
    public interface CoverageAnnotationFeature { }
    public interface Row { }
    public interface Object { }
    public interface Feature { }
    public interface AttributedRelationship { }
    public interface SimpleJunctionFeature { }
    public interface SimpleEdgeFeature { }
    public interface ComplexEdgeFeature { }
    public interface ComplexJunctionFeature { }
    public interface RelQueryRow { }
    public interface RowBuffer { }
    public interface FeatureClass { }
    public interface IDatasetEditInfo { }
    public interface IDatasetEditEx { }
    public interface IGeoDataset2 { }
    public interface ITableCapabilities { }
    public interface IObjectClassInfo { }
    public interface IObjectClassInfo2 { }
    public interface ITableUtil { }
    public interface IFeatureClassUtil { }
    public interface IIndex { }
    public interface IIndexes { }
    public interface IGeodataXform { }
    public interface IFileNames { }
    public interface IRelationshipClass { }
    public interface IEnumRelationshipClass
    {
        IRelationshipClass Next();
    }

    // Rows and features
    public interface IRowBuffer
    {
        IFields Fields { get; }
        object get_Value(int index);
        void set_Value(int index, object value);
    }

    public interface IRow : IRowBuffer
    {
        int OID { get; }
        void Store();
    }

    public interface IObject : IRow { }

    public interface IFeature : IObject
    {
        IGeometry Shape { get; set; }
    }

    public interface IFeatureBuffer : IRowBuffer
    {
        IGeometry Shape { get; set; }
    }

    public interface IFeatureDraw
    {
        void Draw(esriDrawPhase drawPhase, IDisplay display, ISymbol symbol, bool symbolInstalled, IGeometry geometry, esriDrawStyle drawStyle);
        IInvalidArea InvalidArea { get; set; }
    }

    public interface IFeatureEdit
    {
        void DeleteSet(ISet rows);
        void MoveSet(ISet features, ILine moveVector);
        void RotateSet(ISet features, IPoint origin, double angle);
        ISet Split(IGeometry point);
        void SplitAttributes(IFeature baseFeature);
    }

    public interface IFeatureEdit2 : IFeatureEdit
    {
        ISet SplitWithUpdate(IGeometry geometry);
    }

    public interface IFeatureSimplify
    {
        void SimplifyGeometry(IGeometry geometry);
    }

    public interface IFeatureProject
    {
        void Project(ISpatialReference outputSR);
    }

    public interface IInvalidArea
    {
        IDisplay Display { get; set; }
        void Add(object geometry);
        void Invalidate(short cacheId);
    }

    // Cursors and filters
    public interface ICursor
    {
        IRow NextRow();
        object InsertRow(IRowBuffer buffer);
    }

    public interface IFeatureCursor : ICursor
    {
        IFeature NextFeature();
        object InsertFeature(IFeatureBuffer buffer);
        void Flush();
    }

    public interface IQueryFilter
    {
        string WhereClause { get; set; }
        string SubFields { get; set; }
        void AddField(string name);
    }

    public interface ISpatialFilter : IQueryFilter
    {
        IGeometry Geometry { get; set; }
        esriSpatialRelEnum SpatialRel { get; set; }
    }

    /// <summary>
    /// SubFields is "*" at first; the first named field takes its place, further ones follow
    /// after a comma.
    /// </summary>
    public class QueryFilterClass : IQueryFilter
    {
        private string _subFields = "*";

        public string WhereClause { get; set; }

        public string SubFields
        {
            get { return _subFields; }
            set { _subFields = value; }
        }

        public void AddField(string name)
        {
            if (String.IsNullOrEmpty(name))
                return;
            if (name == "*" || String.IsNullOrEmpty(_subFields) || _subFields == "*")
                _subFields = name;
            else if (Array.IndexOf(_subFields.Split(','), name) < 0)
                _subFields += "," + name;
        }
    }

    public class SpatialFilterClass : QueryFilterClass, ISpatialFilter
    {
        public IGeometry Geometry { get; set; }
        public esriSpatialRelEnum SpatialRel { get; set; } = esriSpatialRelEnum.esriSpatialRelIntersects;
    }

    public interface IEnumIDs
    {
        int Next();
        void Reset();
    }

    public interface ISelectionSet
    {
        void Add(int oid);
        void AddList(int count, ref int oidList);
        void RemoveList(int count, ref int oidList);
        void Combine(ISelectionSet otherSet, esriSetOperation setOp, out ISelectionSet resultSet);
        int Count { get; }
        IEnumIDs IDs { get; }
        void Search(IQueryFilter queryFilter, bool recycling, out ICursor cursor);
    }

    public interface ISelectionSet2 : ISelectionSet { }

    // Fields
    public interface IGeometryDef
    {
        esriGeometryType GeometryType { get; }
        ISpatialReference SpatialReference { get; }
        bool HasZ { get; }
        bool HasM { get; }
    }

    public interface IGeometryDefEdit : IGeometryDef
    {
        esriGeometryType GeometryType_2 { set; }
        ISpatialReference SpatialReference_2 { set; }
        bool HasZ_2 { set; }
        bool HasM_2 { set; }
    }

    public class GeometryDefClass : IGeometryDefEdit
    {
        public esriGeometryType GeometryType { get; private set; }
        public ISpatialReference SpatialReference { get; private set; }
        public bool HasZ { get; private set; }
        public bool HasM { get; private set; }
        public esriGeometryType GeometryType_2 { set { GeometryType = value; } }
        public ISpatialReference SpatialReference_2 { set { SpatialReference = value; } }
        public bool HasZ_2 { set { HasZ = value; } }
        public bool HasM_2 { set { HasM = value; } }
    }

    public interface IField
    {
        string Name { get; }
        string AliasName { get; }
        esriFieldType Type { get; }
        int Length { get; }
        int Precision { get; }
        int Scale { get; }
        bool Editable { get; }
        bool IsNullable { get; }
        bool Required { get; }
        object DefaultValue { get; }
        IGeometryDef GeometryDef { get; }
    }

    public interface IFieldEdit : IField
    {
        string Name_2 { set; }
        string AliasName_2 { set; }
        esriFieldType Type_2 { set; }
        int Length_2 { set; }
        int Precision_2 { set; }
        int Scale_2 { set; }
        bool Editable_2 { set; }
        bool IsNullable_2 { set; }
        bool Required_2 { set; }
        IGeometryDef GeometryDef_2 { get; set; }
    }

    public class FieldClass : IFieldEdit
    {
        public string Name { get; private set; }
        public string AliasName { get; private set; }
        public esriFieldType Type { get; private set; }
        public int Length { get; private set; }
        public int Precision { get; private set; }
        public int Scale { get; private set; }
        public bool Editable { get; private set; }
        public bool IsNullable { get; private set; }
        public bool Required { get; private set; }
        public object DefaultValue { get; private set; }
        public IGeometryDef GeometryDef { get; private set; }
        public string Name_2 { set { Name = value; } }
        public string AliasName_2 { set { AliasName = value; } }
        public esriFieldType Type_2 { set { Type = value; } }
        public int Length_2 { set { Length = value; } }
        public int Precision_2 { set { Precision = value; } }
        public int Scale_2 { set { Scale = value; } }
        public bool Editable_2 { set { Editable = value; } }
        public bool IsNullable_2 { set { IsNullable = value; } }
        public bool Required_2 { set { Required = value; } }
        public IGeometryDef GeometryDef_2
        {
            get { return GeometryDef; }
            set { GeometryDef = value; }
        }
    }

    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int index);
        int FindField(string name);
    }

    /// <summary>
    /// A list of fields; FindField compares names without regard to case and gives -1 for an
    /// unknown one.
    /// </summary>
    public class Fields : IFields
    {
        private readonly List<IField> _fields = new List<IField>();

        public int FieldCount
        {
            get { return _fields.Count; }
        }

        /// <summary>
        /// An index out of range gives null in this stub, whereas the library's Fields raises an
        /// error.
        /// </summary>
        public IField get_Field(int index)
        {
            return index >= 0 && index < _fields.Count ? _fields[index] : null;
        }

        public int FindField(string name)
        {
            return _fields.FindIndex(f => String.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Fields are added directly on this class; in the library they are added through
        /// IFieldsEdit.AddField, which this stub does not declare.
        /// </summary>
        public void AddField(IField field)
        {
            _fields.Add(field);
        }
    }

    public class FieldsClass : Fields { }

    // Classes, data sets, workspaces
    public interface IClass
    {
        IFields Fields { get; }
        int FindField(string name);
        string OIDFieldName { get; }
        bool HasOID { get; }
    }

    public interface IObjectClass : IClass
    {
        string AliasName { get; }
    }

    public interface ITable : IClass
    {
        ICursor Insert(bool useBuffering);
        ICursor Search(IQueryFilter queryFilter, bool recycling);
        ICursor Update(IQueryFilter queryFilter, bool recycling);
        IRow GetRow(int oid);
        ICursor GetRows(object oids, bool recycling);
        int RowCount(IQueryFilter queryFilter);
    }

    public interface IFeatureClass : IObjectClass
    {
        esriGeometryType ShapeType { get; }
        string ShapeFieldName { get; }
        IFeatureDataset FeatureDataset { get; }
        int FeatureCount(IQueryFilter queryFilter);
        IFeatureCursor Search(IQueryFilter filter, bool recycling);
        IFeatureCursor Update(IQueryFilter filter, bool recycling);
        IFeatureCursor Insert(bool useBuffering);
        IFeature GetFeature(int id);
        IFeatureCursor GetFeatures(object fids, bool recycling);
        IFeature CreateFeature();
        IFeatureBuffer CreateFeatureBuffer();
        ISelectionSet Select(IQueryFilter queryFilter, esriSelectionType selType, esriSelectionOption selOption, IWorkspace selectionContainer);
    }

    public interface IGeoDataset
    {
        IEnvelope Extent { get; }
        ISpatialReference SpatialReference { get; }
    }

    public interface IDatasetEdit
    {
        bool IsBeingEdited();
    }

    public interface IDataset
    {
        string Name { get; }
        IEnumDataset Subsets { get; }
        IName FullName { get; }
        IWorkspace Workspace { get; }
        esriDatasetType Type { get; }
    }

    public interface IFeatureDataset : IDataset { }

    public interface IEnumDataset
    {
        IDataset Next();
        void Reset();
    }

    public interface IDatasetName
    {
        string Name { get; }
        IWorkspaceName WorkspaceName { get; }
    }

    public interface IWorkspace { }

    public interface IFeatureWorkspace
    {
        IFeatureClass OpenFeatureClass(string name);
    }

    public interface IWorkspaceEdit
    {
        void StartEditing(bool withUndoRedo);
        void StopEditing(bool saveEdits);
        bool IsBeingEdited();
    }

    public interface IWorkspaceName
    {
        string BrowseName { get; set; }
        IPropertySet ConnectionProperties { get; set; }
        esriWorkspaceType Type { get; }
    }

    public interface IWorkspaceFactory
    {
        IWorkspace Open(IPropertySet connectionProperties, int hWnd);
        IWorkspaceName Create(string parentDirectory, string name, IPropertySet connectionProperties, int hWnd);
        string get_WorkspaceDescription(bool plural);
        esriWorkspaceType WorkspaceType { get; }
        UID GetClassID();
    }
}
