/*
 * Memoizes the property map of each type in a static dictionary, so all factories share one list
 * per type and later calls return that same list.
 */
using Serialization.Cache.Mapping;
using System;
using System.Collections.Generic;

namespace Serialization.Cache
{
    internal class CachedTypes
    {
        private static Dictionary<Type, List<PropertyTranslator>> s_Cache = new Dictionary<Type, List<PropertyTranslator>>();

        public static List<PropertyTranslator> GetCachedProperties(Type type)
        {
            List<PropertyTranslator> translators;
            if (!s_Cache.TryGetValue(type, out translators))
            {
                translators = TypeMap.CreateMap(type);
                s_Cache.Add(type, translators);
            }

            return translators;
        }
    }
}
