// Stand-in for the host's object library (ESRI.ArcGIS.*): see README.
using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using Microsoft.Win32;

namespace ESRI.ArcGIS.Controls
{
    public interface IHookHelper
    {
        object Hook { get; set; }
        IActiveView ActiveView { get; }
        IMap FocusMap { get; }
    }

    /// <summary>
    /// The map of a hook that is an application or a map; null for any other hook.
    /// </summary>
    public class HookHelperClass : IHookHelper
    {
        public object Hook { get; set; }

        public IMap FocusMap
        {
            // This stub recognises only an application or a map as a hook; the library's
            // HookHelper also accepts map and page layout controls.
            get { return Hook is IApplication ? ((IApplication)Hook).FocusMap : Hook as IMap; }
        }

        public IActiveView ActiveView
        {
            get { return FocusMap as IActiveView; }
        }
    }
}

namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>
    /// Adds and removes "Implemented Categories\{id}" under a key such as
    /// "HKEY_CLASSES_ROOT\CLSID\{guid}".
    /// </summary>
    internal static class Category
    {
        private const string Root = "HKEY_CLASSES_ROOT\\";

        private static string Key(string regKey, Guid id)
        {
            if (regKey.StartsWith(Root, StringComparison.OrdinalIgnoreCase))
                regKey = regKey.Substring(Root.Length);
            return regKey + "\\Implemented Categories\\" + id.ToString("B").ToUpperInvariant();
        }

        internal static void Register(string regKey, Guid id)
        {
            Registry.ClassesRoot.CreateSubKey(Key(regKey, id)).Close();
        }

        internal static void Unregister(string regKey, Guid id)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(Key(regKey, id), false);
        }
    }

    public static class MxCommands
    {
        public static readonly Guid CATID = new Guid("796666A6-CAC6-4C85-85A6-233AD478C94D");
        public static void Register(string regKey) { Category.Register(regKey, CATID); }
        public static void Unregister(string regKey) { Category.Unregister(regKey, CATID); }
    }

    public static class ControlsCommands
    {
        public static readonly Guid CATID = new Guid("C7649307-6F34-42F9-A603-469D67584394");
        public static void Register(string regKey) { Category.Register(regKey, CATID); }
        public static void Unregister(string regKey) { Category.Unregister(regKey, CATID); }
    }
}

namespace ESRI.ArcGIS.ADF.BaseClasses
{
    /// <summary>
    /// This stub exposes only Caption, Enabled and Bitmap; the library's BaseCommand also publishes
    /// the category, message, tooltip and name through ICommand.
    /// </summary>
    public abstract class BaseCommand
    {
        protected string m_category, m_caption, m_message, m_toolTip, m_name;
        protected System.Drawing.Bitmap m_bitmap;
        protected bool m_enabled;

        public string Caption
        {
            get { return m_caption; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
        }

        public System.Drawing.Bitmap Bitmap
        {
            get { return m_bitmap; }
        }

        public abstract void OnCreate(object hook);

        public virtual void OnClick()
        {
        }
    }
}
