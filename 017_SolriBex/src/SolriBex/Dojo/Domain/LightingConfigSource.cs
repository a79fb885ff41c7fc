namespace SolriBex.Dojo.Domain
{
    public enum LightingConfigSource
    {
        /// <summary>
        /// Uninitialized is 0, so a default-constructed field reads as Uninitialized until a source
        /// is set.
        /// </summary>
        Uninitialized,
        URL,
        Default
    }
}
