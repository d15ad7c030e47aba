/*
 * Exposes gView data sources to ArcGIS as a COM workspace factory. Open turns an ArcGIS property
 * set into a Config holding a connection string, a plugin Guid and an optional layer list. That
 * Config is wrapped in a gvWorkspaceName, and gvFeatureWorkspace.Create builds the workspace from
 * the name. The factory keeps the most recent Config in m_config, and Create falls back to it when
 * given no properties. Config creates and opens the gView dataset lazily through PlugInManager,
 * keyed by the Guid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using System.IO;
using gView.Framework.system;

namespace gView.ArcGis.Geodatabase
{
    [
        ClassInterface(ClassInterfaceType.None),
        Guid("C95DB8B6-B072-4F8C-9CE1-5DD309A26CEC"),
        ProgId("esriDataSourcesFile.gvOSWorkspaceFactory.1")
    ]
    public class gvWorkspaceFactory : IWorkspaceFactory
    {
        /// <summary>
        /// Replaced on every Open and OpenFromFile, and read back through the config property when
        /// those methods build their workspace name.
        /// </summary>
        private Config m_config;

        #region COM Reg

        /// <summary>
        /// Runs at COM registration and adds the type to three component categories by ID;
        /// UnregistrationFunction removes the same three, so the two lists must stay identical.
        /// </summary>
        [ComRegisterFunction]
        static void RegistrationFunction(Type t)
        {
            Helper.ComReg.AddComponentCategory(t, "07BC056E-DB8A-11D1-AA81-00C04FA33A15");
            Helper.ComReg.AddComponentCategory(t, "40FC6ED5-2438-11CF-A3DB-080036F12502");
            Helper.ComReg.AddComponentCategory(t, "C0CE08F6-9CC1-11D0-B4AD-0000F8037368");
        }

        [ComUnregisterFunction]
        static void UnregistrationFunction(Type t)
        {
            Helper.ComReg.RemComponentCategory(t, "07BC056E-DB8A-11D1-AA81-00C04FA33A15");
            Helper.ComReg.RemComponentCategory(t, "40FC6ED5-2438-11CF-A3DB-080036F12502");
            Helper.ComReg.RemComponentCategory(t, "C0CE08F6-9CC1-11D0-B4AD-0000F8037368");
        }

        #endregion

        /// <summary>
        /// Open appends each workspace it returns; OpenFromFile does not, and nothing in the shown
        /// code removes entries.
        /// </summary>
        private List<IWorkspace> _wkspaces = new List<IWorkspace>();

        #region IWorkspaceFactory Member

        /// <summary>
        /// Always false, like IsWorkspace and GetWorkspaceName returning null, so this factory
        /// claims no file-based workspaces.
        /// </summary>
        public bool ContainsWorkspace(string parentDirectory, IFileNames FileNames)
        {
            return false;
        }

        public bool Copy(IWorkspaceName WorkspaceName, string destinationFolder, out IWorkspaceName workspaceNameCopy)
        {
            workspaceNameCopy = null;
            return false;
        }

        /// <summary>
        /// Uses the given connection properties; without them, the Config left by the last Open
        /// or OpenFromFile.
        /// </summary>
        public IWorkspaceName Create(string parentDirectory, string Name, IPropertySet ConnectionProperties, int hWnd)
        {
            return new gvWorkspaceName(this, ConnectionProperties != null ? new Config(ConnectionProperties) : m_config);
        }

        public UID GetClassID()
        {
            return Helper.GetTypeUid(typeof(gvWorkspaceFactory));
        }

        public IWorkspaceName GetWorkspaceName(string parentDirectory, IFileNames FileNames)
        {
            return null;
        }

        public bool IsWorkspace(string FileName)
        {
            return false;
        }

        public bool Move(IWorkspaceName WorkspaceName, string destinationFolder)
        {
            return false;
        }

        public IWorkspace Open(IPropertySet ConnectionProperties, int hWnd)
        {
            IWorkspace iwork = null;

            // Must run before the next line, which reads the new Config back through the config
            // property rather than from a local.
            m_config = new Config(ConnectionProperties);
            gvWorkspaceName wks = new gvWorkspaceName(this, config);
            // The gvWorkspaceName constructor has already opened the plugin dataset to build its
            // browse name, so a connection exists before the workspace is created.
            iwork = gvFeatureWorkspace.Create(wks);

            _wkspaces.Add(iwork);

            return iwork;
        }

        /// <summary>
        /// Unlike Open, the workspace built here is not recorded in _wkspaces.
        /// </summary>
        public IWorkspace OpenFromFile(string FileName, int hWnd)
        {
            IWorkspace iwork = null;

            FileInfo fi=new FileInfo(FileName);
            m_config = new Config(fi);
            gvWorkspaceName wks = new gvWorkspaceName(this, config);
            iwork = gvFeatureWorkspace.Create(wks);

            return iwork;
        }

        internal Config config
        {
            get
            {
                return m_config;
            }
        }

        public IPropertySet ReadConnectionPropertiesFromFile(string FileName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public esriWorkspaceType WorkspaceType
        {
            get { return esriWorkspaceType.esriRemoteDatabaseWorkspace; }
        }

        /// <summary>
        /// For example, plural true gives "gView GIS Data Connections" and false gives "gView GIS
        /// Data Connection".
        /// </summary>
        public string get_WorkspaceDescription(bool plural)
        {
            return "gView GIS Data Connection" + (plural ? "s" : "");
        }

        #endregion
    }

    /// <summary>
    /// Carries what is needed to open a gView dataset, namely the connection string and the plugin
    /// Guid, read from the keys "connectionstring", "guid" and "layers".
    /// </summary>
    public class Config
    {
        public string ConnectionString = String.Empty;
        public Guid Guid;
        public string[] Layers;

        private IPropertySet _ps;
        private gView.Framework.Data.IDataset _dataset;

        public Config(IPropertySet propertySet)
        {
            _ps = propertySet;

            // Neither required value is guarded, so a missing or malformed connection string or
            // Guid makes the constructor throw, unlike the layer list below.
            ConnectionString = _ps.GetProperty("connectionstring").ToString();
            Guid = new Guid(_ps.GetProperty("guid").ToString());

            // Layers is a semicolon-separated list, so "roads;rivers" gives two entries; any error
            // while reading it is swallowed and leaves Layers null.
            try
            {
                if (_ps.GetProperty("layers") != null)
                    Layers = _ps.GetProperty("layers").ToString().Split(';');
            }
            catch
            {
            }

        }

        public Config(FileInfo fi)
        {
        }

        public IPropertySet connectionPropertySet
        {
            get
            {
                return _ps;
            }
            set
            {
                _ps = value;
            }
        }

        public gView.Framework.Data.IDataset Dataset
        {
            get
            {
                try
                {

                    // The dataset is cached only once Open returns true, so a failed open leaves
                    // _dataset null and the next get tries again.
                    if (_dataset == null)
                    {
                        // Builds the plugin instance from Guid; any exception while creating,
                        // configuring or opening it is caught below and yields null.
                        gView.Framework.Data.IDataset ds = PlugInManager.Create(Guid) as gView.Framework.Data.IDataset;
                        ds.ConnectionString = ConnectionString;
                        if (ds.Open() == true)
                        {
                            _dataset = ds;
                        }
                    }
                    return _dataset;
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
