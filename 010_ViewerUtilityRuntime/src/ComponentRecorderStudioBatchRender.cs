/*
 * Renders a list of characters one at a time and leaves the building, posing and capturing to four
 * public callbacks, which must be assigned before Process because they are invoked without null
 * checks. Process resets the per-batch state, activates the GameObject and starts
 * RenderNextSequence. Each step records a start time and asks OnBuildCharacter to build the next
 * id. On success, the preset emotion and optional background colour are applied and
 * OnProcessRender runs, and its completion callback stores the elapsed time and loops back. The
 * batch ends through onComplete when the list runs out, onError when a build fails, or onUserStop
 * when Escape is held.
 */
using System;
using System.Collections.Generic;
using SolriBex.DataManagement.Data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Viewer.Utility.Runtime
{
    public class ComponentRecorderStudioBatchRender : MonoBehaviour
    {
        /// <summary>
        /// Called with a character id and success and error callbacks; the batch only moves on when
        /// one of those callbacks is invoked.
        /// </summary>
        public Action<int, Action, Action<string>> OnBuildCharacter;
        
        public Action<string, string, float> OnForceEmotion;
        
        public Action<Color> OnOverrideBackgroundColor;
        
        /// <summary>
        /// Receives the character id, the clip and a completion callback; invoking that callback
        /// stops this character's timer and starts the next one.
        /// </summary>
        public Action<int, AnimationClip, Action> OnProcessRender;
        
        private RecordStudioBatchData data;

        private int currentRenderIdx;

        private int currentCharacterIdx;
        
        private bool stoppedByUser;

        private float timeStart;
        
        /// <summary>
        /// Maps each character id to its start time while it renders, then to its elapsed seconds
        /// once OnProcessRender completes.
        /// </summary>
        private Dictionary<int, float> renderDurations;
        private float timeEnd;

        private Action<string> onComplete;

        private Action<string> onUserStop;
        
        private Action<string, string> onError;
        

        public void Init()
        {
            State(false);
        }

        public void Process(
            RecordStudioBatchData data,
            Action<string> onUserStop,
            Action<string> onComplete,
            Action<string, string> onError )
        {
            Debug.Log("Process()");

            this.data = data;

            this.onUserStop = onUserStop;
            this.onComplete = onComplete;
            this.onError = onError;

            Debug.Log(string.Join("\n- ", data.CharactersIdx));
            stoppedByUser = false;

            renderDurations = new Dictionary<int, float>();

            // Starts at -1 because RenderNextSequence increments before indexing, so the first id
            // read is at index 0.
            currentRenderIdx = -1;

            State(true);

            RenderNextSequence();
        }

        private void Update()
        {
            RenderHotkeyControl();
        }

        private void RenderHotkeyControl()
        {
            // GetKey stays true on every frame the key is held, but the first call deactivates the
            // GameObject, so Update stops and onUserStop fires once.
            if (Input.GetKey(KeyCode.Escape))
            {
                UserStopRender();
            }
        }

        private void UserStopRender()
        {
            stoppedByUser = true;
            State(false);
            onUserStop.Invoke( MakeLogReport() );
        }

        private void RenderNextSequence()
        {
            // Keeps a completion that arrives after Escape from restarting the loop.
            if (stoppedByUser)
            {
                return;
            }

            currentRenderIdx++;
            DebugLog("RenderNextSequence().currentRenderIdx = " + currentRenderIdx);
            
            // With three ids, the first three calls render indices 0 to 2, and the fourth reaches
            // 3 and completes.
            if (currentRenderIdx >= data.CharactersIdx.Length)
            {
                RenderComplete();
                return;
            }

            currentCharacterIdx = data.CharactersIdx[currentRenderIdx];

            // Ids must be unique, because Dictionary.Add throws on a repeated key.
            renderDurations.Add(currentCharacterIdx, Time.time);
            
            BuildCharacter(currentCharacterIdx);
        }
         
         
        private void BuildCharacter(int nftId)
        {
            DebugLog("BuildCharacter(" + nftId + ")");
            OnBuildCharacter(nftId, InternalOnCharacterCreateComplete, InternalOnCharacterCreateError);
        }
        
        private void InternalOnCharacterCreateComplete()
        {
            DebugLog("CharacterCreateComplete() > #" + currentCharacterIdx);

            OnForceEmotion(data.RenderPreset.EmotionName, data.RenderPreset.EmotionPhoneme, data.RenderPreset.EmotionCoef);

            if (data.RenderPreset.OverrideBackgroundColor)
            {
                OnOverrideBackgroundColor(data.RenderPreset.BackgroundColor);
            }
            
            OnProcessRender(currentCharacterIdx, data.Clip, () =>
            {
                // Replaces the stored start time with the duration, so a start of 10.0 and a
                // completion at 14.5 store 4.5.
                renderDurations[currentCharacterIdx] = Time.time - renderDurations[currentCharacterIdx];
                
                RenderNextSequence();
            });
        }
        
        private void InternalOnCharacterCreateError(string error)
        {
            onError.Invoke(error, MakeLogReport());
            State(false);
        }
        
        
        private void RenderError()
        {
            string error = "User Stopped Batch";
            DebugLog(error);
            timeEnd = Time.time;
            State(false);
            onError.Invoke(error, MakeLogReport());
        }

        private void RenderComplete()
        {
            DebugLog("RenderComplete()");
            timeEnd = Time.time;
            State(false);
            onComplete.Invoke(MakeLogReport());
        }

        /// <summary>
        /// Entries follow the dictionary's enumeration order, and a character that has not finished
        /// still shows its start time instead of a duration.
        /// </summary>
        private string MakeLogReport()
        {
            string log = "\n\n====== Global Render Report ====== \n" + timeEnd;
            log += "\nTime Start: " + timeStart;
            log += "\nTime End: " + timeEnd;

            log += "\n\n====== Render duration per Character ====== \n" + timeEnd;

            foreach (int id in renderDurations.Keys)
            {
                log += "\n# "+ id +" : " + renderDurations[id];
            }
            
            return log;
        }
        
        public void State(bool state)
        {
            // Deactivating also stops Update, so Escape is only polled while a batch is active.
            gameObject.SetActive(state);
        }

        private void DebugLog(string log)
        {
            Debug.Log("["+Time.frameCount+"] ComponentRecorderStudioBatchRender ========== "+ log + " ==========" );
        }
    }
}
