/*
 * Presents a gView data set through ArcObjects geodatabase interfaces, so ArcGIS code can open,
 * select and edit its features. gvFeatureWorkspace is built from a gvWorkspaceName whose config
 * supplies the data set and an optional layer list. It wraps that data set in a gvFeatureDataset
 * and hands out one cached gvFeatureClass per class name. gvSelectionSet keeps object IDs in
 * memory and turns them into an OID "in" clause when searched; gvEnumIds walks that list.
 * EditedFeatureCache holds edited features in a list mirrored into a DataTable, so its Cursor can
 * run where clauses through DataTable.Select and then apply spatial tests. StopEditing writes or
 * discards every opened class's cached features through the gView database's IFeatureUpdater.
 */
using System;
using System.Collections.Generic;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using gView.Framework.system;
using gView.Framework.FDB;
using System.Runtime.InteropServices;
using Geometry = ESRI.ArcGIS.Geometry;
using DataSourcesFile = gView.DataSources.File10;

namespace gView.ArcGis.Geodatabase
{
    #region gvSelectionSet

    [Guid("F13757FE-5AD9-4DFB-AEED-C67AD5513B1C"), ClassInterface(ClassInterfaceType.None)]
    public partial class gvSelectionSet : ISelectionSet2
    {
        /// <summary>
        /// Class whose table Search queries and Target returns.
        /// </summary>
        private gvFeatureClass _fClass;
        /// <summary>
        /// Selected object IDs in insertion order; duplicates are allowed, and this order is the
        /// order IDs enumerates.
        /// </summary>
        private List<int> m_oids = new List<int>();

        /// <summary>
        /// A new set starts empty.
        /// </summary>
        public gvSelectionSet(gvFeatureClass gvFeatureClass)
        {
            _fClass = gvFeatureClass;
        }

        private gvFeatureClass gvFeatureClass
        {
            get { return _fClass; }
        }

        /// <summary>
        /// Exposes the live list itself; gvEnumIds indexes into it, so a removal while enumerating
        /// shifts the later IDs.
        /// </summary>
        public List<int> oids
        {
            get { return m_oids; }
        }

        #region ISelectionSet2 Member

        /// <summary>
        /// No duplicate check: adding 5 twice gives Count 2, and Search lists "5,5".
        /// </summary>
        public void Add(int OID)
        {
            oids.Add(OID);
        }

        public void AddList(int Count, ref int OIDList)
        {
            // AddList appends to the current contents. Duplicates are kept, so Count can exceed
            // the number of distinct IDs.
            int[] ids = ConvertUnmanagedArray(ref OIDList, Count);
            // OIDList is the first element of a caller's contiguous int array; it is copied out
            // before the IDs are appended.
            for (int i = 0; i < Count; i++)
                oids.Add(ids[i]);
        }

        /// <summary>
        /// Changes this set in place and returns it as resultSet; otherSet is only read. Example
        /// with this {1,2,3} and other {2,4}: union gives {1,2,3,4}, difference {1,3}, symmetric
        /// difference {1,3,4}, intersection {2}.
        /// </summary>
        public void Combine(ISelectionSet otherSet, esriSetOperation setOp, out ISelectionSet resultSet)
        {
            resultSet = (ISelectionSet)this;
            // The enumerator is fetched once and read exactly otherSet.Count times without Reset,
            // so it must start at the first ID.
            IEnumIDs enumIds = otherSet.IDs;
            List<int> inBoth = new List<int>();

            for (int i = 0; i < otherSet.Count; i++)
            {
				int id=enumIds.Next();
				// Only IDs present in otherSet are visited; an intersection drops the IDs held
				// only by this set after the loop.
				if (oids.Contains(id))
				{
					inBoth.Add(id);
					// Difference and symmetric difference both drop a shared ID; List.Remove
					// deletes only its first occurrence.
					if (setOp == esriSetOperation.esriSetDifference)
					{
						oids.Remove(id);
					}
					if (setOp == esriSetOperation.esriSetSymDifference)
					{
						oids.Remove(id);
					}
				}
				else
				{
					// Union and symmetric difference append the IDs missing here to the end of the
					// list.
					if (setOp == esriSetOperation.esriSetUnion)
					{
						oids.Add(id);
					}
					if (setOp == esriSetOperation.esriSetSymDifference)
					{
						oids.Add(id);
					}
				}
            }
            // RemoveAll drops every copy of an ID that was not met in otherSet.
            if (setOp == esriSetOperation.esriSetIntersection)
                oids.RemoveAll(oid => !inBoth.Contains(oid));
        }

