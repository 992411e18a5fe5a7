/*
 * Base for generators that write serializer source for one type from its property map.
 */
using System;
using System.Collections.Generic;

namespace Serialization
{
    abstract class CodeGenerator
    {
        internal abstract CodeWriter GenerateCode(Type type, List<PropertyTranslator> translators);
    }
}
