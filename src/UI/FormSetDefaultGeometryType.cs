/*
 * Dialog that sets a feature class's default geometry type: the chosen drop-down entry is written
 * to the class's _defaultGeometryType when OK is clicked, while Cancel leaves the class unchanged.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Geometry;

namespace gView.ArcGis.Geodatabase.UI
{
    public partial class FormSetDefaultGeometryType : Form
    {
        /// <summary>
        /// Uses the same order as the designer's items (Polygon, Polyline, Point, Multipoint), so
        /// the selected index maps straight to a type.
        /// </summary>
        private static readonly esriGeometryType[] _types = {
            esriGeometryType.esriGeometryPolygon, esriGeometryType.esriGeometryPolyline,
            esriGeometryType.esriGeometryPoint, esriGeometryType.esriGeometryMultipoint };
        private readonly gvFeatureClass _fc;

        public FormSetDefaultGeometryType(gvFeatureClass fc)
        {
            InitializeComponent();
            _fc = fc;
            lblClass.Text = "Feature class: " + (fc != null ? fc.Name : "");
            cmbGeometryType.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (_fc != null && cmbGeometryType.SelectedIndex >= 0)
                _fc._defaultGeometryType = _types[cmbGeometryType.SelectedIndex];
        }
    }
}
