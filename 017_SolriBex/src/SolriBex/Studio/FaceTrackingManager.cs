/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using SolriBex.Studio;
using Mediapipe.Unity;
using VelreLin.Tool.UI;
using UnityEngine;

namespace SolriBex.Studio
{
    public class FaceTrackingManager : MonoBehaviour
    {
    }
}
