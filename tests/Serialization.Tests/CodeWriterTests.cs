/*
 * Checks the text CodeWriter emits. A full-file writer starts with a comment header, then the
 * usings and the type declaration, and indents members by one tab and bracketed bodies by another.
 * A fragment writer emits bare lines with no header.
 */
using System;
using Xunit;

namespace Serialization.Tests
{
    public class CodeWriterTests
    {
        /// <summary>
        /// Expected text is joined with the platform newline because each emitted line ends with
        /// it.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void FileWriter_WritesHeaderUsingsTypeAndIndentedLines()
        {
            var writer = new CodeWriter("Point", "public", Types.Class, null, new[] { "System" });
            writer.Constructor("int x");
            writer.OpenBracket();
            writer.Assignement("X", "x");
            writer.Add("X", "1");
            writer.Substract("X", 2);
            // For writes only the loop header, so the next line gets no extra indent, and Invoke
            // joins its arguments with a comma and no space.
            writer.For("int i = 0", "i < x", "i++");
            writer.Invoke("Console.WriteLine", "i", 3);
            writer.CloseBracket();
            writer.Method("public static", "int", "Twice", "int a");
            // Text written after a method header keeps member indentation, because no bracket was
            // opened.
            writer.Text("return a * 2;");

            string code = writer.ToString();

            Assert.StartsWith("//", code);
            Assert.Contains("using System;" + NL + "public class Point", code);
            Assert.Contains("\tpublic Point(int x)" + NL + "\t{" + NL + "\t\tX = x;" + NL + "\t\tX = X + 1;" + NL + "\t\tX = X - 2;" + NL
                + "\t\tfor(int i = 0; i < x; i++)" + NL + "\t\tConsole.WriteLine(i,3);" + NL + "\t}" + NL
                + "\tpublic static int Twice(int a)" + NL + "\treturn a * 2;" + NL, code);
        }

        [Fact]
        public void FragmentWriter_WritesWithoutHeader()
        {
            var writer = new CodeWriter("Point");
            writer.Constructor("int x");
            writer.OpenBracket();
            writer.CloseBracket();

            // A constructor in a fragment still defaults to public and is named after the writer's
            // type.
            Assert.Equal("public Point(int x)" + NL + "{" + NL + "}" + NL, writer.ToString());
        }
    }
}
