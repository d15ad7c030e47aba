using System;
using System.Collections.Generic;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using gView.Framework.system;
using System.Runtime.InteropServices;
using Geometry = ESRI.ArcGIS.Geometry;
using DataSourcesFile = gView.DataSources.File10;

namespace gView.ArcGis.Geodatabase
{
    #region gvSelectionSet

    [Guid("F13757FE-5AD9-4DFB-AEED-C67AD5513B1C"), ClassInterface(ClassInterfaceType.None)]
    public partial class gvSelectionSet : ISelectionSet2
    {
        private gvFeatureClass _fClass;
        private List<int> m_oids = new List<int>();

        public gvSelectionSet(gvFeatureClass gvFeatureClass)
        {
            _fClass = gvFeatureClass;
        }

        private gvFeatureClass gvFeatureClass
        {
            get { return _fClass; }
        }

        public List<int> oids
        {
            get { return m_oids; }
        }

        #region ISelectionSet2 Member

        public void Add(int OID)
        {
            oids.Add(OID);
        }

        public void AddList(int Count, ref int OIDList)
        {
            // AddList replaces the current contents instead of appending to them. A later Add
            // keeps duplicates, so Count can exceed the number of distinct IDs.
            oids.Clear();

            int[] ids = ConvertUnmanagedArray(ref OIDList, Count);
            for (int i = 0; i < Count; i++)
                oids.Add(ids[i]);
        }

        public void Combine(ISelectionSet otherSet, esriSetOperation setOp, out ISelectionSet resultSet)
        {
            resultSet = (ISelectionSet)this;
            IEnumIDs enumIds = otherSet.IDs;

            // The loop is bounded by otherSet.Count and takes exactly one Next() per step, so the
            // enumerator is never asked past its end. This set is modified in place and returned
            // as resultSet, so the caller's original set changes too.
            for (int i = 0; i < otherSet.Count; i++)
            {
				int id=enumIds.Next();
				// Only IDs present in otherSet are visited. For an intersection, IDs held only by
				// this set are never reached, and the Remove on an absent ID does nothing.
				// Example: {1,2} with {2,3} stays {1,2}.
				if (oids.Contains(id))
				{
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
					if (setOp == esriSetOperation.esriSetUnion)
					{
						oids.Add(id);
					}
					if (setOp == esriSetOperation.esriSetIntersection)
					{
						oids.Remove(id);
					}
					if (setOp == esriSetOperation.esriSetSymDifference)
					{
						oids.Add(id);
					}
				}
            }
        }

        public int Count
        {
            get { return oids.Count; }
        }

        public IEnumIDs IDs
        {
            get
            {
                return new gvEnumIds(this);
            }
        }

        public void MakePermanent()
        {
        }

        public void Refresh()
        {
        }

        public void RemoveList(int Count, ref int OIDList)
        {
            int[] ids = ConvertUnmanagedArray(ref OIDList, Count);
            // List.Remove drops only the first match, so an ID added twice needs two removals.
            for (int i = 0; i < Count; i++)
                oids.Remove(ids[i]);
        }

        /// <summary>
        /// Reads size ints in a row, starting at the referenced element, so the caller must pass
        /// the first element of an array of at least size values. Pinning keeps the address fixed
        /// while it is read.
        /// </summary>
        unsafe protected static int[] ConvertUnmanagedArray(ref int arrayPointer, int size)
        {
            int[] array = new int[size];

            fixed (int* ptr = &arrayPointer)
                for (int i = 0; i < size; i++)
                    array[i] = ptr[i];

            return array;
        }

        public void Search(IQueryFilter pQueryFilter, bool Recycling, out ICursor ppCursor)
        {
            if (pQueryFilter == null)
            {
                pQueryFilter = new QueryFilterClass();
                pQueryFilter.AddField("*");
            }
            // While the class is being edited, every field is requested so that the rows come back
            // complete.
            if (((IDatasetEdit)_fClass).IsBeingEdited())
            {
                pQueryFilter.SubFields = "*";
            }

            // The whole selection goes into one IN list, so the clause grows with the set. For
            // oids 3,7,9 it reads "<oidcol> in (3,7,9)". Any WhereClause the caller set is
            // overwritten.
            if (oids.Count > 0)
            {
                string where = _fClass.DbColName(_fClass.OIDFieldName) + " in (";
                for (int i = 0; i < oids.Count; i++)
                {
                    where += oids[i].ToString();
                    if (i < oids.Count - 1) where += ",";
                }
                where += ")";

                pQueryFilter.WhereClause = where;
            }
            else if (!(pQueryFilter is ISpatialFilter) || ((ISpatialFilter)pQueryFilter).Geometry == null)
            {
                pQueryFilter.WhereClause = _fClass.DbColName(_fClass.OIDFieldName) + "=-1";
            }
            ppCursor = ((ITable)_fClass).Search(pQueryFilter, Recycling);
        }

        public ITable Target
        {
            get { return gvFeatureClass; }
        }

        #endregion
    }

    #endregion

    #region class EnumRelationshipClass

    internal class EnumRelationshipClass : IEnumRelationshipClass
    {
        #region IEnumRelationshipClass Member

        [System.Diagnostics.DebuggerStepThrough]
        public IRelationshipClass Next()
        {
            // Throwing on the first call marks the enumeration as empty to COM callers.
            throw new COMException("", 1);
        }

        public void Reset()
        {
        }

        #endregion
    }
    #endregion

