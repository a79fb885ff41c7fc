/*
 * Voice-note bubble whose play toggle forwards to the shared VoiceNotePlayer: turning it on asks
 * the player to play this bubble, and turning it off pauses.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleVoiceNote:BubbleChat
{
    public AudioClip clipToPlay;
    public Toggle togglePlay;

    void Awake()
    {
        // The listener is added in Awake, so togglePlay must be assigned before then.
        togglePlay.onValueChanged.AddListener(TogglePlay);
    }

    private void TogglePlay(bool arg0)
    {
        if(arg0)
        {
            PlayVN();
        }
        else{
            PauseVN();
        }

    }
    public void PlayVN()
    {
        Singleton<VoiceNotePlayer>.Instance.PlayVoiceNote(this);
    }
    public void PauseVN()
    {
        Singleton<VoiceNotePlayer>.Instance.PauseVoiceNote();
    }


}
