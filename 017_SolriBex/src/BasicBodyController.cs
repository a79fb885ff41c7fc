/*
 * Drives a character body's animation through Animancer by picking random weighted clips from
 * per-state BodyAnimationData assets and chaining them through end callbacks. Entrance flows into
 * hello, and hello, goodbye and no-result fall back to idle when a non-looping clip ends. Idle
 * re-enters idle the same way, while talking, hearing and thinking replay their own state on
 * completion until another handler plays over them. Talking and idle choose the BodyClip whose key
 * list contains an emotion. The emotion last passed to HandleTalking is kept so the default end
 * handler can return to a matching idle, and the played set stops talking clips from repeating
 * within one cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Animancer;
using MEC;
using ZalroVia;
using UnityEngine;

public class BasicBodyController : MonoBehaviour
{
    private AnimancerComponent animancer;
    
    public BodyAnimationData entrance;
    public BodyAnimationData hello;
    public BodyAnimationData goodbye;
    public BodyAnimationData idle;
    public BodyAnimationData talking;
    public BodyAnimationData hearing;
    public BodyAnimationData thinking;
    public BodyAnimationData noResult;

    /// <summary>
    /// Clip of the last entrance played, kept so TryDeleteEntrance can remove its Animancer state
    /// once later states take over.
    /// </summary>
    private AnimationClip playedEntrance;
    
    /// <summary>
    /// Cleared by OnEndAnimation, and by HandleTalking when its count reaches the size of the
    /// matched group.
    /// </summary>
    private HashSet<int>  played; //Set used to ensure randomized action but not repeated until list is empty
    
    /// <summary>
    /// Written only by HandleTalking and read by OnEndAnimation and the parameterless HandleIdle;
    /// before any talking call it holds the enum's default value.
    /// </summary>
    private NewEmotion currentEmotion;
    
    private void Awake()
    {
        // Requires an AnimancerComponent on the same GameObject, since every PlayAnimation call
        // goes through this reference.
        animancer = GetComponent<AnimancerComponent>();
        played = new HashSet<int>();
    }
    
    /// <summary>
    /// Uses OnEndAnimation as the completion handler, so a non-looping clip played this way hands
    /// back to idle for the current emotion.
    /// </summary>
    public void PlayAnimation(ClipTransition clip)
    {
        PlayAnimation(clip, OnEndAnimation);
    }

    public void PlayAnimation(ClipTransition clip, Action OnEnd)
    {
        // Looping clips never reach an end, so they get no callback. For other clips the callback
        // is assigned on the transition object, and a later call with the same transition replaces
        // it.
        if (!clip.Clip.isLooping) //If not looping
        {
            clip.Events.OnEnd = OnEnd; //On End callback
        }
        // With NormalizedFromStart the 0.1 fade is taken as a fraction of the clip length and the
        // clip restarts from its beginning, so the self-replaying handlers start each pass over
        // instead of continuing.
        animancer.Play(clip,0.1f,FadeMode.NormalizedFromStart); //Play with a normalized crossfade from the start
    }

    public void OnEndAnimation()
    {
        HandleIdle(currentEmotion);
        // Clearing here means the next talking run after a non-talking clip begins a fresh
        // no-repeat cycle.
        played = new HashSet<int>();
    }

    /// <summary>
    /// If no group's key contains the emotion, or the matched group has a null clip list, nothing
    /// new plays and the current animation carries on.
    /// </summary>
    public void HandleTalking(NewEmotion emotion)
    {
        TryDeleteEntrance();
        currentEmotion = emotion;
        BodyClip anim = talking.animations.Find(emo => emo.key.Contains(emotion));
        if (anim != null)
        {
            if(anim.weightedClips == null)
            {
                return;
            }

            // Example: a group of 3 clips fills played to 1, 2, then 3 entries; on the fourth call
            // the count equals 3, so the set is cleared and any clip, including the one just
            // played, may be picked.
            if (played.Count == anim.weightedClips.Count) //If played reach animation count
            {
                played = new HashSet<int>();//Clear queue
            }
            
            if (ZalroVia.Utilities.TryGetRandomFromList(anim.weightedClips,played, out WeightedClipTransition clip, out int index)) //Get Random clip
            {
                // The index is recorded before the null-clip check, so an entry without a clip
                // still counts as played in this cycle.
                played.Add(index);

                if (clip.clip.Clip != null)
                {
                    PlayAnimation(clip.clip, () =>
                    {
                        // Reads currentEmotion when the clip ends rather than the emotion captured
                        // at the start, so a later HandleTalking with another emotion redirects
                        // the loop.
                        HandleTalking(currentEmotion);
                    }); //Play animation And Play again when it ends
                }
            }
        }
    }
    
    public void HandleEntrance()
    {
        TryDeleteEntrance();
        
        // Unity's boolean check on the asset treats both an unassigned and a destroyed asset as
        // missing.
        if (!entrance || entrance.animations.Count == 0)
        {
            //If character don't have entrance animation
            HandleHello(); //Go to hello animation
            return;
        }
        // Only the first entrance group is used and its emotion key is ignored.
        if (ZalroVia.Utilities.TryGetRandomFromList(entrance.animations.FirstOrDefault().weightedClips, out WeightedClipTransition clip)) //Get Random entrance clip
        {
            playedEntrance = clip.clip.Clip; 
            
            PlayAnimation(clip.clip, () =>
            {
                //Go to hello when it ends
                HandleHello();
            }); 
        }
    }

    /// <summary>
    /// Requires goodbye to hold at least one BodyClip: FirstOrDefault on an empty list returns
    /// null, and reading weightedClips from it throws. The same holds for hello, hearing, thinking
    /// and noResult below.
    /// </summary>
    public void HandleGoodbye()
    {

        if (ZalroVia.Utilities.TryGetRandomFromList(goodbye.animations.FirstOrDefault().weightedClips, out WeightedClipTransition clip)) //Get Random goodbye clip
        {
            PlayAnimation(clip.clip); 
        }
    }

    /// <summary>
    /// Removes the Animancer state of the last entrance clip so it doesn't stay around after the
    /// character moves on; does nothing if no entrance has played.
    /// </summary>
    public void TryDeleteEntrance()
    {
        if (!playedEntrance)
        {
            return;
        }
        animancer.States.Destroy(playedEntrance);
    }
    
    public void HandleHello()
    {
        if (ZalroVia.Utilities.TryGetRandomFromList(hello.animations.FirstOrDefault().weightedClips, out WeightedClipTransition clip)) //Get Random hello clip
        {
            PlayAnimation(clip.clip);
        }
    }
    
    /// <summary>
    /// Replays a new random hearing clip each time one ends; the loop stops only when another
    /// handler plays a clip with a different callback.
    /// </summary>
    public void HandleHearing()
    {
        if (ZalroVia.Utilities.TryGetRandomFromList(hearing.animations.FirstOrDefault().weightedClips, out WeightedClipTransition clip)) //Get Random hearing clip
        {
            PlayAnimation(clip.clip, () =>
            {
                HandleHearing();
            });
        }
    }

    public void HandleThinking()
    {
        if (ZalroVia.Utilities.TryGetRandomFromList(thinking.animations.FirstOrDefault().weightedClips, out WeightedClipTransition clip)) //Get Random thinking clip And Play again when it ends
        {
            PlayAnimation(clip.clip,() =>
            {
                HandleThinking();
            });
        }
    }

    public void HandleNoResult()
    {
        // The entrance state is removed first, as in HandleTalking and HandleEntrance.
        TryDeleteEntrance();
        if (ZalroVia.Utilities.TryGetRandomFromList(noResult.animations.FirstOrDefault().weightedClips, out WeightedClipTransition clip)) //Get Random noResult clip
        {
            PlayAnimation(clip.clip);
        }
    }

    public void HandleIdle()
    {
        HandleIdle(currentEmotion);
    }
    /// <summary>
    /// Falls back to the first idle group when the emotion appears in no key list. A matched group
    /// with a null clip list or an empty clip slot plays nothing.
    /// </summary>
    public void HandleIdle(NewEmotion emotion)
    {
        BodyClip anim = idle.animations.Find(emo => emo.key.Contains(emotion));
        if (anim != null)
        {
            if(anim.weightedClips != null && ZalroVia.Utilities.TryGetRandomFromList(anim.weightedClips, out WeightedClipTransition clip)) //Get Random idle clip
            {
                if(clip.clip.Clip != null)
                {
                    PlayAnimation(clip.clip);
                }
            }
        }
        else
        {
            if (ZalroVia.Utilities.TryGetRandomFromList(idle.animations.FirstOrDefault().weightedClips, out WeightedClipTransition clip)) //Get Random idle clip
            {
                PlayAnimation(clip.clip);
            }
        }
    }
}
