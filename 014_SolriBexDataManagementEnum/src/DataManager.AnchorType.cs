/*
 * Names anchor kinds; None is 0 and is the default value.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum AnchorType
    {
        None,
        OriginalName,
        Head_A,
        Ear_R_B,
        Special_A,
        Neck_A,
        Body_A
    }
}
