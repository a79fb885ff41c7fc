using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Diagnostics;
using UnityEngine.UI;
using SolriBex.DataManagement.Data;
using Viewer.Utility.Runtime;
using SolriBex.DataManagement.Enum;

namespace SolriBex.Viewer.Manager
{
    /// <summary>
    /// Builds and owns the single and batch recorder objects, and maps collections, preset names
    /// and clip names to preset files and output folders. Batch sequences are also rendered through
    /// the single recorder.
    /// </summary>
    public class RecordStudioManager : MonoBehaviour
    {
        // Represents the local directory path used to store rendered output of the RecordStudio.
        private const string LOCAL_DIRECTORY = "Local/RecordStudio/";

        // Action delegate for building or triggering character construction.
        public Action<int, Action, Action<string>> OnBuildCharacter;

        // Action delegate for forcing a specific emotion or blend shape value on a character.
        public Action<string, string, float> OnForceEmotion;

        // Action delegate for playing a specific animation clip on a character.
        public Action<AnimationClip, float> OnPlayCharacterClipAtTime;

        // Action delegate for overriding the background color in the rendering.
        public Action<Color> OnOverrideBackgroundColor;

        // Action delegate for forcing the UI to be visible or updated during rendering.
        public Action OnForceUIForRendering;

        // GameObject to hold all RecordStudio related components.
        private GameObject goRoot; 

        // Component for recording a single video render sequence.
        private ComponentRecorderStudioSingleRender singleRenderRecorder;

        // Component for batch processing multiple render sequences.
        private ComponentRecorderStudioBatchRender batchRenderRecorder;

        // Stores the path to the last output folder used for a batch render, for easy access.
        private string lastRenderBatchFolder;

        #region Init
        /// <summary>
        /// The On... delegate fields are copied into the recorders at this moment. Assigning
        /// OnPlayCharacterClipAtTime, OnBuildCharacter, OnForceEmotion or OnOverrideBackgroundColor
        /// after Init therefore never reaches the recorders. Both recorders start switched off.
        /// </summary>
        public void Init()
        {
            // Create the root GameObject for the RecordStudio components.
            goRoot = new GameObject("Recorder Studio");
            // Create and initialize the single render recorder component.
            singleRenderRecorder = new GameObject("Single Render").AddComponent<ComponentRecorderStudioSingleRender>();
            // Assign the OnPlayCharacterClipAtTime action to the single render recorder.
            singleRenderRecorder.OnPlayClipAtTime = OnPlayCharacterClipAtTime;
            // Set the parent transform for the single render recorder.
            singleRenderRecorder.transform.parent = goRoot.transform;
            // Call the initialization method of the single render recorder.
            singleRenderRecorder.Init();
            // Initially disable the single render recorder component.
            singleRenderRecorder.State(false);

            // Create and initialize the batch render recorder component.
            batchRenderRecorder = new GameObject("Batch Render").AddComponent<ComponentRecorderStudioBatchRender>();
            // Set the parent transform for the batch render recorder.
            batchRenderRecorder.transform.parent = goRoot.transform;
            // Assign the OnBuildCharacter action to the batch render recorder.
            batchRenderRecorder.OnBuildCharacter = OnBuildCharacter;
            // Assign the OnForceEmotion action to the batch render recorder.
            batchRenderRecorder.OnForceEmotion = OnForceEmotion;
            // Assign the OnOverrideBackgroundColor action to the batch render recorder.
            batchRenderRecorder.OnOverrideBackgroundColor = OnOverrideBackgroundColor;
            // Assign a method to process a single batch sequence when triggered by the batch recorder.
            batchRenderRecorder.OnProcessRender = ProcessSingleBatchSequence;
            // Call the initialization method of the batch render recorder.
            batchRenderRecorder.Init();
            // Initially disable the batch render recorder component.
            batchRenderRecorder.State(false);
        }
        #endregion

        #region SetRenderGateTransform
        /// <summary>
        /// Only the single recorder takes the gate, which covers batch renders too, since each
        /// batch sequence records through it.
        /// </summary>
        public void SetRenderGateTransform(RectTransform renderGate)
        {
            singleRenderRecorder.SetRenderGate(renderGate);
        }
        #endregion

        #region PresetExists
        public bool PresetExists(NFTGroup collection, string presetName)
        {
            // The collection prefix is added before matching, so "Idle" and "C_Idle" both find the
            // file "C_Idle.txt" for collection C.
            presetName = PresetName(collection, presetName);
            var presets = GetPresetList(collection);

            // A missing preset folder gives false here rather than an exception.
            return presets != null && presets.Contains(presetName);
        }  
        #endregion

