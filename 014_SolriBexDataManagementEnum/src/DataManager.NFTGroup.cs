namespace SolriBex.DataManagement.Enum
{
    public enum NFTGroup
    {
        /// <summary>
        /// None is 0; appending new groups keeps existing group numbers stable.
        /// </summary>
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
        SolriBexWomen
    }
}
