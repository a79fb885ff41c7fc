/*
 * Names kinds of character preset data; Undefined is 0 and is the default.
 */
using System;

namespace SolriBex.DataManagement.Enum
{
    public enum CharacterPresetDataType
    {
        Undefined,
        MaterialSetting,
        Override
    }
}
