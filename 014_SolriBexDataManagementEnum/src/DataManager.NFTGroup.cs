/*
 * Names NFT collection groups; None is 0 and is the default. The nine codes after None, from AZ to
 * T01, repeat in order the asset_data suffixes in DataType.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum NFTGroup
    {
        None,
        AZ,
        BA,
        BD,
        BK,
        EM,
        KK,
        LP,
        PP,
        T01,
        BN,
        PS,
        KP,
        RY,
        MUSEUM,
        SolriBexWomen,
        AZUKIBOTANICAL,
        RSIHumanAngel,
        WIZZARDS_DRAGONS,
        MOONBIRDS,
        WORLD_OF_WOMEN,
        METAMAHS_NFT,
        HBVERSIONS,
        LivingTeddy,
        Byte,
        Dojo,
        Dogs,
        TranquiliTea
    }
}
