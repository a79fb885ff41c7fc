/*
 * Controls audio for a lipsync preview. A dropdown lists the clips assigned in the inspector, and
 * the play, pause and stop buttons and the pitch and volume inputs forward their actions through
 * the public callbacks. The playback buttons stay hidden until a clip is chosen, and play does
 * nothing until one is selected. Play and pause share one slot, and PlayBtnState shows one and
 * hides the other.
 */
using System;
using VelreLin.Tool.UI;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace SolriBex.Viewer
{
    public class UILipsyncPreviewMenu : MonoBehaviour
    {
        [SerializeField] GameObject goBtnPlay;
        [SerializeField] GameObject goBtnPause;
        [SerializeField] GameObject goBtnStop;
        [SerializeField] GameObject goClipBtns;

        [SerializeField] UISettingDropdown selectClipDropDown;
        [SerializeField] UISettingItemValueInput pitchSlider;
        [SerializeField] UISettingItemValueInput volumeSlider;

        [SerializeField] List<AudioClip> clipsForTest;

        /// <summary>
        /// Index into clipsForTest of the selected clip, found by its name.
        /// </summary>
        int currentIdx;
        AudioClip currentClip;

        public Action OnPlay;
        public Action OnPause;
        public Action OnStop;
        public Action<AudioClip> OnPlayClip;

        public Action<float> OnPitchChanged;
        public Action<float> OnVolumeChanged;

        void Start()
        {
            goClipBtns.SetActive(false);

            PlayBtnState(true);

            selectClipDropDown.Enabled(true);
            pitchSlider.Enabled(true);
            volumeSlider.Enabled(true);

            pitchSlider.Init(1.0f, 0f, 2.0f, OnPitchChangesExecute);
            volumeSlider.Init(1.0f, 0f, 1f, OnVolumeChangesExecute);

            goBtnPlay.GetComponent<Button>().onClick.AddListener(OnPlayExecute);
            goBtnPause.GetComponent<Button>().onClick.AddListener(OnPauseExecute);
            goBtnStop.GetComponent<Button>().onClick.AddListener(OnStopExecute);

            // Populate Dropdown.
            selectClipDropDown.OnDropdownSelected = SelectCurrentClip;
            selectClipDropDown.Init();

            PopulateTestClipList();
            // Sends the starting volume and pitch of 1 so the player matches the inputs' defaults.
            // These calls reach only listeners that are already assigned when Start runs.
            OnVolumeChangesExecute(1);
            OnPitchChangesExecute(1);
        }

        private void PopulateTestClipList()
        {
            // Initialize dropdown.
            List<string> clipNames = new List<string>();

            foreach (AudioClip clip in clipsForTest)
            {
                clipNames.Add(clip.name);
            }

            selectClipDropDown.SetValues(clipNames.ToArray());
        }

        private void SelectCurrentClip(string value)
        {
            // The clip is found by name, so if two clips share a name the first one is selected.
            currentIdx = clipsForTest.FindIndex(x => x.name == value);
            currentClip = clipsForTest[currentIdx];

            // The first selection reveals the playback buttons, and later selections leave them as
            // they are.
            if(!goClipBtns.activeInHierarchy)
                goClipBtns.SetActive(true);
        }

        private void PlayBtnState(bool state)
        {
            goBtnPlay.SetActive(state);
            goBtnPause.SetActive(!state);
        }

        private void OnPlayExecute()
        {
            if (currentClip == null)
            {
                Debug.LogWarning("Audio Clip for Lipsync is Missing. Select from the List First!");
                return;
            }
            OnPlayClip?.Invoke(currentClip);
            PlayBtnState(false);
        }

        private void OnPauseExecute()
        {
            OnPause?.Invoke();
            PlayBtnState(true);
        }

        private void OnStopExecute()
        {
            // Stop and pause both bring back the play button; they differ only in the callback
            // they raise.
            OnStop?.Invoke();
            PlayBtnState(true);
        }

        private void OnPitchChangesExecute(float value)
        {
            OnPitchChanged?.Invoke(value);
        }

        private void OnVolumeChangesExecute(float value)
        {
            OnVolumeChanged?.Invoke(value);
        }
    }
}
