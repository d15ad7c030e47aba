// The host's part, played by a console program: see README.
using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using gView.ArcGis.Geodatabase.UI;

namespace Example
{
    class Program
    {
        static void Main()
        {
            ApplicationClass app = new ApplicationClass();
            AddFeatureDatabaseCmd cmd = new AddFeatureDatabaseCmd();
            // OnCreate receives the application as its hook before Caption, Enabled or OnClick are
            // used.
            cmd.OnCreate(app);
            Console.WriteLine(cmd.Caption + (cmd.Enabled ? " (enabled)" : " (disabled)"));
            Console.WriteLine("Data set folder:");
            cmd.OnClick();

            IMap map = app.FocusMap;
            // Lists whatever layers the focus map holds once OnClick has returned; an empty map
            // prints nothing more.
            for (int i = 0; i < map.LayerCount; i++)
            {
                // Every layer must be a feature layer, or the cast throws InvalidCastException.
                IFeatureLayer layer = (IFeatureLayer)map.get_Layer(i);
                IFeatureClass fc = layer.FeatureClass;
                Console.WriteLine(layer.Name + ": " + fc.ShapeType + ", " + fc.FeatureCount(null) + " features");

                // Uses no filter and a non-recycling cursor, so each NextFeature gives its own
                // feature object; null ends the loop.
                IFeatureCursor cursor = fc.Search(null, false);
                IFeature feature;
                while ((feature = cursor.NextFeature()) != null)
                {
                    string line = "  " + feature.OID + ":";
                    for (int f = 0; f < feature.Fields.FieldCount; f++)
                    {
                        IField field = feature.Fields.get_Field(f);
                        // The geometry field is left out of the attribute line, and the shape is
                        // summed up after the bar instead.
                        if (field.Type != esriFieldType.esriFieldTypeGeometry)
                            line += " " + field.Name + "=" + feature.get_Value(f);
                    }
                    IPointCollection points = feature.Shape as IPointCollection;
                    // A shape that is not a point collection, such as a single point, is counted
                    // as one point.
                    Console.WriteLine(line + " | " + feature.Shape.GeometryType + ", " + (points != null ? points.PointCount : 1) + " points");
                }

                // A new recording display is used for each layer, so the kinds printed are only
                // the draw calls this layer's Draw made.
                SimpleDisplayClass display = new SimpleDisplayClass();
                layer.Draw(esriDrawPhase.esriDPGeography, display, null);
                string drawn = "  drawn:";
                foreach (var item in display.Drawn)
                    drawn += " " + item.Key;
                Console.WriteLine(drawn);
            }
        }
    }
}
