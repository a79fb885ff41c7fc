/*
 * Names prefab sources; Local is 0, so it is the default value.
 */
using System;

namespace SolriBex.DataManagement.Enum
{
    public enum PrefabSource
    {
        Local,
        Tordelio_Stagging,
        Tordelio_Release,
        CLOUD,
        Addressable,
        TEST
    }
}
