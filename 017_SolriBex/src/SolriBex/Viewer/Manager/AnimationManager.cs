/*
 * Drives the Animancer component found under a character object and looks up clips from that
 * character's emotion rules. Init locates the AnimancerComponent and its Animator, reporting the
 * Animator through OnSetAnimator or a failure through OnErrorLoadingClips. Clip lookups read the
 * NewBodyController on the character root: the temporary act list in preview mode, which Init
 * turns on, or the animation mapper's list otherwise. Clips are gathered from each rule's
 * unmixable and mixable transitions, and the skipped animations are then removed. The PlayClip
 * variants remember currentClip, which Play and Pause later reuse.
 */
using Animancer;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SolriBex.Viewer.Manager
{
    public class AnimationManager : MonoBehaviour
    {
        private const string ART_DIRECTORY = "Art/";
        private const string ANIM_DIRECTORY = "anim/";
        private const string EMOTION_DIRECTORY = "emotion/";

        public Action<string> OnErrorLoadingClips;
        public Action<Animator> OnSetAnimator;

        private GameObject goCharacter;
        private AnimancerComponent animancer;
        private Animator animator;
        private AnimationClip currentClip;
        private bool isPreview;

        public void Init(GameObject goCharacter)
        {
            // Init always switches back to preview, so SetPreviewAnimation(false) only takes
            // effect when it is called after Init.
            isPreview = true;

            this.goCharacter = goCharacter;

            if (!goCharacter)
            {
                Debug.LogError("AnimationInit() : goCharacter is null.");
                // Invoke is called directly on the action, so OnErrorLoadingClips and
                // OnSetAnimator need a subscriber before Init runs.
                OnErrorLoadingClips.Invoke("goCharacter is null");
                return;
            }

            animancer = goCharacter.GetComponentInChildren<AnimancerComponent>(true);

            if (!animancer)
            {
                Debug.LogError("AnimationInit() : " + goCharacter.name + " : animancer is null.");
                OnErrorLoadingClips.Invoke(goCharacter.name + " : animancer is null.");
                return;
            }

            // The Animator is searched on the Animancer object first, then in its children
            // including inactive ones. The result can still be null and is passed to OnSetAnimator
            // regardless.
            animator = animancer.GetComponent<Animator>();

            if (!animator)
            {
                animator = animancer.GetComponentInChildren<Animator>(true);
            }

            OnSetAnimator.Invoke(animator);
        }

        public void SetPreviewAnimation(bool isPreview)
        {
            this.isPreview = isPreview;
        }

        /// <summary>
        /// Only the lookup target changes. animancer and animator stay the ones Init found, so clip
        /// lists come from the new character while playback still drives the old one.
        /// </summary>
        public void SetCharacterObject(GameObject goCharacter)
        {
            this.goCharacter = goCharacter;
        }

        #region API Methods
        public AnimationClip GetClipFromProject(NFTGroup collection, string clipName)
        {
            foreach (AnimationClip clip in GetClipsListFromProject(collection))
            {
                if (clip.name == clipName)
                {
                    return clip;
                }
            }

            Debug.LogWarning("GetClipFromProject(" + collection.ToString() + ", " + clipName + "): No clip found.");

            return null;
        }

        /// <summary>
        /// This always returns an empty list after logging a warning, so GetClipFromProject and
        /// PlayClipFromProject find no clip through it.
        /// </summary>
        public List<AnimationClip> GetClipsListFromProject(NFTGroup collection)
        {
            List<AnimationClip> clips = new List<AnimationClip>();
            Debug.LogWarning("LoadAllClipsFromFolder only works in the Unity Editor!");
            return clips;
        }

        /// <summary>
        /// The list keeps first-seen order: for each rule, its unmixable clips come before its
        /// mixable ones, and duplicates are dropped. For example, rule A with unmixable [walk] and
        /// mixable [walk, wave] gives [walk, wave]. If the skipped list holds wave, the result is
        /// [walk]. The method returns null only when the rule list is missing.
        /// </summary>
        public List<AnimationClip> GetClipsListFromCharacter()
        {
            List<NewEmotionRuleSO> emotionRules = GetEmotionActList();
            if (emotionRules == null)
            {
                Debug.LogError("Emotion list is null.");
                return null;
            }

            List<AnimationClip> clipList = new List<AnimationClip>();
            foreach (NewEmotionRuleSO emotionRule in emotionRules)
            {
                // Unity's bool conversion treats both null and destroyed rule assets as missing,
                // so those entries are skipped.
                if (emotionRule)
                {
                    foreach (WeightedClipTransition c in emotionRule.unmixable)
                    {
                        if (!clipList.Contains(c.clip.Clip))
                        {
                            if (!c.clip.Clip)
                            {
                                Debug.LogError("null clip found in " + emotionRule.name + ". >> ASSET TO BE CLEANED");
                            }
                            else
                            {
                                clipList.Add(c.clip.Clip);
                            }
                        }
                    }
                    foreach (WeightedClipTransition t in emotionRule.mixable)
                    {
                        if (!clipList.Contains(t.clip.Clip))
                        {
                            if (!t.clip.Clip)
                            {
                                Debug.LogError("null clip found in " + emotionRule.name + ". >> ASSET TO BE CLEANED");
                            }
                            else
                            {
                                clipList.Add(t.clip.Clip);
                            }
                        }
                    }
                }
            }
            // Remove skipped animations from the list
            List<AnimationClip> skippedAnimations = GetSkippedAnimationList();
            if (skippedAnimations != null)
            {
                foreach (AnimationClip skippedClip in skippedAnimations)
                {
                    // The list has no duplicates, so a single Remove is enough to take out every
                    // copy of a skipped clip.
                    if (clipList.Contains(skippedClip))
                    {
                        clipList.Remove(skippedClip);
                    }
                }
            }

            return clipList;
        }

        /// <summary>
        /// Rules are grouped by asset name, so two rules with the same name merge into one list.
        /// Unlike GetClipsListFromCharacter, clips are not null-checked here and skipped animations
        /// are not removed.
        /// </summary>
        public Dictionary<string, List<AnimationClip>> GetClipHierarchy()
        {
            List<NewEmotionRuleSO> emotionRules = GetEmotionActList();

            if (emotionRules == null)
            {
                Debug.LogError("Emotion list is null.");
                return null;
            }

            Dictionary<string, List<AnimationClip>> acts = new Dictionary<string, List<AnimationClip>>();

            foreach (NewEmotionRuleSO a in emotionRules)
            {
                if (!acts.ContainsKey(a.name))
                {
                    acts.Add(a.name, new List<AnimationClip>());
                }

                foreach (WeightedClipTransition c in a.unmixable)
                {
                    if (!acts[a.name].Contains(c.clip.Clip))
                    {
                        acts[a.name].Add(c.clip.Clip);
                    }
                }

                foreach (WeightedClipTransition m in a.mixable)
                {
                    if (!acts[a.name].Contains(m.clip.Clip))
                    {
                        acts[a.name].Add(m.clip.Clip);
                    }
                }
            }

            return acts;
        }
        #endregion

        #region Animtion Control
        public void Play()
        {
            if (!animancer)
            {
                Debug.LogError("Play() : animancer is null.");
                return;
            }

            // This replays currentClip, which is set by the last PlayClip or PlayClipAtCurrentTime
            // call.
            AnimancerState s = animancer.Play(currentClip);
            s.IsPlaying = true;
        }

        public void Pause()
        {
            if (!animancer)
            {
                Debug.LogError("Play() : animancer is null.");
                return;
            }

            AnimancerState s = animancer.Play(currentClip);
            // The normalized time is read before pausing and written back afterwards, so the pose
            // stays where playback was.
            float time = s.NormalizedTime;
            s.IsPlaying = false;
            s.NormalizedTime = time;
        }

        public void Stop()
        {
            if (!animancer)
            {
                Debug.LogError("Stop() : animancer is null.");
                return;
            }

            animancer.Playable.Stop();
        }

        public float GetClipDuration(string clipName)
        {
            AnimationClip clip = GetClip(clipName);
            if (!clip)
            {
                Debug.LogError("GetClipDuration(" + clipName + "): Clip no found.");
                // A missing clip gives 0, the same result as a zero-length clip. Otherwise the
                // result is the clip length in seconds.
                return 0;
            }

            return clip.length;
        }

        public AnimationClip PlayClipFromProject(NFTGroup collection, string clipName)
        {
            AnimationClip clip = GetClipFromProject(collection, clipName);
            if (!clip)
            {
                Debug.LogWarning("PlayClipFromProject(" + collection.ToString() + ", " + clipName + "): No clip found.");
                return null;
            }

            PlayClip(clip);
            return clip;
        }

        public void PlayClip(string clipName)
        {
            AnimationClip clip = GetClip(clipName);
            if (!clip)
            {
                Debug.LogError("PlayClip(" + clipName + "): Clip no found.");
                return;
            }

            PlayClip(clip);
        }

        /// <summary>
        /// Returns the first clip with a matching name. Returns null when the rule list is missing.
        /// </summary>
        public AnimationClip GetClip(string clipName)
        {
            List<AnimationClip> characterClips = GetClipsListFromCharacter();
            if (characterClips == null)
            {
                return null;
            }

            foreach (AnimationClip clip in characterClips)
            {
                if (clip.name == clipName)
                {
                    return clip;
                }
            }

            Debug.LogError("GetClip(" + clipName + "): Clip no found.");

            return null;
        }

        public void PlayClipAtCurrentTime(AnimationClip clip, float time)
        {
            // currentClip is set before the Animancer check, so Play and Pause target this clip
            // even if starting it failed.
            currentClip = clip;
            if (!animancer)
            {
                Debug.LogError("PlayClipAtCurrentTime() : animancer is null.");
                return;
            }

            animancer.Stop();
            // The fade lasts 0 seconds, and the time is then set in seconds. For example, time 1.5
            // on a 3-second clip starts it halfway through.
            var state = animancer.Play(clip, 0, FadeMode.FromStart);
            state.Time = time;
        }

        public void PlayClip(AnimationClip clip)
        {
            // The single-argument form loops the clip.
            PlayClip(clip, false);
        }

        public void PlayClip(AnimationClip clip, bool playOnce)
        {
            currentClip = clip;

            if (!animancer)
            {
                Debug.LogError("Play() : animancer is null.");
                return;
            }

            animancer.Stop();

            AnimancerState state = animancer.Play(clip, 0, FadeMode.FixedSpeed);
            // When the clip ends and playOnce is false, this callback rewinds Time to 0 so the
            // clip restarts. When playOnce is true, the state is left at its end.
            state.Events.OnEnd = () =>
            {
                if (playOnce)
                {
                    return;
                }
                state.Time = 0;
            };
        }

        public void SetClipNormalizedTime(float normalizedTime)
        {
            if (animancer == null)
                return;

            AnimancerState currentClip = animancer.States.Current;
            if (currentClip != null)
            {
                // Normalized time is a fraction of the clip length. For example, 0.5 on a 4-second
                // clip moves to 2 seconds. Nothing happens when there is no current state.
                currentClip.NormalizedTime = normalizedTime;
            }
        }

        public float GetClipNormalizedTime()
        {
            // A state that is not playing, including a paused clip, reports 0 here rather than its
            // held position.
            if (animancer == null || !animancer.IsPlaying())
                return 0;

            AnimancerState currentClip = animancer.States.Current;
            if (currentClip != null)
            {
                return currentClip.NormalizedTime;
            }

            return 0;
        }

        #endregion

        #region Editor Functions

        public string GetAnimDirectory(NFTGroup collection)
        {
            // The enum's name is used as the folder name, upper-cased by the string overload.
            return GetAnimDirectory(collection.ToString());
        }

        /// <summary>
        /// For collection "abc" this gives "Assets/_SolriBex/Art/ABC/anim/".
        /// </summary>
        public string GetAnimDirectory(string collection)
        {
            string result = "";
            result = "Assets/_SolriBex/" //commond path
                    + ART_DIRECTORY + collection.ToUpper() + "/"
                    + ANIM_DIRECTORY;
            return result;
        }

        public List<AnimationClip> GetExistingOverrideClip(NFTGroup collection, TraitType traitType, string assetName)
        {
            string animDirectory = GetAnimDirectory(collection);
            Debug.Log("GetExistingOverrideClip(" + assetName + ") : " + animDirectory + ";");
            assetName = assetName.ToLower();

            List<AnimationClip> animClips = new List<AnimationClip>();

            return animClips;
        }

        public void AutoMapAnimationToEmotion(AssetData data)
        {
        }

        private NewEmotionRuleSO CreateOrUpdateEmotionRule(string emotion, string act, string fullAssetPath, List<AnimationClip> categoryClips)
        {
            return null;
        }

        private void UpdatePrefabWithEmotionRules(AssetData data, List<NewEmotionRuleSO> emotionRules)
        {
        }

        private void CreateAndLogDirectory(string path)
        {
            // The directory is created and logged only when it is missing.
            // Directory.CreateDirectory also creates any missing parent folders.
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
                Debug.Log("Created new directory: " + path);
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// In preview, temporaryEmotionActList is checked and returned; otherwise the list of
        /// animationMapper is checked and returned. Needs goCharacter set, or it throws.
        /// </summary>
        private List<NewEmotionRuleSO> GetEmotionActList()
        {
            // Only the character root is searched, not its children, and a null goCharacter throws
            // here.
            NewBodyController controller = goCharacter.GetComponent<NewBodyController>();
            if (!controller)
            {
                Debug.LogError("NewBodyController no found on " + goCharacter.name + ".");
                return null;
            }

            if (!isPreview)
            {
                if (!controller.animationMapper)
                {
                    Debug.LogError("Animation Mapper not assigned to " + goCharacter.name + ".NewBodyController");
                    return null;
                }
            }
            else
            {
                // An empty temporary list is treated the same as a missing one.
                if (controller.temporaryEmotionActList == null || controller.temporaryEmotionActList.Count <= 0)
                {
                    Debug.LogError("Temporary act list is not assigned to " + goCharacter.name + ".NewBodyController");
                    return null;
                }
            }

            if (!isPreview)
            {
                // The mapper's list is returned as is and may be null. GetClipsListFromCharacter
                // and GetClipHierarchy handle that case by returning null.
                return controller.animationMapper.emotionActList;
            }
            else
            {
                return controller.temporaryEmotionActList;
            }
        }

        private List<AnimationClip> GetSkippedAnimationList()
        {
            NewBodyController controller = goCharacter.GetComponent<NewBodyController>();
            if (!controller)
            {
                Debug.LogError("NewBodyController no found on " + goCharacter.name + ".");
                return null;
            }

            // This may be null, and GetClipsListFromCharacter skips the removal step in that case.
            return controller.SkippedAnimations;
        }

        private void TryNext()
        {

            if (animancer == null)
                return;
        }
        #endregion
    }
}
