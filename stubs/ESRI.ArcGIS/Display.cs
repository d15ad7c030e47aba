// Stand-in for the host's object library (ESRI.ArcGIS.*): see README.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
    public enum esriScreenCache { esriAllScreenCaches = -1 }

    public interface ISymbol { }
    public interface IDisplayFeedback { }

    public interface IDisplayTransformation
    {
        ISpatialReference SpatialReference { get; set; }
        IEnvelope Bounds { get; set; }
    }

    public class DisplayTransformationClass : IDisplayTransformation
    {
        public ISpatialReference SpatialReference { get; set; }
        public IEnvelope Bounds { get; set; }
    }

    public interface IDisplay
    {
        void SetSymbol(ISymbol symbol);
        IDisplayTransformation DisplayTransformation { get; }
        void DrawPoint(IGeometry geometry);
        void DrawMultipoint(IGeometry geometry);
        void DrawPolyline(IGeometry geometry);
        void DrawPolygon(IGeometry geometry);
    }

    /// <summary>
    /// Keeps what it is asked to draw: the kind ("Point", "Multipoint", "Polyline", "Polygon")
    /// and a copy of the geometry as it was then.
    /// </summary>
    public class SimpleDisplayClass : IDisplay
    {
        public List<KeyValuePair<string, IGeometry>> Drawn = new List<KeyValuePair<string, IGeometry>>();
        public ISymbol Symbol;

        public IDisplayTransformation DisplayTransformation { get; } = new DisplayTransformationClass();

        public void SetSymbol(ISymbol symbol)
        {
            Symbol = symbol;
        }

        public void DrawPoint(IGeometry geometry) { Keep("Point", geometry); }
        public void DrawMultipoint(IGeometry geometry) { Keep("Multipoint", geometry); }
        public void DrawPolyline(IGeometry geometry) { Keep("Polyline", geometry); }
        public void DrawPolygon(IGeometry geometry) { Keep("Polygon", geometry); }

        /// <summary>
        /// This stub records the calls instead of drawing and needs no StartDrawing or
        /// FinishDrawing around them, unlike the library's SimpleDisplay, which renders to the
        /// device it was started on.
        /// </summary>
        private void Keep(string kind, IGeometry geometry)
        {
            IClone clone = geometry as IClone;
            Drawn.Add(new KeyValuePair<string, IGeometry>(kind, clone != null ? (IGeometry)clone.Clone() : geometry));
        }
    }
}