        public int Count
        {
            get { return oids.Count; }
        }

        /// <summary>
        /// Each call gives a new enumerator positioned before the first ID.
        /// </summary>
        public IEnumIDs IDs
        {
            get
            {
                return new gvEnumIds(this);
            }
        }

        /// <summary>
        /// Does nothing; the IDs stay in memory only.
        /// </summary>
        public void MakePermanent()
        {
        }

        /// <summary>
        /// Does nothing; there is no stored selection to reload.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Removes the first occurrence of each listed ID; IDs not in the set are ignored, since
        /// List.Remove just returns false.
        /// </summary>
        public void RemoveList(int Count, ref int OIDList)
        {
            int[] ids = ConvertUnmanagedArray(ref OIDList, Count);
            for (int i = 0; i < Count; i++)
                oids.Remove(ids[i]);
        }

        /// <summary>
        /// Treats arrayPointer as the first of size contiguous ints, pins it with fixed and reads
        /// past it by index; size 0 gives an empty array.
        /// </summary>
        unsafe protected static int[] ConvertUnmanagedArray(ref int arrayPointer, int size)
        {
            int[] array = new int[size];

            fixed (int* ptr = &arrayPointer)
                for (int i = 0; i < size; i++)
                    array[i] = ptr[i];

            return array;
        }

        /// <summary>
        /// Replaces any where clause of the caller with one built from the selected IDs, then
        /// searches the class's table.
        /// </summary>
        public void Search(IQueryFilter pQueryFilter, bool Recycling, out ICursor ppCursor)
        {
            // With no filter, a new query filter asking for all fields is used.
            if (pQueryFilter == null)
            {
                pQueryFilter = new QueryFilterClass();
                pQueryFilter.AddField("*");
            }
            // While the class is being edited, SubFields is widened to every field.
            if (((IDatasetEdit)_fClass).IsBeingEdited())
            {
                pQueryFilter.SubFields = "*";
            }

            if (oids.Count > 0)
            {
                // Example: with the OID column named OBJECTID by DbColName and IDs {4,7,9}, the
                // clause is "OBJECTID in (4,7,9)".
                string where = _fClass.DbColName(_fClass.OIDFieldName) + " in (";
                for (int i = 0; i < oids.Count; i++)
                {
                    where += oids[i].ToString();
                    if (i < oids.Count - 1) where += ",";
                }
                where += ")";

                pQueryFilter.WhereClause = where;
            }
            else
            {
                // An empty set becomes the condition OID = -1 rather than an empty "in ()" list.
                pQueryFilter.WhereClause = _fClass.DbColName(_fClass.OIDFieldName) + "=-1";
            }
            // Recycling is passed through unchanged to the table search.
            ppCursor = ((ITable)_fClass).Search(pQueryFilter, Recycling);
        }

        /// <summary>
        /// The feature class itself serves as the target table.
        /// </summary>
        public ITable Target
        {
            get { return gvFeatureClass; }
        }

        #endregion
    }

    #endregion

    #region class EnumRelationshipClass

    /// <summary>
    /// Enumerates no relationship classes at all.
    /// </summary>
    internal class EnumRelationshipClass : IEnumRelationshipClass
    {
        #region IEnumRelationshipClass Member

        [System.Diagnostics.DebuggerStepThrough]
        public IRelationshipClass Next()
        {
            // Null on the first call marks the enumeration as empty.
            return null;
        }

        public void Reset()
        {
        }

        #endregion
    }
    #endregion

    #region gvFeatureWorkspace

