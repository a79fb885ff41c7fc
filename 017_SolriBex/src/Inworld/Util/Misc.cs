using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Inworld.Util
{
    public enum AnimMainStatus
    {
        Neutral,
        Hello,
        Talking,
        Goodbye
    }
    public enum InteractionStatus
    {
        HistoryChanged,
        InteractionCompleted
    }

    /// <summary>
    /// Separate from NewEmotion; Happy has no same-named member there.
    /// </summary>
    public enum Emotion { Neutral, Angry, Fear, Happy, Sad }

    public enum ControllerStates
    {
        /// <summary>
        /// Idle is 0, the value of an unset controller state.
        /// </summary>
        Idle, Initializing, InitFailed, Initialized, Connecting, Connected, LostConnect, Error
    }
}
