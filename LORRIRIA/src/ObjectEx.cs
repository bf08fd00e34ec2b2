/*
 * Deep copies an object by serializing it to XML in memory and reading it back.
 */
namespace LORRIRIA
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    internal static class ObjectEx
    {
        public static T DeepCloneBySerialization<T>(this T obj, Type[] knownTypes = null)
        {
            using (var ms = new MemoryStream())
            {
                // knownTypes lets the serializer handle derived types that are not declared on T.
                var xs = new XmlSerializer(typeof(T), knownTypes);
                xs.Serialize(ms, obj);
                // The stream must be rewound before deserializing.
                ms.Position = 0;
                return (T)xs.Deserialize(ms);
            }
        }
    }
}
