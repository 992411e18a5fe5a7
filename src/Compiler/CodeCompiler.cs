/*
 * Collects C# source strings and compiles them with CSharpCodeProvider into one library assembly
 * named resultName plus .dll. The given assemblies are referenced by file location along with
 * System.dll, so generated code can use the target types. Compile must follow every AddSource
 * call; sources added later are not part of the result.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Serialization.Compiler
{
    class CodeCompiler
    {
        List<string> m_Source;
        string m_ResultName;
        private Assembly[] m_References;
        private CompilerParameters m_CompilerParameters;

        public CodeCompiler(string resultName, Assembly[] references)
        {
            m_References = references;
            m_CompilerParameters = new CompilerParameters(new[] {"System.dll"}, resultName);
            m_CompilerParameters.GenerateExecutable = false;
            m_CompilerParameters.OutputAssembly = resultName + ".dll";

            foreach(Assembly assembly in m_References)
            {
                m_CompilerParameters.ReferencedAssemblies.Add(assembly.Location);
            }

            m_CompilerParameters.ReferencedAssemblies.Add("System.dll");

            m_Source = new List<string>();
            m_ResultName = resultName;
        }

        public void AddSource(string @class)
        {
            m_Source.Add(@class);
        }

        public Assembly Compile()
        {
            Microsoft.CSharp.CSharpCodeProvider codeProvider = new Microsoft.CSharp.CSharpCodeProvider();
        

            // Warnings are not raised to errors and are not reported at level 0, so only real
            // errors stop the build.
            m_CompilerParameters.TreatWarningsAsErrors = false;
            m_CompilerParameters.WarningLevel = 0;
            // All sources are compiled as one unit, so generated classes can call Util.
            CompilerResults results = codeProvider.CompileAssemblyFromSource(m_CompilerParameters,  m_Source.ToArray());
            // Every error and warning is printed; with any error, CompiledAssembly is not usable
            // and the caller fails later.
            foreach (CompilerError error in results.Errors)
            {
                Console.WriteLine(error.IsWarning + "_" + error.Line + "_" + error.ErrorText + "_" + error.Column);
            }
            return results.CompiledAssembly;
        }
    }
}