    /// <summary>
    /// Each instance holds the dataset wrapper, the classes opened so far and an edit flag.
    /// </summary>
    [Guid("3B0E8E2A-6C1D-4B7E-9F57-2D5C8A41E6B3"), ClassInterface(ClassInterfaceType.None)]
    public class gvFeatureWorkspace : IWorkspace, IFeatureWorkspace, IWorkspaceEdit
    {
        private gvWorkspaceName _name;
        private gvFeatureDataset _dataset;
        /// <summary>
        /// Keyed by the exact class name with the default case-sensitive comparer; filled lazily by
        /// OpenFeatureClass, and StopEditing visits only these entries.
        /// </summary>
        private Dictionary<string, gvFeatureClass> _classes = new Dictionary<string, gvFeatureClass>();
        /// <summary>
        /// Only a flag: StartEditing and IsBeingEdited touch no feature cache.
        /// </summary>
        private bool _isBeingEdited = false;

        /// <summary>
        /// Construction goes through Create; the dataset wrapper is handed this workspace for its
        /// Category, PropertySet and Subsets.
        /// </summary>
        private gvFeatureWorkspace(gvWorkspaceName name)
        {
            _name = name;
            _dataset = new gvFeatureDataset(this, name.config.Dataset);
        }

        /// <summary>
        /// Each call gives a new workspace with its own class cache, so two calls on one name yield
        /// separate class objects and separate edit caches.
        /// </summary>
        public static IWorkspace Create(gvWorkspaceName name)
        {
            return new gvFeatureWorkspace(name);
        }

        internal gvWorkspaceName WorkspaceName
        {
            get { return _name; }
        }

        #region IFeatureWorkspace Member

        /// <summary>
        /// The same name gives the same class object, because its edit cache lives there.
        /// </summary>
        public IFeatureClass OpenFeatureClass(string Name)
        {
            gvFeatureClass fc;
            if (_classes.TryGetValue(Name, out fc)) return fc;

            // The first element whose class is a feature class with exactly this name is wrapped
            // and cached; with no match null is returned and nothing is cached, so the next call
            // searches again.
            foreach (gView.Framework.Data.IDatasetElement element in _name.config.Dataset.Elements)
            {
                if (element.Class is gView.Framework.Data.IFeatureClass && element.Class.Name == Name)
                    return _classes[Name] = new gvFeatureClass(_dataset, (gView.Framework.Data.IFeatureClass)element.Class);
            }
            return null;
        }

        #endregion

        #region IWorkspaceEdit Member

        /// <summary>
        /// withUndoRedo is ignored; a repeated call only sets the flag again.
        /// </summary>
        public void StartEditing(bool withUndoRedo)
        {
            _isBeingEdited = true;
        }

        public bool IsBeingEdited()
        {
            return _isBeingEdited;
        }

        /// <summary>
        /// With saveEdits every cached feature of each opened class goes to the data set: deleted
        /// ones by OID, new ones (OID 0 or less) inserted, the others updated. The caches are
        /// cleared either way.
        /// </summary>
        public void StopEditing(bool saveEdits)
        {
            // Every opened class is visited even when saveEdits is false, so its caches still get
            // cleared.
            foreach (gvFeatureClass fc in _classes.Values)
            {
                if (saveEdits)
                {
                    // The updater is the class's gView database cast to IFeatureUpdater; the cast
                    // throws InvalidCastException if the database does not implement it.
                    IFeatureUpdater updater = (IFeatureUpdater)fc.gViewFeatureClass.Dataset.Database;
                    foreach (gvFeature feature in fc.EditFeatureCache.AllFeatures)
                    {
                        if (feature.Deleted)
                        {
                            updater.Delete(fc.gViewFeatureClass, feature.OID);
                            continue;
                        }
                        gView.Framework.Data.IFeature feat = feature.Get_gViewFeature();
                        // Example: a feature added in the session with OID 0 is inserted, while
                        // one read with OID 12 is updated.
                        if (feat.OID <= 0)
                            updater.Insert(fc.gViewFeatureClass, feat);
                        else
                            updater.Update(fc.gViewFeatureClass, feat);
                    }
                }
                // Clearing without saving is how edits are discarded.
                fc.EditFeatureCache.Clear();
                // The class's _getFeatureCache is emptied together with the edit cache.
                fc._getFeatureCache.Clear();
            }
            _isBeingEdited = false;
        }

