/*
 * Names JSON data sources; Undefined is 0 and is the default, and inserting members renumbers
 * every later one.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum JsonSource
    {
        Undefined,
        Tordelio_Stagging,
        Tordelio_Release,
        OpenSea,
        Local_Json_Blockchain,
        Local_Json_Tordelio,
        CLOUD,
        BlockchainOnline,
        OceanOnline,
        SERVER_TEST,
        TEST,
        CUSTOM
    }
}
