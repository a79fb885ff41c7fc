/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace SolriBex.Studio
{
    public class TutorialManager : MonoBehaviour
    {
    }
}
