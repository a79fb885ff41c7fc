/*
 * A MonoBehaviour whose Start and Update hooks contain no code, so it adds no behaviour.
 */
namespace Loyalty
{
    using SolriBex.DataManagement.Enum;
    using UnityEngine;
    
    public class CollectionConfigurationDatabase : MonoBehaviour
    {
        private void Start()
        {
            
        }
        
        private void Update()
        {
            
        }
    }
    
}
