/*
 * Lists asset gender values; none is 0 and is the default value.
 */
using System;

namespace SolriBex.DataManagement.Enum
{
    public enum AssetGender
    {
        none,
        male,
        female,
    }
}
