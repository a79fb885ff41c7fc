namespace SolriBex.Dojo.Domain
{
    public enum DojoProductType
    {
        /// <summary>
        /// Values are 0, 1 and 2 in this order; inserting a member renumbers those after it.
        /// </summary>
        Collection,
        ChatRoom,
        Studio
    }
}
