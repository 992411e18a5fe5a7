/*
 * Turns attribute-marked types into compiled binary serializers at run time. SerializerFactory
 * scans its assemblies for types with SerializableObjectAttribute and has the chosen Language's
 * generator write C# source for each type from its property map. It then compiles all of that
 * source with a shared Util class and indexes the compiled Serialize and Deserialize methods by
 * type name. Initialize must run before GetBinarySerializer, which otherwise returns null.
 */
using Serialization.Cache;
using Serialization.CodeGenerators;
using Serialization.Compiler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Serialization
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializableElementAttribute : Attribute
    {
        /// <summary>
        /// True selects a length-prefixed encoding. False gives a slot of FixedLength bytes, and
        /// strings, byte arrays and custom values longer than the slot are cut to fit it.
        /// </summary>
        bool m_DynamicLength = false;
        private SerializeAction m_SerializeAction = SerializeAction.Serialize;
        private int m_FixedLength;
        /// <summary>
        /// Type whose static Serialize and Deserialize methods the generated code calls to turn the
        /// property to and from bytes.
        /// </summary>
        private Type m_CustomSerializerType;

        public bool DynamicLength
        {
            get { return m_DynamicLength; }
            set { m_DynamicLength = value; }
        }

        public int FixedLength
        {
            get { return m_FixedLength; }
            set { m_FixedLength = value; }
        }

        public SerializeAction SerializeAction
        {
            get { return m_SerializeAction; }
            set { m_SerializeAction = value; }
        }

        public Type CustomSerializerType
        {
            get { return m_CustomSerializerType; }
            set { m_CustomSerializerType = value; }
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class SerializableObjectAttribute : Attribute
    {
        /// <summary>
        /// Handed to Encoding.GetEncoding inside each generated method, so an unknown name fails
        /// when a serializer runs, not when it is compiled.
        /// </summary>
        string m_Encoding = "UTF-8";
        private SerializedElements m_SerializedElements;

        public string EncodingName
        {
            get { return m_Encoding; }
            set { m_Encoding = value; }
        }

        public SerializedElements SerializedElements
        {
            get { return m_SerializedElements; }
        }

        public SerializableObjectAttribute(SerializedElements serializedElements = SerializedElements.AttributeOnly)
        {
            m_SerializedElements = serializedElements;
        }
    }

    public class BinarySerializer<T>
    {
        public Func<T, byte[]> Serialize;
        public Action<T, byte[]> Deserialize;
    }

    public class SerializerFactory
    {
        Language m_Language;
        private Dictionary<string, MethodInfo> m_Serializers;
        private Dictionary<string, MethodInfo> m_Deserializers;
        private Assembly[] m_References;
        private string m_DllName;
        Assembly m_Assembly;
        Compiler.CodeCompiler m_Compiler;
        bool m_DumpFiles = false;

        public bool DumpFiles
        {
            get { return m_DumpFiles; }
            set { m_DumpFiles = value; }
        }

        /// <summary>
        /// The assemblies serve both as compiler references and as the set scanned for serializable
        /// types; resultName names the output dll and the dump folder.
        /// </summary>
        public SerializerFactory(Language language, string resultName, params Assembly[] assemblies)
        {
            m_Language = language;

            m_Serializers = new Dictionary<string, MethodInfo>();
            m_Deserializers = new Dictionary<string, MethodInfo>();

            m_References = assemblies;
            m_DllName = resultName;
            m_Compiler = new Compiler.CodeCompiler(resultName, m_References);
        }

        public void Initialize()
        {
            // Sources must exist before compiling, and the method tables can only be filled from
            // the compiled assembly.
            CreateSource();
            Compile();
            GenerateSerializers();
        }

        private void Compile()
        {
            m_Assembly = m_Compiler.Compile();
        }

        private void GenerateSerializers()
        {
            // Only generated classes carry the _Serializer suffix, so Util is skipped. Stripping
            // the suffix keys both tables by the target's short name, and two targets with the
            // same short name make Add throw.
            foreach (Type type in m_Assembly.GetTypes())
            {
                if (type.Name.Contains("_Serializer"))
                {
                    m_Serializers.Add(type.Name.Replace("_Serializer", ""), type.GetMethod("Serialize"));
                    m_Deserializers.Add(type.Name.Replace("_Serializer", ""), type.GetMethod("Deserialize"));
                }
            }
        }

        private void CreateSource()
        {
            string path = Environment.CurrentDirectory + "\\" + m_DllName;
            // DumpFiles must be set before Initialize. If the folder under the working directory
            // cannot be created, dumping is turned off instead of failing.
            if (m_DumpFiles)
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    m_DumpFiles = false;
                }
            }

            m_Compiler.AddSource(UtilClass.CLASS);

            if (m_DumpFiles)
                File.WriteAllText(path + "\\Util.cs", UtilClass.CLASS);

            foreach (Assembly assembly in m_References)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    var objectAttribute = type.GetCustomAttribute<SerializableObjectAttribute>();

                    if (objectAttribute == null)
                        continue;

                    // A new generator is made for each type, since it keeps that type's state in
                    // its fields.
                    CodeWriter writer = m_Language.CreateCodeGenerator().GenerateCode(type, CachedTypes.GetCachedProperties(type));

                    if (m_DumpFiles)
                        File.WriteAllText(path + "\\" + type.Name + ".cs", writer.ToString());

                    m_Compiler.AddSource(writer.ToString());
                }
            }
        }

        public BinarySerializer<T> GetBinarySerializer<T>()
        {
            BinarySerializer<T> result = null;
            MethodInfo serializeMethod;
            MethodInfo deserializerMethod;
            
            // Lookup uses the short name only, e.g. typeof(Order) looks up "Order"; a type with no
            // compiled serializer gives null.
            if (m_Serializers.TryGetValue(typeof(T).Name.Replace("_Serializer", ""), out serializeMethod) && m_Deserializers.TryGetValue(typeof(T).Name.Replace("_Serializer", ""), out deserializerMethod))
            {
                result = new BinarySerializer<T>();
                result.Serialize = (Func<T, byte[]>)Delegate.CreateDelegate(typeof(Func<T, byte[]>), serializeMethod);
                result.Deserialize = (Action<T, byte[]>)Delegate.CreateDelegate(typeof(Action<T, byte[]>), deserializerMethod);
            }

            return result;
        }
    }
}
