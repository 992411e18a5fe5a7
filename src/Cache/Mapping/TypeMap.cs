/*
 * Builds the ordered list of properties a generated serializer handles, from the type's
 * SerializableObjectAttribute and each public instance property's SerializableElementAttribute.
 * The list order becomes the byte order of both generated methods. In All mode unmarked properties
 * get inferred settings; in AttributeOnly mode they are left out. Properties marked Ignore are
 * left out in both modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Serialization.Cache.Mapping
{
    internal class TypeMap
    {
        /// <summary>
        /// The type must carry SerializableObjectAttribute. Callers only pass types that do, and
        /// without it the mode check would throw NullReferenceException.
        /// </summary>
        internal static List<PropertyTranslator> CreateMap(Type type)
        {
            SerializableObjectAttribute typeAttribute = type.GetCustomAttribute<SerializableObjectAttribute>();

            // Any value other than All, including the default AttributeOnly, takes the marked-only
            // path.
            if (typeAttribute.SerializedElements == SerializedElements.All)
                return MapAll(type, typeAttribute);
            else
                return MapAttributedOnly(type, typeAttribute);
        }

        private static List<PropertyTranslator> MapAttributedOnly(Type type, SerializableObjectAttribute typeAttribute)
        {
            List<PropertyTranslator> translators = new List<PropertyTranslator>();
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (PropertyInfo property in properties)
            {
                SerializableElementAttribute elementAttribute = property.GetCustomAttribute<SerializableElementAttribute>();

                if (elementAttribute == null)
                    continue;

                if (elementAttribute.SerializeAction == SerializeAction.Ignore)
                    continue;

                translators.Add(new PropertyTranslator(property, elementAttribute));
            }

            return translators;
        }

        private static List<PropertyTranslator> MapAll(Type type, SerializableObjectAttribute typeAttribute)
        {
            List<PropertyTranslator> translators = new List<PropertyTranslator>();
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (PropertyInfo property in properties)
            {
                SerializableElementAttribute elementAttribute = property.GetCustomAttribute<SerializableElementAttribute>();

                if (elementAttribute != null)
                {
                    if (elementAttribute.SerializeAction == SerializeAction.Ignore)
                        continue;

                    translators.Add(new PropertyTranslator(property, elementAttribute));
                }
                else
                {
                    // An unmarked property gets a fresh attribute with inferred settings; it is
                    // never attached to the property, only passed to its translator.
                    elementAttribute = new SerializableElementAttribute();
                    // The match uses the lowercased short type name, so System.String gives
                    // "string" and System.Byte[] gives "byte[]", and both become length-prefixed.
                    switch (property.PropertyType.Name.ToLower())
                    {
                        case "string":
                        case "byte[]":
                            elementAttribute.DynamicLength = true;
                            break;
                        default:
                            elementAttribute.DynamicLength = false;
                            // Any other type takes its marshalled size as a fixed width, e.g. 4
                            // for int; an enum takes the size of its underlying type.
                            elementAttribute.FixedLength = Marshal.SizeOf(property.PropertyType.IsEnum ? Enum.GetUnderlyingType(property.PropertyType) : property.PropertyType);
                            break;
                    }

                    translators.Add(new PropertyTranslator(property, elementAttribute));
                }
            }

            return translators;
        }
    }
}
