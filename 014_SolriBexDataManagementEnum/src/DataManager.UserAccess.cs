/*
 * Names user roles. There is no None member, so Admin is 0 and is the default value, and an unset
 * or zeroed role reads as Admin.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum UserAccess
    {
        Admin,
        Coordinator,
        Developer,
        Dev_Lead,
        Guest,
        QA,
        Management,
        VelreLin,
        VelreLin_Leader,
        Animator_3D,
        Artist_2D,
        Artist_3D,
        Rigging_3D,
        Marketing,
        Art,
        NFT_ARTIST,
        MATH_ARTIST,
        EVENT_ARTIST,
        GLOBAL_ARTIST,
        SOC_MEDIA_ARTIST,
        FBX_ARTIST,
        ART_DIRECTOR
    }
}
