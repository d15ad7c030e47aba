/*
 * Reads features for an edit session by merging two sources: the features the feature class's edit
 * cache selects, and those from a gView feature cursor over the same filter. The constructor
 * prepares the filter, opens the gView cursor, then asks the edit cache for its matches.
 * NextFeature first drains the cached edits, then walks the gView features and wraps each in a
 * gvFeature. Source features whose OID the edit cache knows are left out, so an edited feature
 * appears once, in its cached form. Both streams share one RecyclingGeometryCache, and the write
 * members do nothing.
 */
using System;
using ESRI.ArcGIS.Geodatabase;

namespace gView.ArcGis.Geodatabase
{
    public class gvEditsessionFeatureCursor : IFeatureCursor, IDisposable
    {
        #region IFeatureCursor Members

        private IFields _fields = new Fields();
        private gView.Framework.Data.IFeatureCursor _cursor = null;
        private gvFeatureClass _fClass = null;
        private EditedFeatureCache _editCache;
        private IFeatureCursor _editFeatureCursor;
        private RecyclingGeometryCache _rgc;

        public gvEditsessionFeatureCursor(gvFeatureClass fClass, 
            gView.Framework.Data.IFeatureClass fc,
            gView.Framework.Data.IQueryFilter filter,
            bool recycle)
        {
            this._fields = fClass.Fields;

            // When a filter is given, its SubFields string is split on spaces and each token is
            // stripped of quotes and square brackets, so "*", [*] and * all count as the wildcard.
            // The first such token hands the full field list to Helper.SetQuerySubFields and ends
            // the scan; the filter's SubFields must be non-null here.
            if (filter != null)
            {
                string[] subfields = filter.SubFields.Split(' ');
                foreach (string subfield in subfields)
                {
                    string sf=subfield.Replace("\"","").Replace("[","").Replace("]","");
                    if (sf == "*")
                    {
                        this._fields = fClass.Fields;
                        Helper.SetQuerySubFields(filter, _fields);
                        break;
                    }
                }
            }
            // The gView cursor is opened only after the subfield adjustment, so it runs with the
            // rewritten filter. The edit cache is queried below with that same filter object and
            // the same geometry cache.
            this._cursor = fc.GetFeatures(filter);
            this._fClass = fClass;
            this._editCache = this._fClass.EditFeatureCache;
            _rgc = new RecyclingGeometryCache(recycle);

            _editFeatureCursor = _editCache.Select(filter,_rgc);
        }
        ~gvEditsessionFeatureCursor()
        {
            this.Dispose();
        }
        #region IFeatureCursor Members

        public void DeleteFeature()
        {
        }

        public IFields Fields
        {
            get { return this._fields; }
        }

        public int FindField(string Name)
        {
            return _fields.FindField(Name);
        }

        public void Flush()
        {
        }

        public object InsertFeature(IFeatureBuffer buffer)
        {
            return null;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public IFeature NextFeature()
        {
            // Edited features come first. Once that cursor reports no more, it is dropped, so
            // later calls go straight to the source loop.
            if (_editFeatureCursor != null)
            {
                gvFeature feature = (gvFeature)_editFeatureCursor.NextFeature();
                if (feature != null)
                {
                    return feature;
                }
                else
                {
                    _editFeatureCursor = null;
                }
            }
            // This is a loop rather than an if because a skipped feature must be followed by
            // another read within the same call.
            while (_cursor != null)
            {                
                gView.Framework.Data.IFeature feature = _cursor.NextFeature;
                if (feature == null)
                {
                    try
                    {
                        _cursor.Dispose();
                    }
                    catch { }
                    _cursor = null;
                }
                else
                {
                    // A source feature with a cached OID is skipped and the loop reads the next.
                    gvFeature editFeature = _editCache.ByOid(feature.OID);
                    if (editFeature != null)
                    {
                        // bereits im gvEditsessionFeaturecursor enthalten
                        // -> Dieses Feature wird übersprungen
                        continue;
                    }
                    // Every wrapper is built with this cursor's field list and the one geometry
                    // cache created in the constructor.
                    return new gvFeature(_fClass,_fields, feature, _rgc);
                }
            }

			// Once both cursors are exhausted, every call returns null.
			return null;
        }

        public void UpdateFeature(IFeature Object)
        {
        }

        #endregion
        #region ICursor Members

        public void DeleteRow()
        {
        }

        public object InsertRow(IRowBuffer buffer)
        {
            return null;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public IRow NextRow()
        {
            // NextRow yields the same sequence as NextFeature, so mixing the two calls advances
            // one shared position.
            return this.NextFeature();
        }

        public void UpdateRow(IRow Row)
        {
        }

        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only the gView source cursor is released here, and errors from its Dispose are
        /// swallowed. Once the field is nulled, a second call, such as one from the finalizer, does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_cursor != null)
                    _cursor.Dispose();

                _cursor = null;
            }
            catch { }
        }

        #endregion
    }
}
