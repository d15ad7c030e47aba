/*
 * Acts as the COM name object for one gView workspace, holding the factory and the Config it was
 * created from. It derives its browse name as "group: name" from the opened dataset. Open
 * delegates to gvFeatureWorkspace.Create. For persistence it writes the connection string and then
 * the plugin Guid as two strings, and Load rebuilds a Config from them in that order.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using System.Runtime.InteropServices;
using gView.Framework.Data;
using gView.Framework.system;

namespace gView.ArcGis.Geodatabase
{
    [
       Guid("FE4F5163-81DF-4692-93D9-6DD617E6D674"),
       ClassInterface(ClassInterfaceType.None)
    ]
    public class gvWorkspaceName : IWorkspaceName, ESRI.ArcGIS.esriSystem.IName, ESRI.ArcGIS.esriSystem.IPersistStream, ESRI.ArcGIS.esriSystem.IPersist
    {
        private gvWorkspaceFactory _factory;
        private Config _config;
        private string m_browseName = String.Empty;

        /// <summary>
        /// Used when COM creates the object, for example before Load restores it; _factory and
        /// _config stay null until set.
        /// </summary>
        public gvWorkspaceName()
        {
        }

        internal gvWorkspaceName(gvWorkspaceFactory gvWorkspaceFactory, Config conf)
        {
            _factory = gvWorkspaceFactory;
            _config = conf;

            // Reading Dataset opens the plugin dataset, so building a name needs a working
            // connection; a group "SQL" with dataset "roads" gives "SQL: roads".
            m_browseName = _config.Dataset.DatasetGroupName + ": " + _config.Dataset.DatasetName;
        }

        internal Config config
        {
            get
            {
                return _config;
            }
        }

        #region IWorkspaceName Member

        public string BrowseName
        {
            get
            {
                return m_browseName;
            }
            set
            {
                m_browseName = value;
            }
        }

        public string Category
        {
            get { return "gView.Data"; }
        }

        public IPropertySet ConnectionProperties
        {
            get
            {
                return _config.connectionPropertySet;
            }
            // Assigned values are discarded; the properties always come from the Config.
            set
            {
                
            }
        }

        public string PathName
        {
            get
            {
                return String.Empty;
            }
            set
            {
                
            }
        }

        public esriWorkspaceType Type
        {
            get { return esriWorkspaceType.esriRemoteDatabaseWorkspace; }
        }

        public IWorkspaceFactory WorkspaceFactory
        {
            get 
            {
                // A name restored by Load has no factory, so a new one is created on first access
                // and kept.
                if (_factory == null)
                {
                    _factory = new gvWorkspaceFactory();
                }
                return _factory;
            }
        }

        private string m_wksfProgID;
        public string WorkspaceFactoryProgID
        {
            get
            {
                return m_wksfProgID;
            }
            set
            {
                m_wksfProgID = value;
            }
        }

        #endregion

        #region IName Member

        public string NameString
        {
            get
            {
                return "gView.Workspace";
            }
            set
            {
                
            }
        }

        public object Open()
        {
            return gvFeatureWorkspace.Create(this);
        }

        #endregion

        #region IPersistStream Member

        public void GetClassID(out Guid pClassID)
        {
            // Returns the Guid attribute of the runtime type, which is the one declared on this
            // class.
            pClassID = this.GetType().GUID;
        }

        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize.QuadPart = 0;
        }

        public void IsDirty()
        {
            
        }

        /// <summary>
        /// Must read in the same order as Save writes, connection string first and then the Guid
        /// string, or the values land in the wrong fields.
        /// </summary>
        public void Load(IStream pstm)
        {
            StreamHelper sh = new StreamHelper(pstm);

            String cs = sh.readString();
            Guid pluginGuid = new Guid(sh.readString());

            PropertySet ps = new PropertySet();
            ps.SetProperty("connectionstring", cs);
            // The keys must match those Config reads; the Guid is stored as an object, and Config
            // turns it back into a string and parses it again.
            ps.SetProperty("guid", pluginGuid);

            // Layers are never persisted, so a Config restored here has Layers null.
            _config = new Config(ps);
            m_browseName = _config.Dataset.DatasetGroupName + ": " + _config.Dataset.DatasetName;

        }

        public void Save(IStream pstm, int fClearDirty)
        {
            StreamHelper sh = new StreamHelper(pstm);

            // Only these two values form the stream format; anything else in the Config is lost
            // across Save and Load.
            sh.writeString(_config.ConnectionString);
            sh.writeString(_config.Guid.ToString());
        }

        #endregion
    }
}
