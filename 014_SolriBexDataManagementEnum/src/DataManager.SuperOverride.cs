/*
 * Names override slots for head areas and skin colors; None is 0 and is the default value.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum SuperOverride
    {
        None,
        Forehead_A,
        Forehead_B,
        Head_Cover_A,
        Head_Left_Side_A,
        Large_Hat_A,
        Large_Hat_B,
        Very_Large_Hat_A,
        /// <summary>
        /// Head_Cover_B and Head_Cover_C come after Very_Large_Hat_A, so head cover values are not
        /// contiguous.
        /// </summary>
        Head_Cover_B,
        Head_Cover_C,
        Skin_Color_A,
        Skin_Color_B,
        Skin_Color_C,
        Skin_Color_D,
        Skin_Color_E,
        Skin_Color_F
    }
}
