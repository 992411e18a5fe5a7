/*
 * Builds C# source text line by line in a StringBuilder, tracking brace depth so each line gets
 * one tab per open block. The full constructor writes a banner, the using lines and the type
 * declaration, then opens the type body. Callers then add methods and statements, and Finish
 * closes whatever blocks are still open. ToString returns the text built so far.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Serialization
{
    public class CodeWriter
    {
        StringBuilder m_Code;
        string m_Name;
        /// <summary>
        /// Depth of open braces. OpenBracket raises it and CloseBracket lowers it before writing,
        /// so a closing brace lines up with its opener.
        /// </summary>
        int m_IndentLevel = 0;

        public CodeWriter(string className, string visibility, Types type, string[] baseClasses, string[] namespaces)
        {
            m_Code = new StringBuilder();
            m_Name = className;
            WriteHeader();

            if (namespaces != null)
            {
                foreach (string ns in namespaces)
                {
                    m_Code.AppendLine(string.Format("using {0};", ns));
                }
            }

            Type(visibility, type, className, baseClasses);
            OpenBracket();
        }

        /// <summary>
        /// Starts a bare fragment: no header, usings or type declaration.
        /// </summary>
        public CodeWriter(string className)
        {
            m_Code = new StringBuilder();
            m_Name = className;
        }

        void WriteHeader()
        {
            m_Code.AppendLine("//");
            m_Code.AppendLine("// Code created using the ZalviTor CodeWriter");
            // The banner is stamped with DateTime.Now, so the text differs from run to run.
            m_Code.AppendLine("// Date:" + DateTime.Now);
            m_Code.AppendLine("//");
        }

        void WriteLine(string line)
        {
            Indent();
            m_Code.AppendLine(line);
        }

        void WriteFormat(string format, params string[] values)
        {
            Indent();
            m_Code.AppendLine(string.Format(format, values));
        }

        public void OpenBracket()
        {
            Indent();
            m_Code.AppendLine("{");
            m_IndentLevel++;
        }

        public void CloseBracket()
        {
            m_IndentLevel--;
            Indent();
            m_Code.AppendLine("}");
        }

        void Indent()
        {
            m_Code.Append('\t', m_IndentLevel);
        }

        public void Type(string visibility, Types type, string name, params string[] baseTypes)
        {
            Indent();
            // The Types value is lowercased into the keyword, e.g. Types.Class gives "class".
            m_Code.AppendFormat("{0} {1} {2}", visibility, type.ToString().ToLower(), name);
            // With no base types the declaration line is left open, so the brace from OpenBracket
            // follows on the same line.
            if (baseTypes != null && baseTypes.Length > 0)
            {
                m_Code.AppendLine(" : " + string.Join(", ", baseTypes));
            }
        }

        public void Class(string visibility, string name, params string[] baseTypes)
        {
            Type(visibility, Types.Class, name, baseTypes);
        }

        public void Constructor(params string[] parameters)
        {
            WriteFormat("public {0}({1})", m_Name, string.Join(",", parameters));
        }

        public void Method(string visibility, string returnType, string name, params string[] parameters)
        {
            // Parameters are joined with commas and no spaces, e.g. ("public static", "byte[]",
            // "Serialize", "T value") gives public static byte[] Serialize(T value).
            WriteFormat("{0} {1} {2}({3})", visibility, returnType, name, string.Join(",", parameters));
        }

        /// <summary>
        /// Value is written with the invariant culture, so numbers go into the source as literals.
        /// </summary>
        public void Assignement(string variable, object value)
        {
            WriteFormat("{0} = {1};", variable, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void For(string start, string comparisson, string nextValue)
        {
            WriteFormat("for({0}; {1}; {2})", start, comparisson, nextValue);
        }

        public void Invoke(string method, params object[] parameters)
        {
            // Each argument goes through the invariant culture too, e.g. ("bw.Write", "_bytesX",
            // 0, "Math.Min(8, _bytesX.Length)") gives bw.Write(_bytesX,0,Math.Min(8,
            // _bytesX.Length));
            WriteFormat("{0}({1});", method, string.Join(",", parameters.Select(parameter => Convert.ToString(parameter, CultureInfo.InvariantCulture))));
        }

        public void Add(string value, string amount)
        {
            // Writes an in-place sum, e.g. ("length", "_bytesX.Length") gives length = length +
            // _bytesX.Length;
            WriteFormat("{0} = {0} + {1};", value, amount);
        }

        public void Substract(string value, int amount)
        {
            WriteFormat("{0} = {0} - {1};", value, amount.ToString());
        }

        public void Text(string line)
        {
            WriteLine(line);
        }

        public override string ToString()
        {
            return m_Code.ToString();
        }

        internal void Finish()
        {
            // Closes every still-open block, such as a method body left open and then the type
            // body.
            while (m_IndentLevel > 0) 
                CloseBracket();
        }
    }
}
