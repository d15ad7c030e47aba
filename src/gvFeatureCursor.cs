/*
 * Wraps a gView feature cursor so it can be read through the ArcObjects IFeatureCursor and ICursor
 * interfaces, turning each gView feature into a gvFeature. The constructor adjusts the query
 * filter's subfields, opens the gView cursor and creates one RecyclingGeometryCache that every
 * returned gvFeature shares. NextFeature and NextRow then pull from that cursor until it runs dry.
 * The write members do nothing, and InsertFeature and InsertRow return null.
 */
using System;
using gView.Framework.Geometry;
using ESRI.ArcGIS.Geodatabase;

namespace gView.ArcGis.Geodatabase
{
    public class gvFeatureCursor : IFeatureCursor, IDisposable
    {
        #region IFeatureCursor Members

        private IFields _fields = new Fields();
        private gView.Framework.Data.IFeatureCursor _cursor = null;
        private gvFeatureClass _fClass = null;
        private RecyclingGeometryCache _rgc;

        public gvFeatureCursor(gvFeatureClass fClass,
            gView.Framework.Data.IFeatureClass fc,
            gView.Framework.Data.IQueryFilter filter,
            bool recycle)
        {
            this._fields = fClass.Fields;

            // Any SubFields token that reads * once quotes and brackets are removed causes the
            // full field list to be passed to Helper.SetQuerySubFields before the cursor is
            // opened. The scan stops at the first such token.
            if (filter != null)
            {
                string[] subfields = filter.SubFields.Split(' ');
                foreach (string subfield in subfields)
                {
                    string sf = subfield.Replace("\"", "").Replace("[", "").Replace("]", "");
                    if (sf == "*")
                    {
                        this._fields = fClass.Fields;
                        Helper.SetQuerySubFields(filter, _fields);
                        break;
                    }
                }
            }
            this._cursor = fc.GetFeatures(filter);
            this._fClass = fClass;
            _rgc = new RecyclingGeometryCache(recycle);
        }
        ~gvFeatureCursor()
        {
            this.Dispose();
        }
        #region IFeatureCursor Members

        public void DeleteFeature()
        {
        }

        /// <summary>
        /// This is always the feature class's full field list, whether or not the filter named a
        /// wildcard, and FindField searches the same list.
        /// </summary>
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
            if (_cursor != null)
            {
                gView.Framework.Data.IFeature feature = _cursor.NextFeature;
                if (feature == null)
                {
                    // At the end of data the source cursor is disposed once. Nulling it sends
                    // every later call straight to the null return.
                    try
                    {
                        _cursor.Dispose();
                    }
                    catch { }
                    _cursor = null;
                }
                else
                {
                    // Each call reads at most one source feature and wraps it with this cursor's
                    // field list and shared geometry cache.
                    return new gvFeature(_fClass,_fields,feature,_rgc);
                }
            }

            // Both exhaustion and disposal end here.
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
        /// Errors from the source cursor's Dispose are swallowed. After the field is nulled,
        /// repeated calls, including the one from the finalizer, do nothing.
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
