using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Microsoft.Win32;

namespace gView.ArcGis.Geodatabase
{
    internal static class Helper
    {
        /// <summary>
        /// The application whose command was created last.
        /// </summary>
        public static IApplication Application = null;

        public static UID GetTypeUid(Type type)
        {
            UID uid = new UID();
            uid.Value = type.GUID.ToString("B");
            return uid;
        }

        /// <summary>
        /// Puts the names of all fields in place of the "*" wildcard.
        /// </summary>
        public static void SetQuerySubFields(gView.Framework.Data.IQueryFilter filter, IFields fields)
        {
            filter.SubFields = String.Empty;
            for (int i = 0; i < fields.FieldCount; i++)
                filter.AddField(fields.get_Field(i).Name);
        }

        /// <summary>
        /// Projects the geometry into the given reference; nothing happens when the reference is
        /// null or already the geometry's. With clone the caller's object stays as it was.
        /// </summary>
        public static void ProjectGeometry(ref IGeometry geometry, ISpatialReference spatialReference, bool clone)
        {
            if (geometry == null || spatialReference == null || geometry.SpatialReference == spatialReference)
                return;

            if (clone)
                geometry = (IGeometry)((IClone)geometry).Clone();
            geometry.Project(spatialReference);
        }

        public static class ComReg
        {
            public static void AddComponentCategory(Type type, string catid)
            {
                Registry.ClassesRoot.CreateSubKey(CategoryKey(type, catid)).Close();
            }

            public static void RemComponentCategory(Type type, string catid)
            {
                Registry.ClassesRoot.DeleteSubKeyTree(CategoryKey(type, catid), false);
            }

            private static string CategoryKey(Type type, string catid)
            {
                return "CLSID\\" + type.GUID.ToString("B") + "\\Implemented Categories\\{" + catid + "}";
            }
        }
    }
}
