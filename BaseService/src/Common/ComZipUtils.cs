/*
 * Packs offline data by turning an object into XML bytes and BZip2-compressing them, then
 * decompressing and deserializing on the way back. Deserializing needs the Type that was used when
 * writing. All work happens in memory streams, so each call holds the whole payload in memory.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.BZip2;

namespace BaseService.Common
{
    /// <summary>
    /// 脱机数据打包：对象与 XML 字节互转，字节用 BZip2 压缩/解压。
    /// </summary>
    public class ComZipUtils
    {
        public static byte[] byteXmlSerializer(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The serializer is built from obj.GetType(), so a null obj throws
                // NullReferenceException before anything is written.
                new XmlSerializer(obj.GetType()).Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        public static object objXmlDeserialize(byte[] data, Type type)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return new XmlSerializer(type).Deserialize(ms);
            }
        }

        public static byte[] BZipCompress(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BZip2OutputStream zip = new BZip2OutputStream(ms))
                {
                    zip.Write(data, 0, data.Length);
                }
                // ms is read only after the BZip2 stream has been disposed, because closing it
                // flushes the final compressed block into ms.
                return ms.ToArray();
            }
        }

        public static byte[] BZipDeCompress(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BZip2InputStream zip = new BZip2InputStream(new MemoryStream(data)))
                {
                    zip.CopyTo(ms);
                }
                return ms.ToArray();
            }
        }
    }
}
