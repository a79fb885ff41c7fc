/*
 * None is 0; High is 1 and Low is 3, so a higher number means a weaker intensity.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum EmotionIntensity
    {
        None,
        High,
        Medium,
        Low
    }
}
