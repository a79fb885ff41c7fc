/*
 * Names camera view modes; Head is 0 and is the default value.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum CameraViewType
    {
        Head,
        FullBody,
        RecordingStudio
    }
}
