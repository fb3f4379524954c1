/*
 * Converts between objects and text: XmlSerializer-based reading and writing of XML strings, plus
 * Json.NET deserialization. ToXml produces output that GetObjectFromXml can read back into the
 * same type.
 */
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Plugin.Sdk.Extensions
{
    public static class StringExtensions
    {
        public static T GetObjectFromXml<T>(this string source) where T : class
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var stringReader = new StringReader(source))
            {
                // DTD declarations are skipped rather than processed, and with no resolver set no
                // external resources are fetched while reading.
                var xmlReaderSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore,
                    XmlResolver = null
                };
                using (var xmlReader = XmlReader.Create(stringReader, xmlReaderSettings))
                {
                    return (T)xmlSerializer.Deserialize(xmlReader);
                }
            }
        }

        /// <summary>
        /// XML that <see cref="GetObjectFromXml{T}"/> reads back, declared as UTF-8.
        /// </summary>
        public static string ToXml<T>(this T source) where T : class
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                // UTF8Encoding(false) omits the byte-order mark, so the decoded string starts
                // directly with the XML declaration.
                using (var xmlWriter = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    xmlSerializer.Serialize(xmlWriter, source);
                }

                // The writer's using block has already closed and flushed it; reading the stream
                // before that could miss buffered output.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T GetObjectFromJson<T>(this string source) where T : class
        {
            return JsonConvert.DeserializeObject<T>(source);
        }
    }
}
