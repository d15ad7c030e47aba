// Stand-in for the host's object library (ESRI.ArcGIS.*): see README.
using System;
using System.Collections.Generic;
using System.IO;

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriDrawPhase { esriDPGeography = 1, esriDPAnnotation = 2, esriDPSelection = 4 }

    public interface ITrackCancel { }
    public interface IClassID { }
    public interface ISupportErrorInfo { }
    public interface IPersist { }
    public interface IPersistStream : IPersist { }

    public struct _ULARGE_INTEGER
    {
        public ulong QuadPart;
    }

    public interface IName
    {
        string NameString { get; set; }
        object Open();
    }

    public interface IClone
    {
        IClone Clone();
    }

    public interface IStream
    {
        void Write(byte[] buffer, int count);
        int Read(byte[] buffer, int count);
    }

    /// <summary>
    /// Writes go to the end of the stream, reads go on from where the last read stopped.
    /// </summary>
    public class MemoryBlobStreamClass : IStream
    {
        private readonly MemoryStream _data = new MemoryStream();
        /// <summary>
        /// Reads keep their own position apart from writes here, unlike a COM IStream, whose single
        /// seek pointer both move; after writing 10 bytes, the first read still starts at byte 0.
        /// </summary>
        private long _readPosition;

        public void Write(byte[] buffer, int count)
        {
            _data.Seek(0, SeekOrigin.End);
            _data.Write(buffer, 0, count);
        }

        public int Read(byte[] buffer, int count)
        {
            _data.Position = _readPosition;
            int read = _data.Read(buffer, 0, count);
            _readPosition += read;
            return read;
        }
    }

    public interface IPropertySet
    {
        void SetProperty(string name, object value);
        object GetProperty(string name);
        int Count { get; }
    }

    /// <summary>
    /// Values by name; names are compared without regard to case.
    /// </summary>
    public class PropertySet : IPropertySet
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void SetProperty(string name, object value)
        {
            _values[name] = value;
        }

        public object GetProperty(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) ? value : null;
        }

        public int Count
        {
            get { return _values.Count; }
        }
    }

    public class PropertySetClass : PropertySet { }

    public class UID
    {
        public object Value { get; set; }
    }

    public interface ISet
    {
        void Add(object o);
        void Reset();
        object Next();
        void RemoveAll();
        int Count { get; }
    }

    public class SetClass : ISet
    {
        private readonly List<object> _items = new List<object>();
        private int _pos;

        public void Add(object o)
        {
            _items.Add(o);
        }

        public void Reset()
        {
            _pos = 0;
        }

        public object Next()
        {
            return _pos < _items.Count ? _items[_pos++] : null;
        }

        public void RemoveAll()
        {
            _items.Clear();
            _pos = 0;
        }

        public int Count
        {
            get { return _items.Count; }
        }
    }
}
