/*
 * Converts objects to and from XML strings with XmlSerializer, and to and from streams or files
 * with DataContractSerializer. Every call builds a new serializer for T, so calls share no state.
 * Optional extra or known types cover derived types that the root type does not name.
 */
using System;

namespace LORRIRIA.Helper {
using System;
using System.IO;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;

public class SerializerHelper {
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these methods rather than into them.
    /// </summary>
    [DebuggerStepThrough]
    public static T XmlDeserialize<T>(string data) {
      using (StringReader stringReader = new StringReader(data)) {
        // The text must match the root element that XmlSerializer expects for T, or Deserialize
        // throws InvalidOperationException.
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
        return (T) xmlSerializer.Deserialize(stringReader);
      }
    }

    [DebuggerStepThrough]
    public static T XmlDeserialize<T>(string data, Type[] extraTypes) {
      using (StringReader stringReader = new StringReader(data)) {
        // extraTypes lists derived types that may appear where T or its members declare a base
        // type.
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), extraTypes);
        return (T) xmlSerializer.Deserialize(stringReader);
      }
    }

    [DebuggerStepThrough]
    public static string XmlSerialize<T>(T obj) {
      using (StringWriter stringWriter = new StringWriter()) {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
        xmlSerializer.Serialize(stringWriter, obj);
        // StringWriter reports UTF-16, so the XML declaration in the returned string names utf-16
        // encoding.
        return stringWriter.GetStringBuilder().ToString();
      }
    }

    [DebuggerStepThrough]
    public static string XmlSerialize<T>(T obj, Type[] extraTypes) {
      using (StringWriter stringWriter = new StringWriter()) {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), extraTypes);
        xmlSerializer.Serialize(stringWriter, obj);
        return stringWriter.GetStringBuilder().ToString();
      }
    }

    [DebuggerStepThrough]
    public static void ContractSerialize<T>(Stream stream, T obj, IEnumerable<Type> knownTypes = null) {
      // The stream is written but not closed or rewound, so the caller keeps ownership of it.
      DataContractSerializer contractSerializer;
      if (knownTypes == null) {
          contractSerializer = new DataContractSerializer(typeof (T));
      }
      else
      {
          contractSerializer = new DataContractSerializer(typeof (T), knownTypes);
      }
      contractSerializer.WriteObject(stream, obj);
    }

    [DebuggerStepThrough]
    public static void ContractSerialize<T>(string fileName, T obj, IEnumerable<Type> knownTypes = null) {
       // File.Create overwrites any existing file, and the using block closes it once WriteObject
       // returns.
       using (FileStream fileStream = File.Create(fileName)) {
            DataContractSerializer contractSerializer = new DataContractSerializer(typeof (T), knownTypes);
            contractSerializer.WriteObject(fileStream, obj);
        }
    }

    [DebuggerStepThrough]
    public static T ContractDeserialize<T>(Stream stream, IEnumerable<Type> knownTypes = null) {
      DataContractSerializer contractSerializer;
      if (knownTypes == null) {
          contractSerializer = new DataContractSerializer(typeof (T));
      }
      else {
          contractSerializer = new DataContractSerializer(typeof(T), knownTypes);
      }
      return (T) contractSerializer.ReadObject(stream);
    }

    [DebuggerStepThrough]
    public static T ContractDeserialize<T>(string  fileName, IEnumerable<Type> knownTypes = null) {
        using (FileStream fileStream = File.OpenRead(fileName)) {
            // Delegates to the stream overload, and the file is closed when the result returns or
            // reading throws.
            return ContractDeserialize<T>(fileStream, knownTypes);
        }
    }
  }
}
