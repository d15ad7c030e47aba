/*
 * Collects gvFeature buffers into an EditedFeatureCache built for one feature class and reads them
 * back in cache order. Inserts go to the cache, while NextFeature walks it with its own position.
 * Row calls forward to the feature calls. Deleting, flushing and disposing do nothing here.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;

namespace gView.ArcGis.Geodatabase
{
    public class gvInsertCursor : IFeatureCursor, ICursor, IDisposable
    {
        private EditedFeatureCache _cache;
        private IFields _fields = new FieldsClass();
        private int _pos = 0;

        public gvInsertCursor(gvFeatureClass fc)
        {
            // The constructor replaces the initial empty field set with the feature class's
            // fields, so FindField looks names up there.
            _fields = fc.Fields;
            _cache = new EditedFeatureCache(fc);
        }

        #region IFeatureCursor Member

        public void DeleteFeature()
        {
        }

        public IFields Fields
        {
            get { return _fields; }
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
            // Other buffer types are rejected before anything is cached.
            if (!(buffer is gvFeature)) throw new ArgumentException("Argument is not a gvFeature object");

            _cache.Add((gvFeature)buffer);

            // The returned id is the cache count after the add plus 1000000. For example, with 3
            // cached features the result is 1000003.
            return (long)(_cache.AllFeatures.Count + 1000000);
        }

        public IFeature NextFeature()
        {
            // Reading starts at the first cached feature, whatever has been inserted since. The
            // end is reported with null.
            if (_pos >= _cache.AllFeatures.Count)
                return null;

            return _cache.AllFeatures[_pos++];
        }

        public void UpdateFeature(IFeature Object)
        {
        }

        #endregion

        #region ICursor Member

        public void DeleteRow()
        {
        }

        public object InsertRow(IRowBuffer buffer)
        {
            // A row buffer that is not an IFeatureBuffer fails this cast with an
            // InvalidCastException.
            return this.InsertFeature((IFeatureBuffer)buffer);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public IRow NextRow()
        {
            return this.NextFeature();
        }

        public void UpdateRow(IRow Row)
        {
            this.UpdateFeature((IFeature)Row);
        }

        #endregion

        #region IDisposable Member

        public void Dispose()
        {
        }

        #endregion
    }
}
