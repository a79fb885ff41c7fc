/*
 * Plays body animations through Animancer by picking clips from emotion-and-act rules and chaining
 * them. HandleEmotion resets the per-sequence counters and played-index set. ProcessEmotion then
 * looks up the rule, picks a clip and plays it; the clip's end callback calls ProcessEmotion again
 * for the same emotion or a lower one from EmotionLogicHandler. A sequence stops chaining when an
 * OnDone callback is given. Otherwise it keeps playing, with Neutral repeating. The Handle*
 * methods build fixed act sequences such as entrance, hello and idle on top of this. Clips played
 * with deleteStateOnDone are queued, and a half-second polling coroutine destroys their Animancer
 * states.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Animancer;
using UnityEngine;
using System;
using System.Linq;
using Animancer.FSM;
using MEC;
using ZalroVia;

public class NewBodyController : MonoBehaviour , ICharacterInternalTool
{

    public NewMapGroup animationMapper;
    /// <summary>
    /// Counts of steps down to lower emotions; it is incremented and reset only at the start of a
    /// sequence.
    /// </summary>
    int currentLowCount = 0;
    /// <summary>
    /// Clips played for the current rule; compared with PlayCount and zeroed when the sequence
    /// steps down.
    /// </summary>
    int currentPlayCount = 0;
    NewEmotion currentNewEmotion = NewEmotion.Neutral;
    NewAct currentNewAct;
    int overallPlayCount=0;
    /// <summary>
    /// Set after the first unmixable clip and cleared only by HandleEmotion, so each sequence plays
    /// at most one unmixable clip, even after stepping down.
    /// </summary>
    bool unmixedClipPlayed = false;
    public NewEmotion emotionToTest = NewEmotion.Neutral;
    public NewAct actToTest;
    Animancer.AnimancerComponent animancer;
    public bool useSpecialEntrance=false;
    public SequencedAnimancer sequencedEntrance;
    public SequencedAnimancer cameraPlay;

    /// <summary>
    /// Listened to by the 2D character controller to switch the facial expression.
    /// </summary>
    public Action<NewEmotion> OnChangeEmotion;
    /// <summary>
    /// Rules searched by ProcessEmotion. They start as a copy of the mapper's list and can be
    /// replaced temporarily.
    /// </summary>
    public List<NewEmotionRuleSO> temporaryEmotionActList;
    private List<AnimationClip> skippedAnimations;
    public bool SkipEntrance { get; set; }

    public List<AnimationClip> SkippedAnimations { get => skippedAnimations; set => skippedAnimations = value; }

    List<IColorable> iColorables;
    private void Awake()
    {
        animancer = GetComponent<Animancer.AnimancerComponent>();
        deleteableStates = new List<ClipTransition>();
        ResetActsToDefault();
        iColorables = GetComponentsInChildren<IColorable>().ToList();
    }

    public void ResetActsToDefault()
    {
        if(animationMapper!=null)
        {
            // Copies into a new list without null entries, so later edits to the temporary list
            // leave the mapper asset untouched.
            temporaryEmotionActList = new List<NewEmotionRuleSO>(animationMapper.emotionActList.Where(rule => rule != null));
        }
    }
    public void UpdateTemporaryActs(List<NewEmotionRuleSO> rules)
    {
        // A null or empty list keeps the current rules.
        if (rules != null && rules.Count > 0)
        {
            temporaryEmotionActList = new List<NewEmotionRuleSO>(rules.Where(rule => rule != null));
        }
    }
    public void SetSkippedAnimations(List<AnimationClip> clips)
    {
        skippedAnimations = clips;
    }
    public void TestHandle()
    {
        HandleEmotion(emotionToTest, actToTest);
    }

    internal void HandleHello()
    {
        HandleEmotion(NewEmotion.Neutral, NewAct.Hello);
    }

    internal void HandleHearing()
    {
        HandleEmotion(NewEmotion.Neutral, NewAct.Hearing);
    }

    public void HandleGoodbye()
    {
        HandleEmotion(NewEmotion.Neutral, NewAct.Goodbye,false,false,()=> { });
    }

    /// <summary>
    /// Three paths lead to Idle. SkipEntrance plays Hello, then Idle, then OnDone. The special
    /// entrance runs the sequence with the camera play alongside, then Idle and OnDone. The default
    /// plays Entrance with its states queued for deletion, then Hello, then OnDone before Idle.
    /// </summary>
    public void HandleEntrance(Action OnDone = null)
    {
        if(SkipEntrance)
        {
            HandleEmotion(NewEmotion.Neutral, NewAct.Hello, false, true, () => 
            {
                HandleEmotion(NewEmotion.Neutral, NewAct.Idle, false, true, null);
                OnDone?.Invoke();
            });
            return;
        }

        if (useSpecialEntrance)
        {
            // OnDone fires once the special entrance sequence finishes, after Idle is started.
            sequencedEntrance?.Play(() => { HandleEmotion(NewEmotion.Neutral, NewAct.Idle,false,true); OnDone?.Invoke(); });
            cameraPlay?.Play(null);
            return;
        }
        HandleEmotion(NewEmotion.Neutral, NewAct.Entrance,true,false, () =>
        {
            HandleEmotion(NewEmotion.Neutral, NewAct.Hello, false, true, () =>
            {
                OnDone?.Invoke();
                HandleEmotion(NewEmotion.Neutral, NewAct.Idle, false, true, null);
            });
        });
    }

    public void HandleNoResult()
    {
        HandleEmotion(NewEmotion.Neutral, NewAct.NoResult, false, false, () =>
        {
            HandleEmotion(NewEmotion.Neutral, NewAct.Idle, false, true, null);
        });
    }

    public void HandleIdle()
    {
        HandleEmotion(NewEmotion.Neutral, NewAct.Idle);
        // The facial expression is set to Neutral after the idle body animation starts.
        OnChangeEmotion?.Invoke(NewEmotion.Neutral);
    }

    /// <summary>
    /// Starting a new sequence clears every counter and the played set, so the history of an
    /// earlier sequence does not affect the picks.
    /// </summary>
    public void HandleEmotion(NewEmotion emotion, NewAct act, bool deleteStateOnDone = false, bool controlFacial = true, Action OnDone = null)
    {
        unmixedClipPlayed = false;
        currentLowCount = 0;
        currentPlayCount = 0;
        overallPlayCount = 0;
        played = new HashSet<int>();
        ProcessEmotion(emotion, act, deleteStateOnDone, OnDone);
    }

    List<ClipTransition> deleteableStates;
    CoroutineHandle delayDelete;
    /// <summary>
    /// Looks up the rule for the emotion and act and falls back to Neutral with the same act when
    /// none exists. It tries an unmixable clip first, then a mixable one. If neither yields a clip,
    /// it steps down to a lower emotion.
    /// </summary>
    public void ProcessEmotion(NewEmotion emotion, NewAct act, bool deleteStateOnDone = false, Action OnDone = null)
    {

        // This check runs before this call's clip is queued, so the coroutine starts on the next
        // call after the first deletable clip.
        if (!delayDelete.IsRunning && deleteableStates.Count> 0)
        {
            delayDelete = Timing.RunCoroutine(DelayDelete().CancelWith(gameObject));
        }


        // Local copy captured by the end callback; the field of the same name is updated only once
        // a clip is chosen.
        NewEmotion currentNewEmotion = emotion;
        currentNewAct = act;
        NewEmotionRuleSO selectedAct = temporaryEmotionActList.Find(x => x.emotion == currentNewEmotion && x.act == currentNewAct);

        if (selectedAct == null)
        {
            // With no Neutral rule for the act, the chain ends here and OnDone is called at once.
            if(emotion==NewEmotion.Neutral)
            {
                Debug.LogWarning("Please input neutral animation on act : " + act.ToString());
                currentNewAct = NewAct.Idle;
                OnDone?.Invoke();
                return;
            }

            ProcessEmotion(NewEmotion.Neutral, act);
            return;
        }

        ClipTransition selectedClip = null;

        if (!unmixedClipPlayed)
        {
            if (selectedAct.AnyUnmixable())
            {
                if (ZalroVia.Utilities.TryGetRandomFromList(selectedAct.unmixable, played, out WeightedClipTransition anyUnmixable, out int unmixableIndex))
                {
                    selectedClip = anyUnmixable.clip;
                    played.Add(unmixableIndex);
                    unmixedClipPlayed = true;
                }
            }
        } 

        if(selectedClip == null)
        {
            if (selectedAct.AnyMixable())
            {
                // Once as many indexes have been used as there are mixable clips, the set is
                // cleared, keeping only the index Last() returns.
                if (played.Count == selectedAct.mixable.Count)
                {
                    int lastClipPlayed = played.Last();
                    played = new HashSet<int>();
                    if (selectedAct.mixable.Count > 1)
                    {
                        //This is so that last clip played wont be played twice in a row.
                        played.Add(lastClipPlayed);
                    }
                }

                if (ZalroVia.Utilities.TryGetRandomFromList(selectedAct.mixable, played, out WeightedClipTransition anyMixable, out int mixableIndex))
                {
                    selectedClip = anyMixable.clip;
                    played.Add(mixableIndex);
                }
            }
        }

        // No clip was available: step down to a random lower emotion. For Neutral there is none,
        // so OnDone ends the chain.
        if (selectedClip == null)
        {
            if(ZalroVia.Utilities.TryGetRandomFromList(EmotionLogicHandler.GetLowerEmotion(selectedAct.emotion), out WeightedEmotion lowerEmotion))
            {
                currentLowCount += 1;
                played = new HashSet<int>();
                ProcessEmotion(lowerEmotion.emotion, currentNewAct);
            }
            else
            {
                if (emotion == NewEmotion.Neutral)
                {
                    Debug.LogWarning("Please input neutral animation on act : " + act.ToString());
                    OnDone?.Invoke();
                    return;
                }

                ProcessEmotion(NewEmotion.Neutral, currentNewAct);
            }

            return;
        }

        currentPlayCount += 1;
        overallPlayCount += 1;

        if (deleteStateOnDone)
        {
            deleteableStates.Add(selectedClip);
        }
        this.currentNewEmotion = currentNewEmotion;

        // The callback runs when the clip ends, or at once if PlayAnimation rejects the clip.
        PlayAnimation(selectedClip, () =>
        {
            // A caller-supplied OnDone takes over, and no further clip is chosen for this
            // sequence.
            if (OnDone != null)
            {
                OnDone?.Invoke();
                return;
            }

            // For example, with PlayCount 2 the first end replays the same rule and the second
            // steps down. Neutral has no lower emotion, so it keeps replaying.
            if (currentPlayCount >= selectedAct.PlayCount)
            {
                currentPlayCount = 0;

                if (ZalroVia.Utilities.TryGetRandomFromList(EmotionLogicHandler.GetLowerEmotion(selectedAct.emotion), out WeightedEmotion lowerEmotion))
                {
                    currentLowCount += 1;
                    played = new HashSet<int>();
                    ProcessEmotion(lowerEmotion.emotion, currentNewAct);
                    return;
                }
            }

            ProcessEmotion(currentNewEmotion, currentNewAct);
        });
    }

    /// <summary>
    /// Runs until the game object is destroyed. Every half second it destroys the Animancer states
    /// of the queued clips, then replaces the queue.
    /// </summary>
    IEnumerator<float> DelayDelete()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(0.5f);
            if (deleteableStates.Count > 0)
            {
                foreach (ClipTransition delete in deleteableStates)
                {
                    if (animancer.States.TryGet(delete, out AnimancerState state))
                    {
                        state.Destroy();
                    }
                }
                deleteableStates = new List<ClipTransition>();
            }
        }
    }
    public void PlayAnimation(ClipTransition clip)
    {
        PlayAnimation(clip, OnEndAnimation);
    }
    /// <summary>
    /// Null clips, clips without an AnimationClip and clips whose name is in skippedAnimations call
    /// OnEnd at once, so a chain does not stall on them.
    /// </summary>
    public void PlayAnimation(ClipTransition clip, Action OnEnd)
    {
        if (clip == null)
        {
            Debug.LogWarning("Clip is null");
            if (OnEnd != null)
            {
                OnEnd();
            }
            return;
        }
        if (clip.Clip == null)
        {
            Debug.LogWarning("Clip.Clip is null");
            if(OnEnd!=null)
            {
                OnEnd();
            }
            return;
        }
        if (skippedAnimations != null && skippedAnimations.FindIndex(x => x.name == clip.Clip.name) >= 0)
        {
            Debug.LogWarning("This animation will be skipped");
            if (OnEnd != null)
            {
                OnEnd();
            }
            return;
        }

        // Only non-looping clips get the end callback assigned here.
        if (!clip.Clip.isLooping)
        {
        clip.Events.OnEnd = OnEnd;
        }

        foreach (IColorable iColorable in iColorables)
        {
            foreach (ColorChangeEvent evt in iColorable.Events)
            {
                // Binds each colour event the clip carries by name, so the matching IColorable
                // gets a random colour from that event when it fires.
                if (clip.Events.IndexOf(evt.eventName) >= 0)
                {
                    clip.Events.SetCallback(evt.eventName, ()=> { iColorable.ChangeColor(evt.GetRandomColor()); });
                }
            }
        }

        // Cross-fades over 0.1 seconds and restarts the clip from its beginning.
        animancer.Play(clip, 0.1f, FadeMode.NormalizedFromStart);
    }




    public void OnEndAnimation()
    {
        HandleEmotion(NewEmotion.Neutral, NewAct.Idle, false, true);
    }

    /// <summary>
    /// Indexes already used in the current sequence; the random picks receive it, and the unmixable
    /// and mixable picks share it.
    /// </summary>
    HashSet<int> played;

    public void HandleTalking( NewEmotion currentEmotion)
    {
        // The expression changes before the talking animation starts.
        OnChangeEmotion?.Invoke(currentEmotion);
        HandleEmotion(currentEmotion, NewAct.Talking);
    }

    internal void HandleThinking()
    {
    }

}
