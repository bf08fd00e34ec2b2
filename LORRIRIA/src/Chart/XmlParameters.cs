using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// XML form of an indicator's parameter values, which are of mixed types (numbers, text,
    /// enums). Each value is kept with the name of its type and its invariant text, so it reads
    /// back as the same type.
    /// </summary>
    [Serializable]
    public class XmlParameters
    {
        public XmlParameters()
        {
            Items = new List<XmlParameter>();
        }

        [XmlElement("Parameter")]
        public List<XmlParameter> Items { get; set; }

        /// <summary>
        /// Fills the items from the parameter list, in order. A null value is kept as an item without
        /// a type.
        /// </summary>
        public void OnSerializing(List<object> parameters)
        {
            Items.Clear();
            if (parameters == null)
                return;
            foreach (var parameter in parameters)
            {
                if (parameter == null)
                {
                    Items.Add(new XmlParameter());
                    continue;
                }
                var type = parameter.GetType();
                Items.Add(new XmlParameter
                              {
                                  Type = type.FullName + ", " + type.Assembly.GetName().Name,
                                  Value = TypeDescriptor.GetConverter(type).ConvertToInvariantString(parameter)
                              });
            }
        }

        /// <summary>
        /// The parameter list, in the saved order. A value whose type can no longer be found is read
        /// back as its text.
        /// </summary>
        public List<object> OnDeserialized()
        {
            var parameters = new List<object>();
            foreach (var item in Items)
            {
                if (item.Type == null)
                {
                    parameters.Add(null);
                    continue;
                }
                var type = Type.GetType(item.Type);
                parameters.Add(type == null
                                   ? item.Value
                                   : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(item.Value));
            }
            return parameters;
        }
    }

    [Serializable]
    public class XmlParameter
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
