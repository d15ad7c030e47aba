/*
 * Wraps a gView feature class so that ArcObjects code can use it as a geodatabase feature class,
 * table and dataset. The field schema is built on first use and then cached: the OID field comes
 * first, then the geometry field, then the remaining gView attributes mapped to ArcObjects field
 * types. Every read (counts, single features, ID lists, searches, updates) opens a
 * gvFeatureCursor, or a gvEditsessionFeatureCursor while the owning workspace is being edited.
 * During an edit session, features fetched by OID are kept in a list so that later requests return
 * the same objects. Dataset-level members forward to the owning gvFeatureDataset, and the spatial
 * reference is resolved once from an EPSG name and cached.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Controls;
using System.Runtime.InteropServices;
using gView.Framework.FDB;

namespace gView.ArcGis.Geodatabase
{
    /// <summary>
    /// ClassInterfaceType.None exposes the object to COM only through the interfaces it implements,
    /// and the Guid gives the class a fixed COM identity.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("577899F0-D8A8-409A-9A58-2B446E40F522")]
    public class gvFeatureClass : IDatasetEdit, IDatasetEditInfo, IFeatureClass, IGeoDataset2, IGeoDataset, ITable, ITableCapabilities, FeatureClass, IDataset, IClassID, ISupportErrorInfo, IDatasetEditEx, IObjectClass, IClass, IObjectClassInfo, IObjectClassInfo2, ITableUtil, IFeatureClassUtil
    {
        /// <summary>
        /// Guards GetFeature, GetFeatures, Search and Update. C# lock is reentrant, so GetFeatures
        /// can call GetFeature while it already holds the lock.
        /// </summary>
        private object lockThis = new object();

        /// <summary>
        /// The wrapped gView class, which supplies the name, ID and shape field names, attribute
        /// fields, geometry type, envelope, count and spatial reference.
        /// </summary>
        private gView.Framework.Data.IFeatureClass _fc;
        /// <summary>
        /// Owning dataset; its Workspace decides which cursor type is used, and the IDataset
        /// members forward to it.
        /// </summary>
        private gvFeatureDataset _ds;
        /// <summary>
        /// Holds the selection set from the latest Select call; each call replaces it.
        /// </summary>
        private ISelectionSet _selSet;
        /// <summary>
        /// Built on the first Fields access and returned unchanged after that.
        /// </summary>
        private IFields _fields;
        /// <summary>
        /// Built on the first SpatialReference access; it stays null only if that lookup threw.
        /// </summary>
        private ISpatialReference _spaRef;
        /// <summary>
        /// Returned by ShapeType for any gView geometry type that is not one of the five mapped
        /// types. It is internal, so other classes in the assembly can change it.
        /// </summary>
        internal esriGeometryType _defaultGeometryType = esriGeometryType.esriGeometryAny;
        internal EditedFeatureCache EditFeatureCache;
        /// <summary>
        /// Features that GetFeature read while the workspace was being edited, searched linearly by
        /// OID. This class only ever appends to the list.
        /// </summary>
        internal List<IFeature> _getFeatureCache = new List<IFeature>();

        #region IFeatureClass Member

        /// <summary>
        /// Stores the dataset and gView class and creates the edit cache bound to this instance.
        /// Fields and the spatial reference are not built until first use.
        /// </summary>
        public gvFeatureClass(gvFeatureDataset ds, gView.Framework.Data.IFeatureClass fc)
        {
            _ds = ds;
            _fc = fc;
            EditFeatureCache = new EditedFeatureCache(this);
        }

        /// <summary>
        /// Gives other classes in the assembly the underlying gView class, for example to build
        /// filters or cursors against it.
        /// </summary>
        internal gView.Framework.Data.IFeatureClass gViewFeatureClass
        { 
            get { return _fc; }
        }

        public void AddField(IField Field)
        {
        }

        public void AddIndex(IIndex Index)
        {
        }

        /// <summary>
        /// Returns the gView class name, the same value as Name.
        /// </summary>
        public string AliasName
        {
            get { return _fc.Name; }
        }

        public IField AreaField
        {
            get { throw new NotImplementedException(); }
        }

        public UID CLSID
        {
            get { return Helper.GetTypeUid(typeof(gvFeatureClass)); }
        }

        public IFeature CreateFeature()
        {
            // The new feature starts with a gView point and OID -1 whatever ShapeType is. The
            // wrapper gvFeature is returned to the caller and not stored here.
            gView.Framework.Data.Feature feat = new gView.Framework.Data.Feature();
            feat.Shape = new gView.Framework.Geometry.Point();
            feat.OID = -1;

            gvFeature f = new gvFeature(this, Fields, feat);

            // The geometry is emptied and given this class's spatial reference, so the caller
            // receives an empty shape that is already georeferenced.
            f.Shape.SetEmpty();

            f.Shape.SpatialReference = SpatialReference;

            // Every field is set to its default first, and the ID field is then overwritten with
            // -1.
            for (int i = 0; i < Fields.FieldCount; i++)
            {
                IField field = Fields.get_Field(i);
                f.SetAttribute(field.Name, field.DefaultValue);
            }
            f.SetAttribute(_fc.IDFieldName, f.OID);

            return f;
        }

        public IFeatureBuffer CreateFeatureBuffer()
        {
            // This cast works only because the gvFeature object also implements IFeatureBuffer;
            // otherwise it throws InvalidCastException.
            return (IFeatureBuffer)this.CreateFeature();
        }

        public void DeleteField(IField Field)
        {
        }

        public void DeleteIndex(IIndex Index)
        {
        }

        public UID EXTCLSID
        {
            get { return null; }
        }

        public object Extension
        {
            get { return null; }
        }

        public IPropertySet ExtensionProperties
        {
            get { return null; }
        }

        public int FeatureClassID
        {
            get { return 0; }
        }

        /// <summary>
        /// When the filter converts to null, the gView class's own count is returned without
        /// reading anything. Otherwise every matching feature is read and counted. An exception
        /// while reading stops the loop and returns the partial count, and one during conversion or
        /// cursor creation returns 0.
        /// </summary>
        public int FeatureCount(IQueryFilter QueryFilter)
        {
            try
            {
                gView.Framework.Data.IQueryFilter filter = Proxy.To_gView(this, QueryFilter);
                if (filter == null) return _fc.CountFeatures;


                int count = 0;
                IFeatureCursor cursor = null;
                try
                {
                    // Chooses the cursor the same way GetFeature, GetFeatures, Search and Update
                    // do. The last argument asks for recycling, which suffices here because the
                    // features are only counted.
                    cursor = (!((IWorkspaceEdit)_ds.Workspace).IsBeingEdited()) ? (IFeatureCursor)new gvFeatureCursor(this, _fc, filter, true) : (IFeatureCursor)new gvEditsessionFeatureCursor(this, _fc, filter, true);
                    try
                    {
                        while (cursor.NextFeature() != null)
                            count++;
                    }
                    catch { }
                }
                finally
                {
                    // Runs even if the loop threw, so the cursor's resources are released in every
                    // case.
                    if (cursor is IDisposable)
                        ((IDisposable)cursor).Dispose();
                }
                return count;
            }
            catch
            {
            }
            return 0;
        }

        public IFeatureDataset FeatureDataset
        {
            get { return _ds; }
        }

        public esriFeatureType FeatureType
        {
            get { return esriFeatureType.esriFTSimple; }
        }

        /// <summary>
        /// Field order is fixed: the OID field at index 0, the shape field at index 1, then the
        /// gView attributes in their own order. For example, gView fields ID, SHAPE, NAME and AREA
        /// become OID(0), SHAPE(1), NAME(2) and AREA(3).
        /// </summary>
        public IFields Fields
        {
            get
            {
                if (_fields != null) return _fields;
                
                FieldsClass fields = new FieldsClass();

                IFieldEdit idField = new FieldClass();
                idField.Name_2 = _fc.IDFieldName;
                idField.Type_2 = esriFieldType.esriFieldTypeOID;
                fields.AddField(idField);
                
                IFieldEdit shapeField = new FieldClass();
                shapeField.Name_2 = _fc.ShapeFieldName;
                shapeField.Type_2 = esriFieldType.esriFieldTypeGeometry;
                // The geometry definition takes its type from ShapeType and its reference from
                // SpatialReference. Both are read here, so SpatialReference is resolved the first
                // time Fields is built.
                shapeField.GeometryDef_2 = new GeometryDefClass();
                ((IGeometryDefEdit)shapeField.GeometryDef_2).GeometryType_2 = ShapeType;
                ((IGeometryDefEdit)shapeField.GeometryDef_2).SpatialReference_2 = SpatialReference;
                ((IGeometryDefEdit)shapeField.GeometryDef_2).HasZ_2 = false;
                ((IGeometryDefEdit)shapeField.GeometryDef_2).HasM_2 = false;
                fields.AddField(shapeField);
                
                
                foreach (gView.Framework.Data.IField field in _fc.Fields)
                {
                    // Null entries and the gView ID and shape fields are skipped because indexes 0
                    // and 1 already describe them.
                    if (field == null || field.type == gView.Framework.Data.FieldType.ID || field.type == gView.Framework.Data.FieldType.Shape) continue;
                    IFieldEdit fieldEdit = new FieldClass();
                    // The gView field name serves as both the name and the alias. Every attribute
                    // is reported as editable and nullable, whatever the gView field says.
                    fieldEdit.Name_2 = fieldEdit.AliasName_2 = field.name;
                    fieldEdit.Editable_2 = true;
                    fieldEdit.IsNullable_2 = true;
                    fieldEdit.Length_2 = field.size;
                    fieldEdit.Precision_2 = field.precision;
                    // Uses integer division, so a precision of 7 gives a scale of 3 and a
                    // precision of 0 gives 0.
                    fieldEdit.Scale_2 = fieldEdit.Precision / 2;
                    fieldEdit.Required_2 = field.IsRequired;
                    // Both integer kinds and boolean map to esriFieldTypeInteger. Any gView type
                    // without its own case becomes a string field.
                    switch (field.type)
                    {
                        case gView.Framework.Data.FieldType.biginteger:
                        case gView.Framework.Data.FieldType.integer:
                            fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
                            break;
                        case gView.Framework.Data.FieldType.smallinteger:
                            fieldEdit.Type_2 = esriFieldType.esriFieldTypeSmallInteger;
                            break;
                        case gView.Framework.Data.FieldType.Double:
                            fieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                            break;
                        case gView.Framework.Data.FieldType.Float:
                            fieldEdit.Type_2 = esriFieldType.esriFieldTypeSingle;
                            break;
                        case gView.Framework.Data.FieldType.boolean:
                            fieldEdit.Type_2 = esriFieldType.esriFieldTypeInteger;
                            break;
                        case gView.Framework.Data.FieldType.guid:
                            fieldEdit.Type_2 = esriFieldType.esriFieldTypeGUID;
                            break;
                        default :
                            fieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                            break;
                    }
                    fields.AddField(fieldEdit);
                }
                return _fields = fields;
            }
        }

        /// <summary>
        /// Searches the cached schema, so the returned index follows the fixed order: the OID field
        /// is 0 and the shape field is 1.
        /// </summary>
        public int FindField(string Name)
        {
            return Fields.FindField(Name);
        }

        /// <summary>
        /// During an edit session, a feature fetched earlier in that session is returned from the
        /// cache before any query runs. Otherwise a single-ID query runs, and its first feature is
        /// cached if the session is active. Null is returned when nothing matches or anything
        /// throws.
        /// </summary>
        public IFeature GetFeature(int ID)
        {
            lock (lockThis)
            {
                if (((IWorkspaceEdit)_ds.Workspace).IsBeingEdited())
                {
                    foreach (IFeature feature in _getFeatureCache)
                    {
                        if (feature.OID == ID)
                            return feature;
                    }
                }

                try
                {
                    gView.Framework.Data.QueryFilter filter = new gView.Framework.Data.QueryFilter();
                    filter.AddField("*");
                    // For ID 42 and an ID field OBJECTID, the where clause becomes
                    // DbColName("OBJECTID") + " in (42)", so the column name is spelled as the
                    // backing database expects.
                    filter.WhereClause = DbColName(_fc.IDFieldName) + " in (" + ID + ")";

                    IFeatureCursor cursor = null;
                    try
                    {
                        // Recycling is off so that the returned object is a separate instance,
                        // which can then be kept in the cache and handed out again.
                        cursor = (!((IWorkspaceEdit)_ds.Workspace).IsBeingEdited()) ? (IFeatureCursor)new gvFeatureCursor(this, _fc, filter, false) : (IFeatureCursor)new gvEditsessionFeatureCursor(this, _fc, filter, false);
                        try
                        {
                            IFeature feature = cursor.NextFeature();
                            // The edit state is checked again here. A feature is cached only when
                            // it was read during a session, so reads made outside a session never
                            // fill the list.
                            if (((IWorkspaceEdit)_ds.Workspace).IsBeingEdited() && feature != null)
                                _getFeatureCache.Add(feature);
                            return feature;
                        }
                        catch { }
                    }
                    finally
                    {
                        // A return inside the try still passes through this finally, so the cursor
                        // is disposed before the feature reaches the caller.
                        if (cursor is IDisposable)
                            ((IDisposable)cursor).Dispose();
                    }
                }
                catch { }
                return null;
            }
        }

        public IFeatureCursor GetFeatures(object fids, bool Recycling)
        {
            lock(lockThis)
            { 
                // The cast requires fids to be an int array; any other object throws
                // InvalidCastException.
                int[] ids = (int[])fids;
                // A single ID during an edit session goes through GetFeature, so it uses the same
                // cached instance that GetFeature hands out. The result is wrapped in a list
                // cursor.
                if (((IWorkspaceEdit)_ds.Workspace).IsBeingEdited() && ids.Length == 1)
                {
                    List<IFeature> features = new List<IFeature>();
                    features.Add(GetFeature(ids[0]));
                    return new gvFeatureListCursor(features);
                }

                // Several IDs, or any request outside a session, become one row-ID filter on the
                // OID field with all attributes. The caller owns the returned cursor and must
                // release it.
                gView.Framework.Data.RowIDFilter filter = new gView.Framework.Data.RowIDFilter(this.OIDFieldName);
                filter.AddField("*");
                foreach (int id in ids)
                {
                    filter.IDs.Add(id);
                }

                return (!((IWorkspaceEdit)_ds.Workspace).IsBeingEdited()) ? (IFeatureCursor)new gvFeatureCursor(this, _fc, filter, Recycling) : (IFeatureCursor)new gvEditsessionFeatureCursor(this, _fc, filter, Recycling);
            }
        }

        public bool HasOID
        {
            get { return true; }
        }

        public IIndexes Indexes
        {
            get { return null; }
        }

        /// <summary>
        /// Each call returns a new gvInsertCursor bound to this class. The useBuffering flag is not
        /// passed on to it.
        /// </summary>
        public IFeatureCursor Insert(bool useBuffering)
        {
            return new gvInsertCursor(this);
        }

        public IField LengthField
        {
            get { throw new NotImplementedException(); }
        }

        public string OIDFieldName
        {
            get { return _fc.IDFieldName; }
        }

        public int ObjectClassID
        {
            get { return this.FeatureClassID; }
        }

        public IFeatureCursor Search(IQueryFilter Filter, bool Recycling)
        {
            lock (lockThis)
            {
                // Each Search gives a new cursor; an earlier one stays open for the caller still
                // reading it. The filter is converted separately in each branch; a null filter is
                // passed through to the cursor.
                return (!((IWorkspaceEdit)_ds.Workspace).IsBeingEdited()) ? (IFeatureCursor)new gvFeatureCursor(this, _fc, Proxy.To_gView(this, Filter), Recycling) : (IFeatureCursor)new gvEditsessionFeatureCursor(this, _fc, Proxy.To_gView(this, Filter), Recycling);
            }
        }

        /// <summary>
        /// Each call builds a fresh gvSelectionSet and stores it in _selSet. A null filter and the
        /// Empty option both give an empty set. OnlyOne adds at most the first matching OID, and
        /// any other option adds every match.
        /// </summary>
        public ISelectionSet Select(IQueryFilter QueryFilter, esriSelectionType selType, esriSelectionOption selOption, IWorkspace selectionContainer)
        {
            if (QueryFilter == null)
            {
                _selSet = new gvSelectionSet(this);
                return _selSet;
            }
            switch (selOption)
            {
                case esriSelectionOption.esriSelectionOptionEmpty:
                    _selSet = new gvSelectionSet(this);
                    break;
                default:
                    _selSet = new gvSelectionSet(this);
                    try
                    {
                        // A cursor an earlier Search returned stays open.
                        IFeatureCursor fCursor = this.Search(QueryFilter, true);
                        do
                        {
                            IFeature f = fCursor.NextFeature();
                            if (f == null) break;
                            _selSet.Add(f.OID);
                        } while (selOption != esriSelectionOption.esriSelectionOptionOnlyOne);
                        if(fCursor is IDisposable)
                            ((IDisposable)fCursor).Dispose();
                    }
                    catch { }
                    
                    break;
            }
            return _selSet;
        }

        public string ShapeFieldName
        {
            get { return _fc.ShapeFieldName; }
        }

        public esriGeometryType ShapeType
        {
            get 
            {
                // Point, Envelope, Polygon, Multipoint and Polyline map one to one. Any other
                // gView type reports _defaultGeometryType, which is esriGeometryAny unless other
                // code in the assembly set it.
                switch (_fc.GeometryType)
                {
                    case gView.Framework.Geometry.geometryType.Point:
                        return esriGeometryType.esriGeometryPoint;
                    case gView.Framework.Geometry.geometryType.Envelope:
                        return esriGeometryType.esriGeometryEnvelope;
                    case gView.Framework.Geometry.geometryType.Polygon:
                        return esriGeometryType.esriGeometryPolygon;
                    case gView.Framework.Geometry.geometryType.Multipoint:
                        return esriGeometryType.esriGeometryMultipoint;
                    case gView.Framework.Geometry.geometryType.Polyline:
                        return esriGeometryType.esriGeometryPolyline;
                    default:
                        return _defaultGeometryType;
                }
            }
        }

        public IFeatureCursor Update(IQueryFilter QueryFilter, bool Recycling)
        {
            lock (lockThis)
            {
                // Update returns a plain read cursor of the same kind Search uses.
                return (!((IWorkspaceEdit)_ds.Workspace).IsBeingEdited()) ? (IFeatureCursor)new gvFeatureCursor(this, _fc, Proxy.To_gView(this, QueryFilter), Recycling) : (IFeatureCursor)new gvEditsessionFeatureCursor(this, _fc, Proxy.To_gView(this, QueryFilter), Recycling);
            }


        }
        #endregion

        #region IRelationshipClass
        public IEnumRelationshipClass get_RelationshipClasses(esriRelRole role)
        {
            return new EnumRelationshipClass ();
        }

        #endregion

        #region ITable Members

        /// <summary>
        /// Rows are the same gvFeature objects that the feature methods produce, so the ITable
        /// members below simply forward to them.
        /// </summary>
        public IRow CreateRow()
        {
            return this.CreateFeature();
        }

        public IRowBuffer CreateRowBuffer()
        {
            return this.CreateFeatureBuffer();
        }

        public void DeleteSearchedRows(IQueryFilter QueryFilter)
        {
        }

        public IRow GetRow(int OID)
        {
            return this.GetFeature(OID);
        }

        public ICursor GetRows(object oids, bool Recycling)
        {
            // The cast requires the cursor returned by GetFeatures to also implement ICursor.
            return (ICursor)GetFeatures(oids, Recycling);
        }

        ICursor ITable.Insert(bool useBuffering)
        {
            return (ICursor)this.Insert(useBuffering);
        }

        /// <summary>
        /// Returns whatever FeatureCount returns, including its null-filter shortcut and its zero
        /// on failure.
        /// </summary>
        public int RowCount(IQueryFilter QueryFilter)
        {
            return this.FeatureCount(QueryFilter);
        }

        ICursor ITable.Search(IQueryFilter QueryFilter, bool Recycling)
        {
            return (ICursor)this.Search(QueryFilter, Recycling);
        }

        ICursor ITable.Update(IQueryFilter QueryFilter, bool Recycling)
        {
            return (ICursor)this.Update(QueryFilter, Recycling);
        }

        public void UpdateSearchedRows(IQueryFilter QueryFilter, IRowBuffer Buffer)
        {
        }

        #endregion

        #region IDataset Member

        /// <summary>
        /// The IDataset members act on the owning gvFeatureDataset, so renaming, copying or
        /// deleting through this class targets that dataset.
        /// </summary>
        public string BrowseName
        {
            get
            {
                return _ds.BrowseName;
            }
            set
            {
                _ds.BrowseName = value;
            }
        }

        public bool CanCopy()
        {
            return _ds.CanCopy();
        }

        public bool CanDelete()
        {
            return _ds.CanDelete();
        }

        public bool CanRename()
        {
            return _ds.CanRename();
        }

        public string Category
        {
            get { return _ds.Category; }
        }

        public IDataset Copy(string copyName, IWorkspace copyWorkspace)
        {
            return _ds.Copy(copyName, copyWorkspace);
        }

        public void Delete()
        {
            _ds.Delete();
        }

        /// <summary>
        /// Builds a new name object on each call from this class and the workspace name of the
        /// dataset's full name.
        /// </summary>
        public IName FullName
        {
            get { return new gvFeatureClassName(this, ((IDatasetName)_ds.FullName).WorkspaceName); }
        }

        public string Name
        {
            get { return _fc.Name; }
        }

        public IPropertySet PropertySet
        {
            get { return _ds.PropertySet; }
        }

        public void Rename(string Name)
        {
            _ds.Rename(Name);
        }

        public IEnumDataset Subsets
        {
            get { return _ds.Subsets; }
        }

        public esriDatasetType Type
        {
            get { return esriDatasetType.esriDTFeatureClass; }
        }

        public IWorkspace Workspace
        {
            get { return _ds.Workspace; }
        }
        #endregion   
     
        #region IDatasetEdit Member

        public bool CanEdit
        {
            get { return true; }
        }

        public bool CanRedo
        {
            get { return false; }
        }

        public bool CanUndo
        {
            get { return false; }
        }

        #endregion

        #region IGeoDataset Member

        /// <summary>
        /// Copies the gView envelope's bounds into a new ArcObjects envelope on every call, without
        /// assigning it a spatial reference. Returns null when the class has no envelope.
        /// </summary>
        public IEnvelope Extent
        {
            get
            {
                if (_fc != null &&
                    _fc.Envelope != null)
                {
                    gView.Framework.Geometry.IEnvelope env = _fc.Envelope;
                    EnvelopeClass aoEnv = new EnvelopeClass();
                    aoEnv.XMin = env.minx;
                    aoEnv.YMin = env.miny;
                    aoEnv.XMax = env.maxx;
                    aoEnv.YMax = env.maxy;
                    return aoEnv;
                }
                return null;
            }
        }

        public ISpatialReference SpatialReference
        {
            get
            {
                if (_spaRef != null) return _spaRef;

                // Only names of the form "EPSG:<code>" are resolved, as a projected system or, where
                // the code is not a projected one, as a geographic system. Any other reference
                // becomes an unknown coordinate system. The result is cached after the first lookup.
                if (_fc.SpatialReference != null &&
                    _fc.SpatialReference.Name.ToLower().StartsWith("epsg:"))
                {
                    ISpatialReferenceFactory2 factory = new SpatialReferenceEnvironmentClass();
                    // The code is the text after the first colon, so "epsg:4326" gives 4326; the
                    // prefix check ignores case. Text that is not a number makes Convert.ToInt32
                    // throw FormatException, which this getter does not catch.
                    int code = System.Convert.ToInt32(_fc.SpatialReference.Name.Split(':')[1]);
                    try
                    {
                        return _spaRef = factory.CreateProjectedCoordinateSystem(code);
                    }
                    catch (ArgumentException)
                    {
                        // Only an ArgumentException from the projected lookup leads to this
                        // fallback. If the geographic lookup also fails, the exception propagates,
                        // _spaRef stays null, and the next access tries again.
                        return _spaRef = factory.CreateGeographicCoordinateSystem(code);
                    }
                }
                else
                {
                    _spaRef = new UnknownCoordinateSystemClass();
                    return _spaRef;
                }
            }
        }
        #endregion

        #region ITableCapabilities Member

        public bool CanSelect
        {
            get { return true; }
        }

        #endregion

        #region IDatasetEditEx Member

        /// <summary>
        /// Reports the owning workspace's edit state, which is the same test that chooses between
        /// the two cursor types.
        /// </summary>
        public bool IsBeingEdited()
        {
            return ((IWorkspaceEdit)_ds.Workspace).IsBeingEdited();
        }

        #endregion

        #region IGeoDataset2 Member

        public IGeodataXform GeodataXform
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// There is no transform, so the native extent and native spatial reference are the same
        /// values as Extent and SpatialReference.
        /// </summary>
        public IEnvelope NativeExtent
        {
            get 
            {
                return this.Extent; 
            }
        }

        public ISpatialReference NativeSpatialReference
        {
            get 
            {
                return this.SpatialReference; 
            }
        }

        #endregion

        #region ISupportErrorInfo Member

        public Guid GetCLSID()
        {
            return new Guid("A60FC261-93C1-45FC-B365-A3582F0B4999");
        }

        public string GetProgID()
        {
            throw new NotImplementedException();
        }

        public void InterfaceSupportsErrorInfo(ref Guid riid)
        {
        }

        #endregion

        internal string DbColName(string name)
        {
            // The name is returned untouched, brackets and quotes included, when there is no
            // dataset or when its database does not implement IDatabaseNames.
            if (_fc == null || _fc.Dataset == null) return name;

            IDatabaseNames n = _fc.Dataset.Database as IDatabaseNames;
            if (n == null) return name;

            // Strips double quotes and square brackets before the database applies its own
            // spelling, so "[OBJECTID]" is passed on as OBJECTID.
            name = name.Replace("\"", "").Replace("[", "").Replace("]", "");

            return n.DbColName(name);
        }

        #region IDatasetEditInfo Member

        public void IsBeingEdited(out bool pIsBeingEdited, out int hrReason)
        {
            pIsBeingEdited = true;
            hrReason = 0;
        }

        public bool CanBypassStoreMethod()
        {
            return true;
        }

        public bool CanBypassEditSession()
        {
            return true;
        }

        #endregion

        #region ITableUtil Member

        public IRow GetRow(int OID, ISpatialReference SpatialReference)
        {
            // Forwards to GetFeature, so during an edit session this overload also serves cached
            // instances.
            return this.GetFeature(OID);
        }

        public ICursor GetRows(object oids, bool Recycling, ISpatialReference SpatialReference)
        {
            // Forwards to GetFeatures, including its single-ID edit-session path through the
            // cache.
            return (ICursor)this.GetFeatures(oids, Recycling);
        }

        #endregion

        #region IFeatureClassUtil Member

        public IFeature GetFeature(int OID, ISpatialReference SpatialReference)
        {
            // Same result as GetFeature(OID), including the edit-session cache.
            return GetFeature(OID);
        }

        public IFeatureCursor GetFeatures(object oids, bool Recycling, ISpatialReference SpatialReference)
        {
            // Same cursor as GetFeatures(oids, Recycling), and the caller owns it in the same way.
            return this.GetFeatures(oids, Recycling);
        }

        #endregion
    }
}
