/*
 * Declares an empty MonoBehaviour component with no members of its own.
 */
using UnityEngine;

namespace SolriBex.Studio
{
    public class LoadingManager : MonoBehaviour
    {
    }
}