        #endregion
    }

    #endregion

    #region gvFeatureDataset

    /// <summary>
    /// Serves as both the dataset and its own name object: FullName and Open give back this
    /// instance.
    /// </summary>
    [Guid("8C4F1D6E-2A7B-4E95-B3C8-5F0A9D7E1B24"), ClassInterface(ClassInterfaceType.None)]
    public class gvFeatureDataset : IFeatureDataset, IDataset, IDatasetName, IName
    {
        private gvFeatureWorkspace _workspace;
        private gView.Framework.Data.IDataset _dataset;
        /// <summary>
        /// Starts as the data set name; setting it changes only this copy, while Name keeps reading
        /// the underlying data set.
        /// </summary>
        private string _browseName;

        public gvFeatureDataset(gvFeatureWorkspace workspace, gView.Framework.Data.IDataset dataset)
        {
            _workspace = workspace;
            _dataset = dataset;
            _browseName = dataset.DatasetName;
        }

        #region IDataset Member

        public string BrowseName
        {
            get { return _browseName; }
            set { _browseName = value; }
        }

        /// <summary>
        /// Copy, delete and rename are not offered: the Can methods return false, Copy returns
        /// null, and Delete and Rename do nothing.
        /// </summary>
        public bool CanCopy()
        {
            return false;
        }

        public bool CanDelete()
        {
            return false;
        }

        public bool CanRename()
        {
            return false;
        }

        /// <summary>
        /// Category and PropertySet come from the workspace's name object.
        /// </summary>
        public string Category
        {
            get { return _workspace.WorkspaceName.Category; }
        }

        public IDataset Copy(string copyName, IWorkspace copyWorkspace)
        {
            return null;
        }

        public void Delete()
        {
        }

        /// <summary>
        /// The dataset is its own name; its WorkspaceName is the connection's name.
        /// </summary>
        public IName FullName
        {
            get { return this; }
        }

        public string Name
        {
            get { return _dataset.DatasetName; }
        }

        public IPropertySet PropertySet
        {
            get { return _workspace.WorkspaceName.ConnectionProperties; }
        }

        public void Rename(string Name)
        {
        }

        /// <summary>
        /// The feature classes of the data set, only those named in Config.Layers when that list
        /// is given.
        /// </summary>
        public IEnumDataset Subsets
        {
            get
            {
                // A null layer list admits every feature class of the data set.
                string[] layers = _workspace.WorkspaceName.config.Layers;
                List<IDataset> classes = new List<IDataset>();
                foreach (gView.Framework.Data.IDatasetElement element in _dataset.Elements)
                {
                    if (!(element.Class is gView.Framework.Data.IFeatureClass)) continue;
                    if (layers != null && Array.IndexOf(layers, element.Class.Name) < 0) continue;
                    // Example: with layers {"roads"} and elements roads, rivers and a raster, only
                    // roads is listed. Each item is the workspace's cached class object, so edits
                    // stay on one instance.
                    classes.Add((IDataset)_workspace.OpenFeatureClass(element.Class.Name));
                }
                // Every read builds a fresh list and a fresh enumerator.
                return new EnumDataset(classes);
            }
        }

        public esriDatasetType Type
        {
            get { return esriDatasetType.esriDTFeatureDataset; }
        }

        public IWorkspace Workspace
        {
            get { return _workspace; }
        }

        #endregion

        #region IDatasetName Member

        public IWorkspaceName WorkspaceName
        {
            get { return _workspace.WorkspaceName; }
        }

        #endregion

        #region IName Member

        /// <summary>
        /// Setting NameString has no effect.
        /// </summary>
        public string NameString
        {
            get { return Name; }
            set { }
        }

        public object Open()
        {
            return this;
        }

        #endregion

        /// <summary>
        /// Forward-only walk over a fixed list; Reset returns to the start.
        /// </summary>
        private class EnumDataset : IEnumDataset
        {
            private List<IDataset> _datasets;
            private int _pos = 0;

            public EnumDataset(List<IDataset> datasets)
            {
                _datasets = datasets;
            }