    internal partial class EditedFeatureCache
    {
        private List<gvFeature> _features;
        private System.Data.DataTable _tab;
        private string _idName;
        private gvFeatureClass _fClass;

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
                col.AllowDBNull = true;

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
                    // GlobalID is given a long column although the same class holds a Guid, so
                    // assigning such a value may throw.
                    case esriFieldType.esriFieldTypeGlobalID:
                        col.DataType = typeof(long);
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

        public void Add(gvFeature feature)
        {
            if (feature == null)
                return;

            gvFeature other = ByOid(feature.OID);
            if (other != null)
            {
                _features.Remove(other);
                // Any earlier cached version of the same OID is removed from both the list and the
                // table. This keeps one row per OID, so ByOid and the cursor agree.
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
            // The OID is written before the field loop, because the feature's own fields may not
            // include it.
            dRow[_idName] = feature.OID;
            for (int i = 0; i < fields.FieldCount; i++)
            {
                IField field = fields.get_Field(i);
                object fValue = feature.get_Value(i);

                // DataRow does not accept null, so missing values are stored as DBNull. A field
                // name with no matching column throws.
                dRow[field.Name] = (fValue == null ? DBNull.Value : fValue);
            }
            _tab.Rows.Add(dRow);
        }
        /// <summary>
        /// Linear scan that returns the first match. Add keeps OIDs unique, so that is the only
        /// match.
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

        public List<gvFeature> AllFeatures
        {
            get
            {
                return _features;
            }
        }

        public IFeatureCursor Select(gView.Framework.Data.IQueryFilter filter, RecyclingGeometryCache rgc)
        {
            // Callers must handle null when nothing is cached, not only an empty cursor.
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
            private List<int> _ids = new List<int>();
            private gView.Framework.Data.spatialRelation _spatialRel = gView.Framework.Data.spatialRelation.SpatialRelationIntersects;

            public Cursor(EditedFeatureCache cache, gView.Framework.Data.IQueryFilter filter, RecyclingGeometryCache rgc)
            {
                _cache = cache;
                _filter = filter;

                // A row-ID filter contributes its own clause in place of WhereClause. Double
                // quotes are stripped because DataTable.Select does not take quoted identifiers. A
                // null clause throws here.
                string where = (filter is gView.Framework.Data.IRowIDFilter ? ((gView.Framework.Data.IRowIDFilter)filter).RowIDWhereClause : filter.WhereClause);
                System.Data.DataRow[] rows = _cache._tab.Select(where.Replace("\"", ""));
                if (rows != null)
                {
                    foreach (System.Data.DataRow row in rows)
                        _ids.Add((int)row[_cache._idName]);
                }

                if (filter is gView.Framework.Data.ISpatialFilter)
                {
                    _filterGeometry = Proxy.From_gView(((gView.Framework.Data.ISpatialFilter)filter).Geometry, rgc);
                    _filterGeometry.SpatialReference = cache._fClass.SpatialReference;

                    _spatialRel = ((gView.Framework.Data.ISpatialFilter)filter).SpatialRelation;
                }
            }

            #region IFeatureCursor Member

            /// <summary>
            /// Skipped features recurse, so a long run of deleted or non-matching features deepens
            /// the stack by one frame each.
            /// </summary>
            public IFeature NextFeature()
            {
                if (_pos >= _ids.Count) return null;

                gvFeature impF = _cache.ByOid(_ids[_pos++]);
                if (impF == null || impF.Deleted) return NextFeature();

                if (_filterGeometry != null)
                {
                    if (impF.Shape == null) return NextFeature();

                    // The filter geometry is reprojected in place to each feature's spatial
                    // reference, so later comparisons use the last projection applied.
                    Helper.ProjectGeometry(ref _filterGeometry, impF.Shape.SpatialReference, true);

                    IRelationalOperator relOp = (IRelationalOperator)_filterGeometry;

                    // Any other relation applies no spatial test, so the feature passes.
                    switch (_spatialRel)
                    {
                        case gView.Framework.Data.spatialRelation.SpatialRelationIntersects:
                            // Intersects is built as contains, overlaps, crosses or within.
                            // Touching alone does not pass.
                            if (!relOp.Contains(impF.Shape) &&
                                !relOp.Overlaps(impF.Shape) &&
                                !relOp.Crosses(impF.Shape) &&
                                !relOp.Within(impF.Shape))
                                return NextFeature();
                            break;
                        // Both envelope relations test the feature's envelope against the filter
                        // geometry itself, not against the filter's envelope.
                        case gView.Framework.Data.spatialRelation.SpatialRelationMapEnvelopeIntersects:
                        case gView.Framework.Data.spatialRelation.SpatialRelationEnvelopeIntersects:
                            if (!relOp.Contains(impF.Shape.Envelope) &&
                                !relOp.Overlaps(impF.Shape.Envelope) &&
                                !relOp.Crosses(impF.Shape.Envelope) &&
                                !relOp.Within(impF.Shape.Envelope))
                                return NextFeature();
                            break;
                        case gView.Framework.Data.spatialRelation.SpatialRelationContains:
                            if (!relOp.Contains(impF.Shape))
                                return NextFeature();
                            break;
                        case gView.Framework.Data.spatialRelation.SpatialRelationWithin:
                            if (!relOp.Within(impF.Shape))
                                return NextFeature();
                            break;
                    }
                }

                return impF;
            }

            #endregion
        }
    }
}