        #region SavePreset
        public RecordStudioData SavePreset(NFTGroup collection, RecordStudioData data)
        {
            return null;
        }
        #endregion

        #region OpenSingleRenderOutputFolder
        public void OpenSingleRenderOutputFolder(string presetName, Action<string> onError)
        {
        
        }
        #endregion

        #region SelectPresetFileInProject
        public void SelectPresetFileInProject(NFTGroup collection, string presetName, Action<string> onError)
        {
       
        }
        #endregion

        #region LoadPreset
        public RecordStudioData LoadPreset(NFTGroup collection, string presetName)
        {
            string path = AbsolutePath(collection);

            // No prefix is added here, so callers pass the full stored name as returned by
            // GetPresetList or PresetName.
            string file = path + presetName + ".txt";

            // A missing file is logged and yields null instead of throwing.
            if (!File.Exists(file))
            {
                UnityEngine.Debug.LogError("RecordStudioManager.LoadSettings(" + collection.ToString() + ", " + presetName + "): file no found: " + file + ";");
                return null;
            }

            var preset = RecordStudioData.Deserialize(File.ReadAllText(file));
            // The name is taken from the file name, so the loaded preset always matches the file
            // it was read from.
            if (preset != null)
                preset.PresetName = presetName;
            return preset;
        }
        #endregion

        #region GetPresetList
        public List<string> GetPresetList(NFTGroup collection)
        {
            var path = AbsolutePath(collection);

            // Returns null, not an empty list, when the folder is absent; callers must test for
            // null as PresetExists does.
            if (!Directory.Exists(path))
            {
                UnityEngine.Debug.LogWarning("RecordStudioManager.GetPresetList(" + collection.ToString() + ")");
                return null;
            }

            List<string> settings = new List<string>();
            var files = Directory.GetFiles(path, "*.txt");

            foreach (var file in files)
            {
                // Strips the extension, e.g. "C_Idle.txt" gives "C_Idle".
                settings.Add(Path.GetFileName(file).Replace(".txt", ""));
            }

            return settings;
        }
        #endregion

        #region ProcessSingleRender
        public void ProcessSingleRender(Camera cameraRender, RecordStudioData data, AnimationClip clip, Action onComplete, Action<float, Texture> onProgress, Action<string> onError)
        {
            UnityEngine.Debug.Log("RecordSequence(" + data.PresetName + ")");
            // Invoked without a null check, so OnForceUIForRendering must be assigned before any
            // render.
            OnForceUIForRendering();
            var folder = SingleRenderVideoOutputDirectory(data.PresetName);
            // Earlier output for the same preset is deleted recursively, so each run starts from
            // an empty folder.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);

            // Whatever output folder the preset held is replaced by the computed local path.
            data.OutputFolder = SingleRenderVideoOutputDirectory(data.PresetName);

            SetSingleRenderSetting(cameraRender, data);
            // The output file is named after data.ClipName, not clip.name.
            singleRenderRecorder.ProcessRecording(clip, VideoOutputFileBaseName(data.ClipName), onComplete, onProgress, onError);
        }
        private void SetSingleRenderSetting(Camera cameraRender, RecordStudioData data)
        {
            singleRenderRecorder.SetCameraRender(cameraRender);
            singleRenderRecorder.SetFPS(data.FrameRate);
            singleRenderRecorder.SetOutputDimension(data.VideoDimension);
            singleRenderRecorder.SetOutputFolder(data.OutputFolder);
            singleRenderRecorder.SetFileExtension(data.OutputFileFormat);
        }
        #endregion

        #region OpenBatchRenderOutputFolder
        public void OpenBatchRenderOutputFolder(NFTGroup collection, string presetName, Action<string> onError)
        {
        
        }
        public void OpenBatchRenderOutputFolderRoot(NFTGroup collection, Action<string> onError)
        {
        
        }
        #endregion

