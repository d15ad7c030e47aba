using System;
using ESRI.ArcGIS.ADF.CATIDs;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using gView.Framework.system;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace gView.ArcGis.Geodatabase.UI
{
    [ProgId("gViewOS.AddFeatureDatabaseCmd")]
    [Guid("538AAA0F-5781-4C05-BC59-DF620F9615C2")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AddFeatureDatabaseCmd : ESRI.ArcGIS.ADF.BaseClasses.BaseCommand
    {
        private IHookHelper m_hookHelper = null;
        private IApplication _app = null;
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComRegisterFunction()]
        [ComVisible(false)]
        private static void RegisterFunction(System.Type registerType)
        {
            // Required for ArcGIS Component Category registration 
            ArcGISCategoryRegistration(registerType);
        }
        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComUnregisterFunction()]
        [ComVisible(false)]
        private static void UnregisterFunction(System.Type registerType)
        {
            // Required for ArcGIS Component Category unregistration 
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration - 
        /// Do not edit.
        /// </summary>
        private static void ArcGISCategoryRegistration(System.Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
            ControlsCommands.Register(regKey);

        }
        /// <summary>
        /// Required method for ArcGIS Component Category unregistration - 
        /// Do not edit.
        /// </summary>
        private static void ArcGISCategoryUnregistration(System.Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
            ControlsCommands.Unregister(regKey);

        }

        #endregion


        public AddFeatureDatabaseCmd()
        {
            base.m_category = "gView GIS OS";  //localizable text
            base.m_caption = "Add gView GIS OS Feature Database layer";  //localizable text 
            base.m_message = "Add gView GIS OS Feature Database layer data source to the map";  //localizable text
            base.m_toolTip = "Add gView GIS OS Feature Database layer";  //localizable text
            base.m_name = "gView_OS_AddFeatureDatabaseCmd";   //unique id, non-localizable (e.g. "MyCategory_MyCommand")

            try
            {
                base.m_bitmap = global::gView.ArcGis.Geodatabase.Properties.Resources.world_add;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message, "Invalid Bitmap");
            }
        }

        public override void OnCreate(object hook)
        {
            if (hook == null)
                return;

            try
            {
                if (hook is IApplication)
                {
                    _app = (IApplication)hook;
                    Helper.Application = _app;
                }
                m_hookHelper = new HookHelperClass();
                m_hookHelper.Hook = hook;
                if (m_hookHelper.ActiveView == null)
                {
                    m_hookHelper = null;
                }
            }
            catch
            {
                m_hookHelper = null;
            }

            if (m_hookHelper == null)
            {
                base.m_enabled = false;
            }
            else
            {
                base.m_enabled = true;
            }
        }

        public override void OnClick()
        {
            try
            {
                gView.Framework.UI.ITool add_query = PlugInManager.Create(new System.Guid("11BA5E40-A537-4651-B475-5C7C2D65F36E")) as gView.Framework.UI.ITool;
                if (add_query != null)
                {
                    gView.Framework.Carto.Map map = new gView.Framework.Carto.Map();
                    gView.Framework.UI.Events.MapEvent mapEvent = new gView.Framework.UI.Events.MapEvent(map);
                    mapEvent.UserData = new object(); // Im gView muss für ein onClick Event immer UserData mitgegeben werden!!
                    add_query.OnEvent(mapEvent);

                    if (map[0]!=null)
                    {
                        gView.Framework.Data.IDataset dataset = map[0];

                        System.Type factoryType = typeof(gvWorkspaceFactory);
                        IWorkspaceFactory factory = Activator.CreateInstance(factoryType) as IWorkspaceFactory;

                        PropertySet Properties = new PropertySetClass();
                        Properties.SetProperty("connectionstring", dataset.ConnectionString);
                        Properties.SetProperty("guid", PlugInManager.PlugInID(map[0]));

                        IFeatureWorkspace ws = factory.Open(Properties, 0) as IFeatureWorkspace;
                        if (ws == null) return;

                        foreach (gView.Framework.Data.IDatasetElement element in map.MapElements)
                        {
                            if (element != null && element.Class is gView.Framework.Data.IFeatureClass)
                            {
                                IFeatureClass fc = ws.OpenFeatureClass(element.Class.Name);
                                if (fc == null) continue;

                                if (((gView.Framework.Data.IFeatureClass)element.Class).GeometryType == gView.Framework.Geometry.geometryType.Polygon ||
                                    ((gView.Framework.Data.IFeatureClass)element.Class).GeometryType == gView.Framework.Geometry.geometryType.MultiPolygon ||
                                    ((gView.Framework.Data.IFeatureClass)element.Class).GeometryType == gView.Framework.Geometry.geometryType.Envelope)
                                {
                                    FormSetDefaultGeometryType dlg = new FormSetDefaultGeometryType(fc as gvFeatureClass);
                                    dlg.ShowDialog();
                                    dlg.Dispose();
                                }

                                gvFeatureLayer layer = new gvFeatureLayer(fc);

                                this.m_hookHelper.FocusMap.AddLayer(layer);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }
    }
}
