using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Renterix.Cef
{
    /// <summary>
    /// What the renderer process is started with: the view size, the first page and the ids of the
    /// texture memory and of both event queues, passed on its command line as Base64 text.
    /// </summary>
    public class CefParameters
    {
        public int Width;
        public int Height;
        public string InitialUrl;
        public string MemoryFileID;
        public string CefEventRecieverID;
        public string CefEventSenderID;

        /// <summary>
        /// Bytes of one BGRA frame.
        /// </summary>
        public int TextureSize
        {
            get { return Width * Height * 4; }
        }

        static readonly XmlSerializer serializer = new XmlSerializer(typeof(CefParameters));

        public string EncodeToBase64()
        {
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(writer.ToString()));
            }
        }

        /// <summary>
        /// Gives null for text that is not encoded parameters.
        /// </summary>
        public static CefParameters DecodeFromBase64(string encoded)
        {
            try
            {
                string xml = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
                using (var reader = new StringReader(xml))
                    return serializer.Deserialize(reader) as CefParameters;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
