// Stand-in for the TigerForge namespace: the project only imports it (StickerData.cs), so it holds no public type.
namespace TigerForge
{
    internal static class NamespaceAnchor
    {
    }
}
