using System;
using System.Collections.Generic;
using Animancer;
using UnityEngine;

/// <summary>
/// Plays a scripted sequence of clips one after another on the AnimancerComponent of its object
/// (a special entrance, a camera move), then calls the caller's onDone.
/// </summary>
public class SequencedAnimancer : MonoBehaviour
{
    [SerializeField] private AnimancerComponent animancer;
    [SerializeField] private List<ClipTransition> sequence = new List<ClipTransition>();

    private void Awake()
    {
        if (!animancer)
        {
            animancer = GetComponent<AnimancerComponent>();
        }
    }

    public void Play(Action onDone)
    {
        PlayStep(0, onDone);
    }

    /// <summary>
    /// Each clip's end starts the next one; the end of the last clip calls onDone.
    /// </summary>
    private void PlayStep(int index, Action onDone)
    {
        if (index >= sequence.Count || !animancer)
        {
            onDone?.Invoke();
            return;
        }

        ClipTransition clip = sequence[index];
        clip.Events.OnEnd = () => PlayStep(index + 1, onDone);
        animancer.Play(clip, 0.1f, FadeMode.NormalizedFromStart);
    }
}