            public IDataset Next()
            {
                // Example with two datasets a and b: Next gives a, then b, then null on every
                // later call.
                return _pos < _datasets.Count ? _datasets[_pos++] : null;
            }

            public void Reset()
            {
                _pos = 0;
            }
        }
    }

    #endregion

    #region gvFeatureClassName

    /// <summary>
    /// Name object for one feature class, tied to the workspace name it can be reopened from.
    /// </summary>
    public class gvFeatureClassName : IName, IDatasetName
    {
        private gvFeatureClass _fClass;
        private IWorkspaceName _workspaceName;

        public gvFeatureClassName(gvFeatureClass fClass, IWorkspaceName workspaceName)
        {
            _fClass = fClass;
            _workspaceName = workspaceName;
        }

        public string Name
        {
            get { return _fClass.Name; }
        }

        public IWorkspaceName WorkspaceName
        {
            get { return _workspaceName; }
        }

        public string NameString
        {
            get { return _fClass.Name; }
            set { }
        }

        /// <summary>
        /// Opens the workspace from its name and gives the feature class of this name there.
        /// </summary>
        public object Open()
        {
            // The result comes from the opened workspace's class cache, so it is _fClass only when
            // that workspace is the one _fClass belongs to.
            IFeatureWorkspace workspace = (IFeatureWorkspace)((IName)_workspaceName).Open();
            return workspace.OpenFeatureClass(_fClass.Name);
        }
    }

    #endregion

    #region gvEnumIds

    /// <summary>
    /// Reads by index from the selection's live list.
    /// </summary>
    internal class gvEnumIds : IEnumIDs
    {
        private gvSelectionSet _selectionSet;
        private int _pos = 0;

        public gvEnumIds(gvSelectionSet selectionSet)
        {
            _selectionSet = selectionSet;
        }

        public int Next()
        {
            // Example with IDs {3,8}: Next gives 3, 8, then -1 on every later call.
            return _pos < _selectionSet.oids.Count ? _selectionSet.oids[_pos++] : -1;
        }

        public void Reset()
        {
            _pos = 0;
        }
    }

    #endregion

    internal partial class EditedFeatureCache
    {
        /// <summary>
        /// Features are kept in a list and mirrored one row per feature in _tab, so where clauses
        /// can run through DataTable.Select; Add and Clear keep both in step.
        /// </summary>
        private List<gvFeature> _features;
        private System.Data.DataTable _tab;
        /// <summary>
        /// OID field name, used as the key column to find and replace rows.
        /// </summary>
        private string _idName;
        private gvFeatureClass _fClass;

        /// <summary>
        /// Builds one column per field of the class, typed from the ArcObjects field type.
        /// </summary>
        public EditedFeatureCache(gvFeatureClass fc)
        {
            _features = new List<gvFeature>();
            _tab = new System.Data.DataTable();
            _idName = String.Empty;

            _idName = fc.OIDFieldName;

            IFields fields = fc.Fields;
            for (int i = 0; i < fields.FieldCount; i++)
            {
                IField field = fields.get_Field(i);
                System.Data.DataColumn col = new System.Data.DataColumn(field.Name);
                // Allows nulls, since Add stores null values as DBNull.
                col.AllowDBNull = true;

                // Field types not listed keep the DataColumn default type, string.
                switch (field.Type)
                {
                    case esriFieldType.esriFieldTypeBlob:
                        col.DataType = typeof(object);
                        break;
                    case esriFieldType.esriFieldTypeDate:
                        col.DataType = typeof(DateTime);
                        break;
                    case esriFieldType.esriFieldTypeDouble:
                        col.DataType = typeof(double);
                        break;
                    case esriFieldType.esriFieldTypeGeometry:
                        col.DataType = typeof(object);
                        break;
                    case esriFieldType.esriFieldTypeGlobalID:
                        col.DataType = typeof(Guid);
                        break;
                    case esriFieldType.esriFieldTypeGUID:
                        col.DataType = typeof(Guid);
                        break;
                    case esriFieldType.esriFieldTypeInteger:
                        col.DataType = typeof(int);
                        break;
                    case esriFieldType.esriFieldTypeOID:
                        col.DataType = typeof(int);
                        break;
                    case esriFieldType.esriFieldTypeRaster:
                        col.DataType = typeof(object);
                        break;
                    case esriFieldType.esriFieldTypeSingle:
                        col.DataType = typeof(float);
                        break;
                    case esriFieldType.esriFieldTypeSmallInteger:
                        col.DataType = typeof(short);
                        break;
                    case esriFieldType.esriFieldTypeString:
                        col.DataType = typeof(string);
                        break;
                    case esriFieldType.esriFieldTypeXML:
                        col.DataType = typeof(string);
                        break;
                }

                _tab.Columns.Add(col);
            }

            _fClass = fc;
        }

