/*
 * Picks a serialization format; the static Binary instance supplies generators for the binary one.
 */
using Serialization.Languages;

namespace Serialization
{
    public abstract class Language
    {
        public  static Language Binary { get { return s_Binary; } }

        internal abstract CodeGenerator CreateCodeGenerator();

        static BinaryLanguage s_Binary = new BinaryLanguage();
    }
}
