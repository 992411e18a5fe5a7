/*
 * Wraps one property and its element attribute, exposing flags and ready-to-paste source fragments
 * for the generator. Type tests use the lowercased short type name; length settings and the custom
 * serializer come straight from the attribute.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Serialization
{
    class PropertyTranslator
    {
        PropertyInfo m_Property;
        SerializableElementAttribute m_Attribute;

        public string Name { get { return m_Property.Name; } }
        public Type Type { get { return m_Property.PropertyType; } }
        public Type EnumUnderlyingType { get { return Enum.GetUnderlyingType(m_Property.PropertyType); } }
        /// <summary>
        /// Generated methods name their parameter value, so a property Price becomes value.Price.
        /// </summary>
        public string ValueDotName { get { return "value." + Name; } }
        public bool IsEnum { get { return m_Property.PropertyType.IsEnum; } }
        public bool IsString { get { return Type.Name.ToLower().Contains("string"); } }
        public bool IsArray { get { return Type.Name.ToLower().Contains("byte[]"); } }
        /// <summary>
        /// Names of the locals holding the bytes and the length prefix; they carry the property name
        /// so locals in one generated method stay unique.
        /// </summary>
        public string BytesName { get { return "_bytes" + m_Property.Name; } }
        public string LengthPrefixName { get { return "_lengthPrefix" + m_Property.Name; } }

        public bool HasDynamicLength { get { return m_Attribute.DynamicLength; } }
        public int FixedLength { get { return m_Attribute.FixedLength; } }

        /// <summary>
        /// The two method strings below need CustomSerializerType set and otherwise throw
        /// NullReferenceException. Generated code calls them statically: Serialize takes the value
        /// and returns bytes, and Deserialize takes bytes and returns the value.
        /// </summary>
        public bool HasCustomSerializer { get { return m_Attribute.CustomSerializerType != null; } }
        public string CustomSerializerMethod { get { return m_Attribute.CustomSerializerType.FullName + ".Serialize"; } }
        public string CustomDeserializerMethod { get { return m_Attribute.CustomSerializerType.FullName + ".Deserialize"; } }

        public PropertyTranslator(PropertyInfo property, SerializableElementAttribute attribute)
        {
            m_Property = property;
            m_Attribute = attribute;
        }
    }
}
