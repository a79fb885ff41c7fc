/*
 * Keeps the avatar list fetched from the studio API and the one avatar picked from it, and reports
 * each change through public Action fields. A list must be fetched before any selection, because
 * selecting indexes into the stored response. Selecting saves the avatar's ByteId in PlayerPrefs
 * and cancels any running trial countdown. The trial countdown gets its length in seconds from the
 * API and raises OnAvatarDeselected when that time has elapsed. Background updates go to the API
 * for the selected avatar, with the type set to "image" or "color".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using MEC;
using UnityEngine;

namespace SolriBex.Studio
{
    /// <summary>
    /// Manages avatar listing, selection, and metadata display
    /// </summary>
    public class AvatarSelectionManager : MonoBehaviour
    {
        // Avatar data
        private BytesDataResponse currentBytesData;
        private Build selectedAvatar         = null;
        
        public Build SelectedAvatar => selectedAvatar;
        
        /// <summary>
        /// Returns an empty string, not null, when nothing is selected.
        /// </summary>
        public string SelectedSymbol => selectedAvatar != null ? selectedAvatar.ByteData.OriginalTokenSymbol : "";
        
        // Events
        public Action<BytesDataResponse> OnAvatarListRefreshed;
        public Action<int, Build>        OnAvatarSelected;
        public Action                    OnAvatarDeselected;
        public Action                    OnAvatarBackgroundUpdated;
        
        /// <summary>The countdown of the selected trial avatar; a new pick, a new countdown or a logout ends it.</summary>
        private CoroutineHandle trialCountdown;

        const string ImageDef = "image";
        const string ColorDef = "color";

        /// <summary>
        /// Refreshes the avatar list from the API
        /// </summary>
        public async UniTask RefreshAvatarList()
        {
            var result = await FetchAvatarListAsync();
            // FetchAvatarListAsync has already raised OnAvatarListRefreshed.
            if (result != null)
            {
                // A failed fetch returns null, so the previous list stays in place.
                currentBytesData = result;
            }
        }

        /// <summary>
        /// Fetches all avatars
        /// </summary>
        public async UniTask<BytesDataResponse> FetchAvatarListAsync()
        {
            var bytesDataResponse = await StudioAPI.GetBytesData();
            var response          = bytesDataResponse.Item1;
            var ok                = bytesDataResponse.Item2;
            
            // On failure the stored list is kept and OnAvatarListRefreshed is not raised.
            if (!DesktopAppUtils.IsResultOK(ok))
            {
                Debug.LogError($"[AvatarSelectionManager] Failed to fetch avatar list. Error: {response}");
                return null;
            }
            
            currentBytesData = response;
            OnAvatarListRefreshed?.Invoke(response);
            
            Debug.Log("[AvatarSelectionManager] Avatar list fetched successfully.");
            return response;
        }

        /// <summary>
        /// Selects an avatar by its index and fetches its metadata
        /// </summary>
        public bool SelectAvatar(int index)
        {
            if (currentBytesData == null) 
            {
                Debug.LogError("[AvatarSelectionManager] Avatar list is empty.");
                return false;
            }
            
            // Bytes.Count bounds the index: with 3 avatars, only 0, 1 and 2 pass.
            if (index < 0 || index >= currentBytesData.Bytes.Count)
            {
                Debug.LogError("[AvatarSelectionManager] Invalid index.");
                return false;
            }
            
            // Store the selected avatar
            selectedAvatar  = currentBytesData.Bytes[index];
            // A new pick ends the previous avatar's trial, so that countdown can no longer raise
            // OnAvatarDeselected.
            StopTrialCountdown();
            
            Debug.Log($"[AvatarSelectionManager] Selected avatar => {selectedAvatar}");
            
            // Save writes the last pick to disk at once, so it survives a restart.
            PlayerPrefs.SetInt("RecentByteId", selectedAvatar.ByteData.ByteId);
            PlayerPrefs.Save();
            
            OnAvatarSelected?.Invoke(index, selectedAvatar);
            return true;
        }
        
        /// <summary>
        /// Selects an avatar by its ByteId
        /// </summary>
        public bool SelectAvatarByByteId(int byteId)
        {
            // The matching build is turned back into an index so that both selection paths share
            // the same checks, persistence and event. With duplicate ByteIds, the first match
            // wins.
            if (currentBytesData != null && currentBytesData.Bytes.Any(build => build.ByteData.ByteId == byteId))
            {
                var bytes          = currentBytesData.Bytes.First(x => x.ByteData.ByteId == byteId);
                return SelectAvatar(currentBytesData.Bytes.IndexOf(bytes));
            }
            
            return false;
        }
        
        //Countdown then deselect
        //******************************
        
        public async void StartTrialCountdown()
        {
            // Captured before the await so the check after the response can compare it with the
            // current selection.
            var trial              = selectedAvatar;
            var bytesTrialResponse = await StudioAPI.GetBytesTrial();
            var countdown          = bytesTrialResponse.Item1;
            var ok                 = bytesTrialResponse.Item2;
            
            // A failed request leaves any running countdown untouched.
            if (!DesktopAppUtils.IsResultOK(ok))
            {
                Debug.LogError($"[AvatarSelectionManager] Failed to start trial countdown. Error: {countdown}");
                return;
            }
            
            Debug.Log("Trial countdown >> " + countdown.TrialCountdown);
            // Another avatar picked while the trial was asked for has no trial countdown.
            if (trial != selectedAvatar) return;
            StartTrialCountdown(countdown.TrialCountdown);
        }

        public void StartTrialCountdown(int seconds)
        {
            // RealtimeUpdate keeps counting while Time.timeScale is zero. A call ends the countdown
            // that an earlier call started.
            StopTrialCountdown();
            trialCountdown = Timing.RunCoroutine(TrialCountdown(seconds), Segment.RealtimeUpdate);
        }

        public void StopTrialCountdown() => Timing.KillCoroutines(trialCountdown);

        /// <summary>
        /// Waits the whole number of seconds, then raises OnAvatarDeselected once. It does not
        /// clear selectedAvatar itself, so the selection stays until a listener acts.
        /// </summary>
        IEnumerator<float> TrialCountdown(int seconds)
        {
            yield return Timing.WaitForSeconds(seconds);
            OnAvatarDeselected?.Invoke();
        }
        
        
        // Background handling
        //***************************

        public async UniTask UpdateBackground(string background, string backgroundType)
        {
            // Without a selection there is nothing to send, and no event fires.
            if(selectedAvatar == null) return;
            
            var backgroundRequest = new BuildBackgroundRequest
            {
                Background       = background,
                BackgroundType   = backgroundType
            };
            
            // The build is addressed by both the ByteId and the ByteSymbol of the selected avatar.
            var updateBuildResponseRes = await StudioAPI.UpdateBuild(selectedAvatar.ByteData.ByteId, selectedAvatar.ByteData.ByteSymbol, backgroundRequest);
            var backgroundResponse     = updateBuildResponseRes.Item1;
            var ok                     = updateBuildResponseRes.Item2;
            
            if (!DesktopAppUtils.IsResultOK(ok))
            {
                Debug.LogError($"[AvatarSelectionManager] Failed to update avatar background. Error: {backgroundResponse}");
                return;
            }
            
            // Raised only after the API accepts the change; no local state is changed here.
            OnAvatarBackgroundUpdated?.Invoke();
        }

        /// <summary>
        /// This method and UpdateBackgroundColor below only fix the type string passed to
        /// UpdateBackground.
        /// </summary>
        public async UniTask UpdateBackgroundImage(string background)
        {
            await UpdateBackground(background, ImageDef);
        }
        
        public async UniTask UpdateBackgroundColor(string background)
        {
            await UpdateBackground(background, ColorDef);
        }
        
        //Debug Only
        //*********************************

        async void DebugRefreshAvatarList()
        {
            await RefreshAvatarList();
        }

        void DebugSelectAvatar(int index)
        {
            SelectAvatar(index);
        }
    }
}