        /// <summary>
        /// A null feature is ignored; a feature whose OID is already cached replaces the older one.
        /// </summary>
        public void Add(gvFeature feature)
        {
            if (feature == null)
                return;

            // Example: adding A with OID 5 and then B with OID 5 leaves only B in the list and one
            // row with OID 5, and B moves to the end.
            gvFeature other = ByOid(feature.OID);
            if (other != null)
            {
                _features.Remove(other);
                // The row filter reads like "OBJECTID=5".
                System.Data.DataRow[] rows = _tab.Select(_idName + "=" + feature.OID);
                if (rows != null)
                {
                    foreach (System.Data.DataRow row in rows)
                        _tab.Rows.Remove(row);
                }
            }
            _features.Add(feature);

            IFields fields = feature.Fields;
            System.Data.DataRow dRow = _tab.NewRow();
            // Each field name of the feature must be a column of _tab; the DataRow indexer throws
            // ArgumentException for an unknown column.
            dRow[_idName] = feature.OID;
            for (int i = 0; i < fields.FieldCount; i++)
            {
                IField field = fields.get_Field(i);
                object fValue = feature.get_Value(i);

                dRow[field.Name] = (fValue == null ? DBNull.Value : fValue);
            }
            _tab.Rows.Add(dRow);
        }
        /// <summary>
        /// Linear scan returning the first feature with this OID, or null.
        /// </summary>
        public gvFeature ByOid(int oid)
        {
            if (_features.Count == 0) return null;

            foreach (gvFeature feature in _features)
            {
                if (feature.OID == oid) return feature;
            }
            return null;
        }

        public void Clear()
        {
            _features.Clear();
            _tab.Rows.Clear();
        }

        /// <summary>
        /// The live list, not a copy; StopEditing iterates it directly.
        /// </summary>
        public List<gvFeature> AllFeatures
        {
            get
            {
                return _features;
            }
        }

        /// <summary>
        /// Returns null rather than an empty cursor when nothing is cached, so callers must check
        /// for null.
        /// </summary>
        public IFeatureCursor Select(gView.Framework.Data.IQueryFilter filter, RecyclingGeometryCache rgc)
        {
            if (_features.Count == 0)
                return null;

            return new Cursor(this, filter, rgc);
        }

        private partial class Cursor : IFeatureCursor
        {
            private EditedFeatureCache _cache;
            private gView.Framework.Data.IQueryFilter _filter;
            private int _pos = 0;
            private IGeometry _filterGeometry = null;
            /// <summary>
            /// OIDs of the rows that passed the where clause, in DataTable.Select order; _pos
            /// indexes into them.
            /// </summary>
            private List<int> _ids = new List<int>();
            private gView.Framework.Data.spatialRelation _spatialRel = gView.Framework.Data.spatialRelation.SpatialRelationIntersects;

            /// <summary>
            /// The attribute filter is applied once, here; spatial tests run later, in NextFeature.
            /// </summary>
            public Cursor(EditedFeatureCache cache, gView.Framework.Data.IQueryFilter filter, RecyclingGeometryCache rgc)
            {
                _cache = cache;
                _filter = filter;

                // A row-ID filter contributes its own clause in place of WhereClause. Double
                // quotes are stripped because DataTable.Select does not take quoted identifiers. A
                // null filter selects every cached feature.
                string where = (filter is gView.Framework.Data.IRowIDFilter ? ((gView.Framework.Data.IRowIDFilter)filter).RowIDWhereClause : (filter == null ? "" : filter.WhereClause));
                // An empty string makes DataTable.Select return every row.
                System.Data.DataRow[] rows = _cache._tab.Select(where.Replace("\"", ""));
                if (rows != null)
                {
                    foreach (System.Data.DataRow row in rows)
                        _ids.Add((int)row[_cache._idName]);
                }

                if (filter is gView.Framework.Data.ISpatialFilter)
                {
                    // The gView filter geometry is converted to an ArcObjects geometry and given
                    // the class's spatial reference.
                    _filterGeometry = Proxy.From_gView(((gView.Framework.Data.ISpatialFilter)filter).Geometry, rgc);
                    _filterGeometry.SpatialReference = cache._fClass.SpatialReference;

                    _spatialRel = ((gView.Framework.Data.ISpatialFilter)filter).SpatialRelation;
                }
            }

