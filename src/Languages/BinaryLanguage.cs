/*
 * Binary format choice: hands out a new BinaryGenerator on each call.
 */
using Serialization.CodeGenerators;

namespace Serialization.Languages
{
    public class BinaryLanguage : Language
    {
        internal override CodeGenerator CreateCodeGenerator()
        {
            return new BinaryGenerator();
        }
    }
}
