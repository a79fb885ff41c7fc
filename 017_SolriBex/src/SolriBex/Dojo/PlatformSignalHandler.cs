/*
 * Android initialization entry point; its body is empty, so calling it has no effect.
 */
using UnityEngine;

namespace SolriBex.Dojo
{
    public static class PlatformSignalHandler
    {

        public static void InitializeAndroid()
        {
        }
    }
    
}
