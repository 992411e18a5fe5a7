/*
 * Writes C# source for a class named after the target type, with static methods: Serialize turns
 * an instance into bytes, and Deserialize fills an instance from them. Both walk the same
 * translator list in order, so the layout is the properties back to back. Dynamic ones go out as a
 * 7-bit count plus bytes, fixed ones as FixedLength-byte slots, and the rest as BinaryWriter
 * writes them. GenerateDeserializer leaves its method open for CodeWriter.Finish to close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Serialization.CodeGenerators
{
    class BinaryGenerator : CodeGenerator
    {
        List<PropertyTranslator> m_Translators;
        Type m_Type;
        CodeWriter m_Code;
        SerializableObjectAttribute m_TypeAttribute;

        internal override CodeWriter GenerateCode(Type type, List<PropertyTranslator> translators)
        {
            m_Translators = translators;

            m_TypeAttribute = type.GetCustomAttribute<SerializableObjectAttribute>();
            m_Type = type;
            m_Code = new CodeWriter(type.Name + "_Serializer", "public ", Types.Class, null, new string[] { "System", "System.Text", "System.IO" });

            GenerateSerializer();
            GenerateDeserializer();
            m_Code.Finish();

            return m_Code;
        }

        private void GenerateSerializer()
        {
            m_Code.Method("public static", "byte[]", "Serialize", m_Type.FullName + " value");
            m_Code.OpenBracket();

            m_Code.Assignement("Encoding encoding", string.Format("Encoding.GetEncoding(\"{0}\")", m_TypeAttribute.EncodingName));
            // Starts at the sum of fixed widths; dynamic properties add their byte count and
            // prefix size below. With fixed widths 4 and 8 it starts at 12, and a 300-byte dynamic
            // array then adds 300 and 2.
            m_Code.Assignement("int length", m_Translators.Sum(translator => translator.HasDynamicLength ? 0 : translator.FixedLength));

            // Every string, byte array and custom value is first turned into a bytes local, so its
            // length is known before anything is written.
            foreach (var property in m_Translators)
            {
                if (property.IsString && !property.HasCustomSerializer)
                    m_Code.Assignement("byte[] " + property.BytesName, string.Format("encoding.GetBytes({0})", property.ValueDotName));

                if (property.IsArray && !property.HasCustomSerializer)
                    m_Code.Assignement("byte[] " + property.BytesName, property.ValueDotName);

                if (property.HasCustomSerializer)
                    m_Code.Assignement("byte[] " + property.BytesName, property.CustomSerializerMethod + "(" + property.ValueDotName + ")");

                if (property.HasDynamicLength)
                {
                    // E.g. 300 bytes get a 2-byte prefix from Util.Get7BitEncodedFromInt, the form
                    // that BinaryReader.ReadString and Util's Read7BitEncodedInt read back.
                    m_Code.Assignement("byte[] " + property.LengthPrefixName, string.Format("Util.Get7BitEncodedFromInt({0})", property.BytesName + ".Length"));

                    m_Code.Add("length", property.BytesName + ".Length");
                    m_Code.Add("length", property.LengthPrefixName + ".Length");
                }
            }

            // The total is only the stream's starting capacity; the stream still grows if writes
            // go past it.
            m_Code.Assignement("BinaryWriter bw", "new BinaryWriter(new MemoryStream(length), encoding)");
            m_Code.Assignement("long pos", 0);

            foreach (var property in m_Translators)
            {
                if (!property.HasDynamicLength && (property.IsArray || property.IsString || property.HasCustomSerializer))
                {
                    m_Code.Assignement("pos", "bw.BaseStream.Position");
                }

                if (property.HasDynamicLength)
                {
                    m_Code.Invoke("bw.Write", property.LengthPrefixName);
                }

                if (property.IsArray || property.IsString || property.HasCustomSerializer)
                {
                    if (property.HasDynamicLength)
                    {
                        m_Code.Invoke("bw.Write", property.BytesName);
                    }
                    else
                    {
                        // At most FixedLength bytes go out. In an 8-byte UTF-8 slot, "abc" writes
                        // 3 bytes and "abcdefghij" only its first 8.
                        m_Code.Invoke("bw.Write", property.BytesName, 0, "Math.Min(" + property.FixedLength + ", " + property.BytesName + ".Length)");
                    }

                    if (!property.HasDynamicLength)
                    {
                        // Seeking back to the saved start and then forward by FixedLength puts the
                        // next value at the slot end. A short value's gap reads as zeros, since
                        // MemoryStream zero-fills space skipped by a seek.
                        m_Code.Invoke("bw.Seek", "(int)pos", "SeekOrigin.Begin");
                        m_Code.Invoke("bw.Seek", "(int)" + property.FixedLength, "SeekOrigin.Current");
                    }
                    continue;
                }

                if (property.IsEnum)
                {
                    // Enums go through their underlying type, e.g. an int-based enum is written
                    // with Write(int) as 4 bytes.
                    m_Code.Invoke("bw.Write", string.Format("({0}){1}", property.EnumUnderlyingType, property.ValueDotName));
                    continue;
                }

                m_Code.Invoke("bw.Write", property.ValueDotName);
            }

            // The record ends where the last slot ends, so a trailing fixed slot keeps its zero
            // padding and nothing of the stream's spare capacity follows it.
            m_Code.Invoke("bw.BaseStream.SetLength", "bw.BaseStream.Position");
            m_Code.Text("return ((MemoryStream)bw.BaseStream).ToArray();");
            m_Code.CloseBracket();
        }

        private void GenerateDeserializer()
        {
            m_Code.Method("public static ", "void", "Deserialize", m_Type.FullName + " value", "byte[] buffer");
            m_Code.OpenBracket();

            m_Code.Assignement("Encoding encoding", "Encoding.GetEncoding(\"" + m_TypeAttribute.EncodingName + "\")");
            m_Code.Assignement("BinaryReader br", "new BinaryReader(new MemoryStream(buffer), encoding)");

            foreach (var property in m_Translators)
            {
                // Mirrors the writer: ReadString reads the 7-bit prefix and decodes with the
                // reader's encoding. Arrays and custom values read the prefix with Util's
                // extension, then that many bytes.
                if (property.HasDynamicLength)
                {
                    if (property.IsString && !property.HasCustomSerializer)
                    {
                        m_Code.Assignement(property.ValueDotName, "br.ReadString()");
                        continue;
                    }

                    if (property.IsArray && !property.HasCustomSerializer)
                    {
                        m_Code.Assignement(property.ValueDotName, string.Format("br.ReadBytes({0})", "br.Read7BitEncodedInt()"));
                        continue;
                    }

                    if (property.HasCustomSerializer)
                    {
                        m_Code.Assignement(property.ValueDotName, string.Format(property.CustomDeserializerMethod + "(br.ReadBytes({0}))", "br.Read7BitEncodedInt()"));
                        continue;
                    }

                    // A dynamic property of any other kind has no prefix format, so generation
                    // stops here with an exception.
                    throw new NotSupportedException("Can not deserialize the value " + property.Name + " with dynamic length");
                }

                if (property.IsString && !property.HasCustomSerializer)
                {
                    // The zero padding of a short string's slot is dropped.
                    m_Code.Assignement(property.ValueDotName, string.Format("encoding.GetString(br.ReadBytes({0})).TrimEnd('\\0')", property.FixedLength));
                    continue;
                }

                if (property.IsArray && !property.HasCustomSerializer)
                {
                    m_Code.Assignement(property.ValueDotName, string.Format("br.ReadBytes({0})", property.FixedLength));
                    continue;
                }

                if (property.HasCustomSerializer)
                {
                    m_Code.Assignement(property.ValueDotName, string.Format("{0}(br.ReadBytes({1}))", property.CustomDeserializerMethod, property.FixedLength));
                    continue;
                }

                if (property.IsEnum)
                {
                    // The read method comes from the underlying type name, e.g. Int32 gives
                    // br.ReadInt32(), and the result is cast to the enum's full name.
                    m_Code.Assignement(property.ValueDotName, string.Format("({0})br.Read{1}()", property.Type.FullName, property.EnumUnderlyingType.Name));
                    continue;
                }

                // Other types map by short name to a reader method, e.g. Double gives
                // br.ReadDouble(); with no matching method the generated source does not compile.
                m_Code.Assignement(property.ValueDotName, string.Format("br.Read{0}()", property.Type.Name));
            }
        }
    }
}
