/*
 * Names data sets: asset data and pre-order data per group code, plus emotion and user data. There
 * is no None member, so the default value is asset_data_AZ.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum DataType
    {
        asset_data_AZ,
        asset_data_BA,
        asset_data_BD,
        asset_data_BK,
        asset_data_EM,
        asset_data_KK,
        asset_data_LP,
        asset_data_PP,
        asset_data_T01,
        emotion_data,
        pre_order_AZ,
        pre_order_BD,
        pre_order_BK,
        pre_order_EM,
        pre_order_KK,
        pre_order_LP,
        pre_order_T01,
        user_data
    }
}
