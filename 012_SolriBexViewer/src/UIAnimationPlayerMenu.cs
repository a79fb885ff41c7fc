/*
 * Drives an animation-player panel with two clip dropdowns (one for the character, one for the
 * project), play/pause/stop buttons and a timeline slider. It talks to its owner only through the
 * public delegate fields. The owner must assign those delegates, call Init, then
 * SetClipsFromCharacter and SetClipsFromProject before the user acts, because the selection
 * handlers index into the stored lists. Picking a clip stores it through SetCurrentClip and hands
 * it to OnPlayClip. While isPlaying is set, LateUpdate polls OnGetClipNormalizedTime each frame
 * and mirrors the value on the slider and label. The character dropdown is filled either as a flat
 * list or grouped under headers, and whichever view toggle is active records the current view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreLin.Extension;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UIAnimationPlayerMenu : MonoBehaviour
    {
        /// <summary>
        /// Supplies clips grouped under header keys for the hierarchy view. Each key becomes a
        /// disabled gray row in the character dropdown.
        /// </summary>
        public Func<Dictionary<string, List<AnimationClip>>> OnGetClipHierarchy;
        /// <summary>
        /// Supplies the clips for the flat view. SetClipsFromCharacter stores its own list but
        /// rebuilds the dropdown from this delegate's result.
        /// </summary>
        public Func<List<AnimationClip>> OnGetClipList;

        public Action     OnPlay;
        public Action     OnPause;
        public Action     OnStop;
        public Action<AnimationClip> OnPlayClip;

        /// <summary>
        /// Polled every LateUpdate while playing. Its result is reduced to the fractional part and
        /// rounded before display.
        /// </summary>
        public Func<float> OnGetClipNormalizedTime;
        public Action<float> OnSetClipNormalizedTime;

        [Header("=== From Character === ")]
        [SerializeField] private TextMeshProUGUI   txtClipCountFromCharacter;
        [SerializeField] private UISettingDropdown uiDropDownCharacterClips;

        [Header("=== From Project === ")]
        [SerializeField] private TextMeshProUGUI   txtClipCountFromProject;
        [SerializeField] private UISettingDropdown uiDropDownProjectClips;
        
        [Header("=== Other === ")]
        [SerializeField] private TextMeshProUGUI txtErrorLog;
        
        [SerializeField] private GameObject goBtnPlay;
        [SerializeField] private GameObject goBtnPause;
        [SerializeField] private GameObject goError;
        [SerializeField] private GameObject goBtnHierarchyView;
        [SerializeField] private GameObject goBtnFlatListView;
        [SerializeField] private Slider     timelineScroll;
        [SerializeField] private TextMeshProUGUI txtTimelineNormalizedValue;

        /// <summary>
        /// Set by SetClipsFromCharacter and used for name lookups, prev/next stepping and the
        /// character selection handler.
        /// </summary>
        private List<AnimationClip> clipsFromCharacter;
        private List<AnimationClip> clipsFromProject;

        private AnimationClip currentClip;
        /// <summary>
        /// Kept across list reloads so SetClipsFromCharacter can pick a similarly named clip from a
        /// new list. Passing null to SetCurrentClip does not clear it.
        /// </summary>
        private string        currentClipName;

        private Animator animator;
        private bool     isPlaying;

        /// <summary>
        /// Shows the Play button, wires both dropdowns to their handlers and resets the timeline to
        /// 0. ClipDropdownInit subscribes with +=, so calling Init twice subscribes each handler
        /// again.
        /// </summary>
        public void Init()
        {
            PlayBtnState(true);
            ClipDropdownInit(uiDropDownCharacterClips, OnCharacterClipSelected);
            ClipDropdownInit(uiDropDownProjectClips, OnProjectClipSelected);
            SetNormalizedValue(0);
        }

        private void ClipDropdownInit(UISettingDropdown ui, Action<string> onClipSelected)
        {
            ui.Init();
            ui.OnDropdownSelected += onClipSelected;
            ui.Enabled(true);
        }

        /// <summary>
        /// Looks the name up in the character list and plays the found clip at once, whether or not
        /// isPlaying is set.
        /// </summary>
        private void OnCharacterClipSelected(string clipName)
        {
            SetCurrentClip(clipsFromCharacter[GetClipIdx(clipName, clipsFromCharacter)]);
            OnPlayClip.Invoke(currentClip);
        }

        private void OnProjectClipSelected(string clipName)
        {
            SetCurrentClip(clipsFromProject[GetClipIdx(clipName, clipsFromProject)]);
            OnPlayClip.Invoke(currentClip);
        }

        /// <summary>
        /// Unity runs LateUpdate after the frame's animation step, so the polled time reflects this
        /// frame's evaluation.
        /// </summary>
        private void LateUpdate()
        {
            if (isPlaying)
            {
                ClipNormalizedValueUpdate();
            }
        }

        /// <summary>
        /// Stores the clip, then selects its name in the dropdowns. The clip must not be null,
        /// since its name is read.
        /// </summary>
        public void SetValue(AnimationClip clip)
        {
            currentClip = clip;
            SetValue(clip.name);
        }

        /// <summary>
        /// Selects the name in the character dropdown if a non-null clip there matches. Otherwise
        /// it clears the character selection and tries the project list, clearing that one too when
        /// nothing matches. currentClip is not changed here.
        /// </summary>
        public void SetValue(string clipName)
        {
            foreach(AnimationClip clip in clipsFromCharacter)
            {
                if(clip && clip.name == clipName)
                {
                    uiDropDownCharacterClips.SetValue(clip.name, false);
                    return;
                }
            }
            
            uiDropDownCharacterClips.SetValue(null, false);
            foreach (AnimationClip clip in clipsFromProject)
            {
                if (clip.name == clipName)
                {
                    uiDropDownProjectClips.SetValue(clip.name, false);
                    return;
                }
            }

            uiDropDownProjectClips.SetValue(null, false);
        }

        /// <summary>
        /// Replaces the character list, rebuilds its dropdown and then picks a default clip. Null
        /// or empty input shows the error panel and returns early, leaving the previous selection
        /// in place.
        /// </summary>
        public void SetClipsFromCharacter(List<AnimationClip> clips)
        {
            clipsFromCharacter = clips;
            if (clips != null)
            {
                Debug.Log("SetClips(x" + clips.Count + ")\n- " + string.Join("\n- ", clips.Select((x) => x ? x.name : "null")) );
            }
            uiDropDownCharacterClips.ClearOptions();
            if(clips == null || clips.Count == 0)
            {
                ErrorLoadingClips("clip list is null or empty");
                return;
            }

            goError.SetActive(false);
            txtClipCountFromCharacter.text = "x" + clips.Count;

            // Keeps whichever view is on screen: an active flat-view toggle means flat view, and
            // the dropdown is refilled through the matching delegate.
            SetClipViewType(goBtnFlatListView.activeSelf);
            
            AnimationClip match = null;
            if (!string.IsNullOrEmpty(currentClipName))
            {
                // Example: a previous clip named "Run-Loop" becomes "run", so in a new list
                // "Run_Fast" matches by case-insensitive substring. The first matching clip wins,
                // and currentClipName keeps the trimmed form.
                currentClipName = currentClipName.Split('-')[0].ToLower();
                Debug.Log("currentClipName = " + currentClipName);
                foreach (AnimationClip c in clips)
                {
                    if (c && c.name.ToLower().Contains(currentClipName))
                    {
                        Debug.Log("found: " + c.name);
                        match = c;
                        break;
                    }
                }
            }

            // Without a match the first entry is used. If that entry is itself null, the method
            // logs and leaves currentClip unchanged.
            AnimationClip defaultClip = match ? match : clips[0];
            if (defaultClip == null)
            {
                Debug.LogError("defaultClip is null >>> Contact Technical Artist @Alex.");
                return;
            }

            SetCurrentClip(defaultClip);
            uiDropDownCharacterClips.SetValue(defaultClip.name, false);
        }

        /// <summary>
        /// Replaces the project list and fills its dropdown with the clip names. Both Count and
        /// every element's name are read, so the list and its entries must be non-null.
        /// </summary>
        public void SetClipsFromProject(List<AnimationClip> clips)
        {
            clipsFromProject = clips;
            txtClipCountFromProject.text = "x" + clips.Count;
            uiDropDownProjectClips.ClearOptions();
            uiDropDownProjectClips.SetValues(clips.Select((x) => x.name).ToArray());
        }

        public void SetAnimator(Animator animator)
        {
            this.animator = animator;
        }

        public void ErrorLoadingClips(string log)
        {
            txtErrorLog.text = log;
            goError.SetActive(true);
        }

        public AnimationClip GetSelectedClip()
        {
            return currentClip;
        }

        /// <summary>
        /// Central setter for the selection. Only a live clip updates currentClipName, so a null
        /// leaves the last name available for later matching.
        /// </summary>
        private void SetCurrentClip(AnimationClip clip)
        {
            currentClip = clip;
            if (clip)
            {
                currentClipName = clip.name;
            }
        }

        private void ClipNormalizedValueUpdate()
        {
            SetNormalizedValue(OnGetClipNormalizedTime.Invoke());
        }

        /// <summary>
        /// Reads normalized time straight from the Animator state on the given layer. It first
        /// checks that an Animator, a controller and a layer-0 state named after the current clip
        /// exist, logging and returning at the first check that fails.
        /// </summary>
        private void ClipNormalizedValueUpdateFromAnimator(int layerIndex)
        {
            if (!animator)
            {
                Debug.LogWarning("Animator is missing!");
                return;
            }
            if (!animator.runtimeAnimatorController)
            {
                Debug.LogWarning("AnimatorController is missing!");
                return; 
            }
            if (!animator.HasState(0, Animator.StringToHash(currentClip.name)))
            {
                Debug.LogWarning("Animation state not found!");
                return; 
            }
            var stateInfo = animator.GetCurrentAnimatorStateInfo(layerIndex);
            Debug.Log(stateInfo.normalizedTime);
            SetNormalizedValue(stateInfo.normalizedTime);
        }

        private void SetNormalizedValue(float value)
        {
            // Keeps only the fractional part so looping time wraps, then rounds to two places:
            // 2.347 gives 0.347, then 0.35. A negative input keeps its sign under C# %.
            value = (float)Math.Round(value % 1, 2);
            txtTimelineNormalizedValue.text = value.ToString();
            timelineScroll.Set(value);
        }

        /// <summary>
        /// Linear scan for the first non-null clip with exactly this name. Returns -1 when none
        /// matches.
        /// </summary>
        private int GetClipIdx(string clipName, List<AnimationClip> clips)
        { 
            for (int i = 0; i < clips.Count; i++)
            {
                if (clips[i] && clips[i].name == clipName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Steps through the character list with wraparound. With 5 clips, +1 from index 4 gives 5
        /// and wraps to 0, and -1 from index 0 wraps to 4. If currentClip is absent, IndexOf gives
        /// -1, so +1 lands on 0 and -1 gives -2, which wraps to the last clip.
        /// </summary>
        private void IncrementClip(int increment)
        {
            int index = clipsFromCharacter.IndexOf(currentClip) + increment;
            if(index < 0)
            {
                index = clipsFromCharacter.Count - 1;
            }
            else if (index >= clipsFromCharacter.Count)
            { 
                index = 0;
            }
            SetCurrentClip(clipsFromCharacter[index]);
            uiDropDownCharacterClips.SetValue(clipsFromCharacter[index].name, false);

            // Stepping only replays when playback is already running; otherwise the new clip is
            // just selected.
            if (isPlaying)
            {
                OnPlayClip.Invoke(currentClip);
            }
        }

        /// <summary>
        /// true shows Play and hides Pause, so exactly one of the two is visible.
        /// </summary>
        private void PlayBtnState(bool state)
        {
            goBtnPlay.SetActive(state);
            goBtnPause.SetActive(!state);
        }

        #region button actions
        /// <summary>
        /// Shows the toggle for the chosen view and hides the other, then rebuilds the character
        /// dropdown from the matching delegate. Both delegates must be assigned.
        /// </summary>
        private void SetClipViewType(bool isFlat)
        {
            goBtnFlatListView.SetActive(isFlat);
            goBtnHierarchyView.SetActive(!isFlat);
            if (isFlat)
            {
                SetFlatList(OnGetClipList());
            } 
            else 
            {
                SetHierarchyList(OnGetClipHierarchy());
            }
        }

        /// <summary>
        /// Each key becomes a disabled gray header row, followed by its clips with an indented
        /// branch prefix. Null clips are logged and skipped. Clip rows keep the bare name as their
        /// key, so GetClipIdx still finds them.
        /// </summary>
        private void SetHierarchyList(Dictionary<string, List<AnimationClip>> clipsByState)
        {
            uiDropDownCharacterClips.ClearOptions();
            foreach (string state in clipsByState.Keys)
            {
                uiDropDownCharacterClips.AddNewItem(new UISettingDropdown.UISettingDropdownItemData()
                {
                    Enabled   = false,
                    Key       = state,
                    Text      = state,
                    TextColor = Color.gray
                });                
                foreach(var clip in clipsByState[state])
                {
                    if (!clip)
                    {
                        Debug.LogError("SetHierarchyList(x" + clipsByState.Count + "): Empty clip detected in " + state + ");");
                        continue;
                    }
                    uiDropDownCharacterClips.AddNewItem(new UISettingDropdown.UISettingDropdownItemData()
                    {
                        Key       = clip.name,
                        Text      = "   |- " + clip.name,
                        TextColor = Color.white
                    });
                }
            }
        }

        /// <summary>
        /// One white row per non-null clip, keyed and labelled by its name. Null entries are logged
        /// and skipped.
        /// </summary>
        private void SetFlatList(List<AnimationClip> clips)
        {
            uiDropDownCharacterClips.ClearOptions();
            foreach (AnimationClip clip in clips)
            {
                if (!clip)
                {
                    Debug.LogError("SetFlatList(x" + clips.Count + "): Empty clip detected. Check Emotion node");
                    continue;
                }
                uiDropDownCharacterClips.AddNewItem(new UISettingDropdown.UISettingDropdownItemData()
                {
                    Key        = clip.name,
                    Text      = clip.name,
                    TextColor = Color.white
                });
            }
        }

        public void BtnHierarchyListView()
        {
            SetClipViewType(false);
        }

        public void BtnFlatListView()
        {
            SetClipViewType(true);
        }

        public void BtnPrevClip()
        {
            IncrementClip(-1);
        }

        /// <summary>
        /// Clears isPlaying first so LateUpdate stops polling, then notifies the owner and shows
        /// the Play button.
        /// </summary>
        public void BtnPauseClip()
        {
            isPlaying = false;
            OnPause();
            PlayBtnState(true);
        }

        /// <summary>
        /// Resumes by handing the current clip to OnPlayClip; OnPlay is not called here.
        /// </summary>
        public void BtnPlayClip()
        {
            isPlaying = true;
            OnPlayClip(currentClip);
            PlayBtnState(false);
        }

        /// <summary>
        /// Besides stopping polling and notifying the owner, resets the timeline display to 0.
        /// </summary>
        public void BtnStopClip()
        {
            isPlaying = false;
            OnStop();
            PlayBtnState(true);
            SetNormalizedValue(0);
        }

        public void BtnNextClip()
        {
            IncrementClip(1);
        }

        /// <summary>
        /// Forwards the raw slider value without touching isPlaying. While playing, the next
        /// LateUpdate poll overwrites the displayed value.
        /// </summary>
        public void SliderTimelineSetNormalized(float value)
        {
            OnSetClipNormalizedTime(value);
        }
        #endregion button actions
    }
}
