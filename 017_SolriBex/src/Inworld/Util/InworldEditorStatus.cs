namespace Inworld.Util
{
    public enum InworldEditorStatus
    {
        /// <summary>
        /// AppPlaying is 0, so an unset status reads as AppPlaying rather than Default.
        /// </summary>
        AppPlaying,
        Default,
        Init,
        WorkspaceChooser,
        SceneChooser,
        CharacterChooser,
        Error
    }
}
