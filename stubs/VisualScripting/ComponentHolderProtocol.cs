// Stand-in for Unity Visual Scripting's AddComponent extension on a component: adds the component to that component's game object.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this Component component) where T : Component => component.gameObject.AddComponent<T>();
    }
}
