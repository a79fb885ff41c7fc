/*
 * Names asset data sources; None is 0 and is the default value.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum AssetDataSource
    {
        None,
        Addressable,
        GoogleSheet,
        PreOrder,
        Json
    }
}
