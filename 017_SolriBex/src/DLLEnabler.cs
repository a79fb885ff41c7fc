/*
 * Offers a "Load DLL" inspector context-menu action; both methods have empty bodies.
 */
using SolriBex.Shared;
using UnityEngine;
using Live2D.Cubism.Core;
using Live2D.Cubism.Core.Unmanaged;

public class DllEnabler : MonoBehaviour
{
    [ContextMenu("Load DLL")]
    public void EnableLive2DDll()
    {
    }
    private void OnDestroy()
    {
    }
}
