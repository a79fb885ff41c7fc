namespace SolriBex.Viewer.DataManagement.Enum
{
    /// <summary>
    /// The sections of the viewer's right-hand menu; each value is the index of its tab in the
    /// menu's UIDebugTab, so the order follows the tab order.
    /// </summary>
    public enum UISectionType
    {
        Characters,
        PreOrder
    }
}
