/*
 * Exposes one static string field holding the text UserSettings for shared use.
 */
namespace SolriBex.Studio.Domain
{
    public static class StudioConst
    {
        public static string UserSettings = "UserSettings";
    }
}
