using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Text;

using Newtonsoft.Json;

namespace LORRIRIA.UserServer
{
    /// <summary>
    /// Reads and writes the user server's frames. A frame is a message's JSON, GZip-compressed and
    /// sent as base64 text. The [DataContract] messages go through DataContractJsonSerializer; the
    /// "direct" readers use Json.NET, which reads JSON objects into dictionaries and keeps values
    /// typed object as JSON, so they can be parsed again from their text.
    /// </summary>
    public static class JsonSerializeHelper
    {
        public static string Serialize<T>(T message)
        {
            using (var json = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(json, message);

                using (var packed = new MemoryStream())
                {
                    using (var zip = new GZipStream(packed, CompressionMode.Compress))
                    {
                        json.WriteTo(zip);
                    }

                    return Convert.ToBase64String(packed.ToArray());
                }
            }
        }

        public static T Deserialize<T>(string frame)
        {
            using (var json = Decompress(frame))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(json);
            }
        }

        public static T JSONDirrectDeserialization<T>(string frame)
        {
            using (var reader = new StreamReader(Decompress(frame), Encoding.UTF8))
            {
                return JSONDirrectDeserializationWithoutDecompress<T>(reader.ReadToEnd());
            }
        }

        public static T JSONDirrectDeserializationWithoutDecompress<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        private static Stream Decompress(string frame)
        {
            var json = new MemoryStream();
            using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(frame)), CompressionMode.Decompress))
            {
                zip.CopyTo(json);
            }

            json.Position = 0;
            return json;
        }
    }
}
