/*
 * Names emotion acts; None is 0 and is the default value.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum EmotionAct
    {
        None,
        Entrance,
        Hello,
        Goodbye,
        Idle,
        Talking,
        Hearing,
        Thinking,
        NoResult
    }
}
