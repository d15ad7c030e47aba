using System;
using System.Text;
using ESRI.ArcGIS.esriSystem;

namespace gView.ArcGis.Geodatabase
{
    /// <summary>
    /// Writes and reads strings on a host stream: the byte length first, then the UTF-8 bytes.
    /// </summary>
    internal class StreamHelper
    {
        private IStream _stream;

        public StreamHelper(IStream stream)
        {
            _stream = stream;
        }

        public void writeString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            _stream.Write(BitConverter.GetBytes(bytes.Length), 4);
            _stream.Write(bytes, bytes.Length);
        }

        public string readString()
        {
            byte[] length = new byte[4];
            _stream.Read(length, 4);
            byte[] bytes = new byte[BitConverter.ToInt32(length, 0)];
            _stream.Read(bytes, bytes.Length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
