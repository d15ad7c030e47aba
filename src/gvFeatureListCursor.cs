using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace gView.ArcGis.Geodatabase
{
    /// <summary>
    /// Walks a fixed list of features in order. The end is reported by returning null.
    /// </summary>
    public class gvFeatureListCursor:IFeatureCursor, ICursor
    {
        private List<IFeature> _features = null;
        private int pos = 0;

        /// <summary>
        /// The list is kept by reference, so items appended later are still returned if the cursor
        /// has not yet passed them.
        /// </summary>
        public gvFeatureListCursor(List<IFeature> features)
        {
            _features = features;
        }

        #region IFeatureCursor Member

        public void DeleteFeature()
        {
            throw new NotImplementedException();
        }

        public IFields Fields
        {
            get { throw new NotImplementedException(); }
        }

        public int FindField(string Name)
        {
            throw new NotImplementedException();
        }

        public void Flush()
        {
            throw new NotImplementedException();
        }

        public object InsertFeature(IFeatureBuffer buffer)
        {
            throw new NotImplementedException();
        }

        [System.Diagnostics.DebuggerStepThrough]
        public IFeature NextFeature()
        {
            // A null list behaves like an empty one. pos advances only when a feature is returned,
            // so every call after the end keeps returning null.
            if (_features != null && pos < _features.Count)
                return _features[pos++];
            return null;
        }

        public void UpdateFeature(IFeature Object)
        {
            throw new NotImplementedException();
        }

        #endregion
        #region ICursor Member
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
            // Shares the same position as NextFeature, so mixing the two calls never returns a
            // feature twice.
            return NextFeature();
        }

        public void UpdateRow(IRow Row)
        {
        }

        #endregion
    }
}
