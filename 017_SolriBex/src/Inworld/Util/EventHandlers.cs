using Google.Protobuf;

namespace Inworld.Util
{
    public enum RuntimeStatus
    {
        /// <summary>
        /// RequestError is 0 and is the value of an unset RuntimeStatus.
        /// </summary>
        RequestError,
        InitSuccess,
        InitFailed,
        LoadSceneComplete,
        LoadSceneFailed
    }

    public enum StudioStatus
    {
        Initialized,
        /// <summary>
        /// Separate type from RuntimeStatus: InitFailed is 1 here but 2 there, so never cast
        /// between them.
        /// </summary>
        InitFailed,
        ListAWorkspace,
        ListWorkspaceCompleted,
        ListWorkspaceFailed,
        ListAScene,
        ListSceneCompleted,
        ListSceneFailed,
        ListACharacter,
        ListCharacterCompleted,
        ListCharacterFailed,
        ListAKey,
        ListKeyCompleted,
        ListKeyFailed,
        ListSharedCharacterCompleted,
        ListSharedCharacterFailed
    }
}
