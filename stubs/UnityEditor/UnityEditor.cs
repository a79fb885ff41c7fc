// Stand-in for the UnityEditor namespace, which one runtime file imports without calling into it: the namespace only.
namespace UnityEditor
{
    internal static class EditorNamespace
    {
    }
}
