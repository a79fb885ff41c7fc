/*
 * Singleton that tracks the current voice-note bubble. PlayVoiceNote first pauses the previous
 * bubble and unchecks its toggle, then marks the new one. Toggles are set without notifying, so
 * BubbleVoiceNote's listener does not run again.
 */
using UnityEngine;

public class VoiceNotePlayer : Singleton<VoiceNotePlayer>
{
    BubbleVoiceNote currentBubble;

    bool isPlaying;

    public void PlayVoiceNote(BubbleVoiceNote from)
    {
        PauseVoiceNote();
        isPlaying = true;
        currentBubble = from;
        if(currentBubble)
        {
            currentBubble.togglePlay.SetIsOnWithoutNotify(true);
        }
    }

    public void PauseVoiceNote()
    {
        isPlaying = false;
        if(currentBubble)
        {
            currentBubble.togglePlay.SetIsOnWithoutNotify(false);
        }
    }

    private void Update()
    {
    }
}