        #region BatchRender
        public void BatchRender(Camera cameraRender, NFTGroup collection, RecordStudioBatchData batchData, Action onComplete, Action<string> onError)
        {
            // Camera, frame rate, size and format come from the batch's preset and stay fixed for
            // the whole batch; only the output folder changes per NFT.
            SetSingleRenderSetting(cameraRender, batchData.RenderPreset);
            // Kept so ProcessSingleBatchSequence, called back by the batch recorder, can build
            // per-NFT folders under it.
            lastRenderBatchFolder = BatchRenderVideoOutputDirectory(collection, batchData.RenderPresetName);
            batchRenderRecorder.Process(
                batchData,
                onUserStop: (log) =>
                {
                    // The log is written on cancel, completion and error alike, always before the
                    // caller's callback runs.
                    WriteBatchRenderLogToLocal(collection, batchData.RenderPresetName, log);
                    onError("User Cancelled the Batch render. \n\nProcess aborted.");
                },
                onComplete: (log) =>
                {
                    WriteBatchRenderLogToLocal(collection, batchData.RenderPresetName, log);
                    onComplete();
                },
                onError: (error, log) =>
                {
                    WriteBatchRenderLogToLocal(collection, batchData.RenderPresetName, log);
                    onError(error);
                }
            );
        }

        private void WriteBatchRenderLogToLocal(NFTGroup collection, string presetName, string log)
        {
            // For collection C and preset P the log lands at
            // ".../Local/RecordStudio/C/P/P-log.txt".
            File.WriteAllText(BatchRenderVideoOutputDirectory(collection, presetName) + BatchRenderLogFile(presetName), log);
        }

        private void ProcessSingleBatchSequence(int nftIdx, AnimationClip clip, Action onComplete)
        {
            OnForceUIForRendering();
            // Each NFT gets its own subfolder named by index, e.g. index 12 under preset P writes
            // to ".../C/P/12/".
            singleRenderRecorder.SetOutputFolder(lastRenderBatchFolder + nftIdx.ToString() + "/");
            singleRenderRecorder.ProcessRecording(clip, VideoOutputFileBaseName(clip.name), onComplete, null, null);
        }
        #endregion

        #region Paths
        private string BatchRenderVideoOutputDirectory(NFTGroup collection)
        {
            // Application.dataPath ends in "/Assets", so this swaps it for a sibling folder, e.g.
            // ".../Proj/Assets" becomes ".../Proj/Local/RecordStudio/C/".
            string path = Application.dataPath.Replace("/Assets", "/" + LOCAL_DIRECTORY + collection.ToString() + "/");
            return path;
        }

        private string BatchRenderVideoOutputDirectory(NFTGroup collection, string presetName)
        {
            // The trailing slash lets file names and index folders be appended directly.
            return BatchRenderVideoOutputDirectory(collection) + presetName + "/";
        }
        private string BatchRenderLogFile(string presetName)
        {
            return presetName + "-log.txt";
        }
        private string RelativePath(NFTGroup collection)
        {

            return "Assets/" + AssetManager.CollectionRecordStudioPresetFolder(collection, true);
        }
        private string RelativePresetPath(NFTGroup collection, string presetName)
        {
            return RelativePath(collection) + presetName + ".txt";
        }
        private string AbsolutePath(NFTGroup collection)
        {
            // LoadPreset appends the file name straight onto this string, so the folder returned
            // here is expected to end with a separator.
            return Application.dataPath + "/" + AssetManager.CollectionRecordStudioPresetFolder(collection, true);
        }

        public string PresetName(NFTGroup collection, string baseName)
        {
            var collectionName = collection.ToString();
            var collectionPrefix = collectionName + "_";
            // The prefix is added only when it appears nowhere in the name: for collection C,
            // "Idle" becomes "C_Idle" and "C_Idle" stays as is.
            if (!baseName.Contains(collectionPrefix))
            {
                baseName = collectionPrefix + baseName;
            }
            return baseName;
        }

        private string SingleRenderVideoOutputDirectory(string presetName)
        {
            // Single renders are keyed by preset only, not by collection:
            // ".../Proj/Local/RecordStudio/P/".
            string path = Application.dataPath.Replace("/Assets", "/" + LOCAL_DIRECTORY + presetName + "/");
            return path;
        }
        private string VideoOutputFileBaseName(string clipName)
        {
            return clipName;
        }
        #endregion

        #region Helper
        private void OpenInExplorer(string path, Action<string> onError)
        {
            string explorerPath = path.Replace(@"/", @"\");   // explorer doesn't like front slashes
            if (Directory.Exists(path))
            {
                UnityEngine.Debug.Log(path);
                // "/select," opens Explorer with the item highlighted rather than opening inside
                // it.
                Process.Start("explorer.exe", "/select,\"" + explorerPath + "\"");
            }
            else
            {
                string error = "Path does not exist: " + path;
                UnityEngine.Debug.LogError(error);
                // onError is called without a null check, so callers must supply one.
                onError(error);
            }
        }
        #endregion
    }
}