            #region IFeatureCursor Member

            /// <summary>
            /// Deleted or non-matching features are skipped and the loop reads the next.
            /// </summary>
            public IFeature NextFeature()
            {
                while (_pos < _ids.Count)
                {
                    // The feature is looked up again by OID, so one replaced after the cursor was
                    // built comes back as the newer object, and one no longer cached yields null
                    // and is skipped.
                    gvFeature impF = _cache.ByOid(_ids[_pos++]);
                    if (impF == null || impF.Deleted) continue;

                    if (_filterGeometry != null)
                    {
                        // Under a spatial filter, features without a shape never match.
                        if (impF.Shape == null) continue;

                        // The filter geometry is projected into each feature's spatial reference;
                        // it is passed by ref, so the field keeps whatever geometry the call
                        // leaves, and the next feature starts from it.
                        Helper.ProjectGeometry(ref _filterGeometry, impF.Shape.SpatialReference, true);

                        IRelationalOperator relOp = (IRelationalOperator)_filterGeometry;

                        // Relations not listed here apply no spatial test, so the feature is
                        // returned.
                        switch (_spatialRel)
                        {
                            case gView.Framework.Data.spatialRelation.SpatialRelationIntersects:
                                // Intersects is built as contains, overlaps, crosses, within or
                                // touches.
                                if (!relOp.Contains(impF.Shape) &&
                                    !relOp.Overlaps(impF.Shape) &&
                                    !relOp.Crosses(impF.Shape) &&
                                    !relOp.Within(impF.Shape) &&
                                    !relOp.Touches(impF.Shape))
                                    continue;
                                break;
                            case gView.Framework.Data.spatialRelation.SpatialRelationMapEnvelopeIntersects:
                            case gView.Framework.Data.spatialRelation.SpatialRelationEnvelopeIntersects:
                                // Envelope relations test the feature's envelope in place of its
                                // shape.
                                if (!relOp.Contains(impF.Shape.Envelope) &&
                                    !relOp.Overlaps(impF.Shape.Envelope) &&
                                    !relOp.Crosses(impF.Shape.Envelope) &&
                                    !relOp.Within(impF.Shape.Envelope) &&
                                    !relOp.Touches(impF.Shape.Envelope))
                                    continue;
                                break;
                            case gView.Framework.Data.spatialRelation.SpatialRelationContains:
                                // The filter geometry must contain the feature shape.
                                if (!relOp.Contains(impF.Shape))
                                    continue;
                                break;
                            case gView.Framework.Data.spatialRelation.SpatialRelationWithin:
                                // The filter geometry must lie within the feature shape.
                                if (!relOp.Within(impF.Shape))
                                    continue;
                                break;
                        }
                    }

                    return impF;
                }
                return null;
            }

            #endregion
        }
    }

    internal partial class EditedFeatureCache
    {
        private partial class Cursor
        {
            #region ICursor Member

            /// <summary>
            /// Rows are the same features as NextFeature yields, seen through IRow.
            /// </summary>
            public IRow NextRow()
            {
                return NextFeature();
            }

            /// <summary>
            /// The cursor only reads: both insert methods return null and Flush does nothing.
            /// </summary>
            public object InsertRow(IRowBuffer buffer)
            {
                return null;
            }

            public object InsertFeature(IFeatureBuffer buffer)
            {
                return null;
            }

            public void Flush()
            {
            }

            #endregion
        }
    }
}
