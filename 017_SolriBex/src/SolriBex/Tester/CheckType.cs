using UnityEngine;

namespace SolriBex.Tester
{
    public enum CheckType
    {
        /// <summary>
        /// BY_TRAITS is 0 and is the value of an unset CheckType field.
        /// </summary>
        BY_TRAITS,
        BY_NFT
    }
}
