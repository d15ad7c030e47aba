// Replacement of the framework library (gView.Framework.*): see README.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using gView.Framework.Data;

namespace gView.Framework.system
{
    public static class PlugInManager
    {
        /// <summary>
        /// A new instance of the loaded class (this assembly first) whose GuidAttribute is id;
        /// null when there is none.
        /// </summary>
        public static object Create(Guid id)
        {
            List<Assembly> assemblies = new List<Assembly> { typeof(PlugInManager).Assembly };
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if (!assemblies.Contains(a) && !a.IsDynamic) assemblies.Add(a);

            foreach (Assembly a in assemblies)
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                catch (Exception) { continue; }

                foreach (Type t in types)
                {
                    if (t != null && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && Matches(t, id))
                        return Activator.CreateInstance(t);
                }
            }
            return null;
        }

        private static bool Matches(Type t, Guid id)
        {
            return t.IsDefined(typeof(GuidAttribute), false) && t.GUID == id && t.GetConstructor(Type.EmptyTypes) != null;
        }

        /// <summary>The GUID of the object's type, Guid.Empty for null.</summary>
        public static Guid PlugInID(object o)
        {
            return o == null ? Guid.Empty : o.GetType().GUID;
        }
    }
}

namespace gView.Framework.FDB
{
    public interface IDatabaseNames
    {
        string DbColName(string name);
    }

    public interface IFeatureUpdater
    {
        bool Insert(IFeatureClass fc, IFeature feature);
        bool Update(IFeatureClass fc, IFeature feature);
        bool Delete(IFeatureClass fc, int oid);
    }
}

namespace gView.Framework.Carto
{
    public class Map
    {
        private readonly List<IDataset> _datasets = new List<IDataset>();
        private readonly List<IDatasetElement> _elements = new List<IDatasetElement>();

        /// <summary>The i-th data set, null when there is none.</summary>
        public IDataset this[int i]
        {
            get { return i >= 0 && i < _datasets.Count ? _datasets[i] : null; }
        }

        public List<IDatasetElement> MapElements { get { return _elements; } }

        internal void AddDataset(IDataset dataset)
        {
            _datasets.Add(dataset);
        }
    }
}

namespace gView.Framework.UI
{
    public interface ITool
    {
        void OnEvent(object mapEvent);
    }
}

namespace gView.Framework.UI.Events
{
    using gView.Framework.Carto;

    public class MapEvent
    {
        public MapEvent(Map map)
        {
            Map = map;
        }

        public Map Map { get; private set; }
        public object UserData { get; set; }
    }
}
