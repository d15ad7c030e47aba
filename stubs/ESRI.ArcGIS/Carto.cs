// Stand-in for the host's object library (ESRI.ArcGIS.*): see README.
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer
    {
        string Name { get; set; }
        void Draw(esriDrawPhase drawPhase, IDisplay display, ITrackCancel trackCancel);
    }

    public interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; set; }
    }

    public interface IActiveView { }

    public interface IMap
    {
        void AddLayer(ILayer layer);
        int LayerCount { get; }
        ILayer get_Layer(int i);
    }

    public class MapClass : IMap, IActiveView
    {
        private readonly List<ILayer> _layers = new List<ILayer>();

        public void AddLayer(ILayer layer)
        {
            _layers.Add(layer);
        }

        public int LayerCount
        {
            get { return _layers.Count; }
        }

        public ILayer get_Layer(int i)
        {
            return _layers[i];
        }
    }

    /// <summary>
    /// Keeps what is added (geometries are copied) and counts the Invalidate calls.
    /// </summary>
    public class InvalidAreaClass : IInvalidArea
    {
        public List<object> Added = new List<object>();
        public int InvalidateCount;

        public IDisplay Display { get; set; }

        public void Add(object geometry)
        {
            IClone clone = geometry as IClone;
            Added.Add(clone != null ? clone.Clone() : geometry);
        }

        /// <summary>
        /// This stub only counts the calls and redraws nothing, unlike the library's InvalidArea,
        /// which invalidates the area on its display.
        /// </summary>
        public void Invalidate(short cacheId)
        {
            InvalidateCount++;
        }
    }
}

namespace ESRI.ArcGIS.Framework
{
    public interface IApplication
    {
        IMap FocusMap { get; }
    }

    public class ApplicationClass : IApplication
    {
        public IMap FocusMap { get; } = new MapClass();
    }
}
