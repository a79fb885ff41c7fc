/*
 * Lists asset production states, numbered by declaration order; Undefined is 0 and is the default
 * value.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum AssetStatus
    {
        Undefined,
        On_Production,
        Production_Delay,
        Fix_Delay,
        Wait_For_QA,
        QA_Failed,
        Ready,
        Delivered,
        New,
        DesignCompleted,
        StudioRejected,
        Minting,
        QAApproved
    }
}
