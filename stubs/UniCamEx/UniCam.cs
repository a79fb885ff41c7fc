// Stand-in for the UniCam namespace of the virtual-camera plug-in: the project only imports it, so it holds no public type.
namespace UniCam
{
    internal static class NamespaceAnchor
    {
    }
}
