/*
 * Map layer over a feature class, registered for COM under its own class id. Its name starts as
 * the class's alias name and can be changed. Drawing searches the class and hands each feature to
 * that feature's own IFeatureDraw.Draw.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace gView.ArcGis.Geodatabase
{
    /// <summary>
    /// Map layer over a feature class; drawing draws each feature of the class.
    /// </summary>
    [Guid("D7A25C3E-91B4-4F68-8E0D-6B3F2C7A5E19"), ClassInterface(ClassInterfaceType.None)]
    public class gvFeatureLayer : ILayer, IFeatureLayer
    {
        private IFeatureClass _fClass;
        private string _name;

        public gvFeatureLayer(IFeatureClass fClass)
        {
            _fClass = fClass;
            // fClass must not be null, because its AliasName is read here.
            _name = fClass.AliasName;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public IFeatureClass FeatureClass
        {
            get { return _fClass; }
            set { _fClass = value; }
        }

        public void Draw(esriDrawPhase drawPhase, IDisplay Display, ITrackCancel trackCancel)
        {
            // The search uses a new filter with no where clause or geometry. A feature that does
            // not implement IFeatureDraw makes the cast below throw.
            IFeatureCursor cursor = _fClass.Search(new QueryFilterClass(), false);
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null)
                ((IFeatureDraw)feature).Draw(drawPhase, Display, null, false, null, esriDrawStyle.esriDSNormal);
        }
    }
}
