namespace SolriBex.Studio
{
    /// <summary>
    /// Helpers shared by the desktop app's managers.
    /// </summary>
    public static class DesktopAppUtils
    {
        /// <summary>
        /// True for an HTTP status of the 2xx success class.
        /// </summary>
        public static bool IsResultOK(long httpStatus)
        {
            return httpStatus >= 200 && httpStatus < 300;
        }
    }
}
