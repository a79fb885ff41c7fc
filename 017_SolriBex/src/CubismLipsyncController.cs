/*
 * Turns uLipSync analysis results into Cubism parameter values on one model. Results arrive
 * through the onLipSyncUpdate event and are queued; each call to HandleLipSyncInfoQueue applies at
 * most one of them. This happens in this component's LateUpdate and also in
 * CubismModelSyncer.LateUpdate when the syncer references this controller. A result is applied by
 * multiplying each phoneme ratio into the target values of that phoneme's mapping and summing them
 * per parameter id. The mappings come from a JSON motion-sync asset that loads once a TextAsset is
 * set, and results are dropped until then. When lipsync is off and posing is on, a single phoneme
 * and weight set by SetPhonemPhose is applied every frame.
 */
using System.Collections.Generic;
using CubismExtraLipsync;
using Live2D.Cubism.Core;
using CubismParameter = Live2D.Cubism.Core.CubismParameter;
using uLipSync;
using UnityEngine;
using UnityEngine.Events;
using Cysharp.Threading.Tasks;

public class CubismLipsyncController : MonoBehaviour
{
    [SerializeField] private bool _isLipsyncOn;
    [SerializeField] private CubismModel _cubismModel;
    [SerializeField] private uLipSync.uLipSync _uLipSync;
    [SerializeField] private TextAsset _jsonAsset;
    [SerializeField] private CubismLipsyncData _lipsyncData;
    [SerializeField] private List<LipSyncInfo> _lipSyncInfosQueue = new List<LipSyncInfo>();
    [SerializeField] private List<Mapping> _phonemMappings = new List<Mapping>();
    public List<Mapping> PhonemMappings => _phonemMappings;

    /// <summary>
    /// Per-parameter velocity used by SmoothDamp in UpdatePhonemPose; ProcessLipsyncParam reads it
    /// and stores it back unchanged.
    /// </summary>
    private Dictionary<string, float> _paramVelocities = new Dictionary<string, float>(); // Track velocity for each param

    private float _timer;

    /// <summary>
    /// Used two ways: as the t argument of Mathf.Lerp, which is clamped to 0..1, so 5.0 makes
    /// queued results jump straight to their target; and as the smooth time in seconds for
    /// SmoothDamp while posing.
    /// </summary>
    [SerializeField] private float smoothingSpeed = 5.0f; // Adjust this for smoother/faster transitions
    /// <summary>
    /// Last value written per parameter id, shared by both write paths, so switching between
    /// lipsync and posing continues from whatever value was written last.
    /// </summary>
    private Dictionary<string, float> currentParamValues = new Dictionary<string, float>(); // Store current parameter values for smoothing

    /// <summary>
    /// With _useTimeUpdate on, the time that must build up before a result is queued; 0.1667
    /// seconds allows about six results per second.
    /// </summary>
    [SerializeField] private float _updatePerSecond = 0.1667f;
    [SerializeField] private bool _isPosing;
    [SerializeField] private bool _useTimeUpdate;
    private string _posePhonemChar;
    private float _posePhonemValue;
    private Dictionary<string, string> _cachedKeys;
    /// <summary>
    /// Mapping ids in JSON order; ProcessLipsyncParam walks this list, so phonemes missing from it
    /// are ignored even if uLipSync reports them.
    /// </summary>
    private List<string> _predefinedPhonemeKeys;

    public bool IsLipsyncOn
    {
        get => _isLipsyncOn;
        set => _isLipsyncOn = value;
    }

    public bool IsPosing
    {
        get => _isPosing;
        set => _isPosing = value;
    }

    public void SetMotionSyncData(TextAsset text)
    {
        _jsonAsset = text;
    }

    public void SetModel(CubismModel model)
    {
        _cubismModel = model;
    }

    public uLipSync.uLipSync Ulipsync => _uLipSync;
    
    /// <summary>
    /// Set only after the mappings and key list are built; both the event handler and the queue
    /// processor check it before touching them.
    /// </summary>
    private bool wasInit;

    /// <summary>
    /// Subscribes in Awake and again in OnEnable, and unsubscribes in OnDisable, so re-enabling the
    /// component subscribes again.
    /// </summary>
    private void Awake()
    {
        // Falls back to the first uLipSync found in the scene; if there is none, no results are
        // ever received.
        if (_uLipSync == null)
        {
            _uLipSync = FindAnyObjectByType<uLipSync.uLipSync>();
        }

        if (_uLipSync != null)
        {
            _uLipSync.onLipSyncUpdate.AddListener(HandleLipsyncUpdated);
        }

        // Not awaited: it waits until a motion-sync asset is set, and until then results are not
        // queued.
        InitiatePhonemMappings();
    }

    /// <summary>
    /// OnEnable also runs right after Awake, so removing first keeps the Awake subscription from
    /// being registered twice.
    /// </summary>
    private void OnEnable()
    {
        if (_uLipSync != null)
        {
            _uLipSync.onLipSyncUpdate.RemoveListener(HandleLipsyncUpdated);
            _uLipSync.onLipSyncUpdate.AddListener(HandleLipsyncUpdated);
        }
    }

    private void OnDisable()
    {
        if (_uLipSync != null)
        {
            _uLipSync.onLipSyncUpdate.RemoveListener(HandleLipsyncUpdated);
        }
    }

    private void LateUpdate()
    {
        HandleLipSyncInfoQueue();
    }

    /// <summary>
    /// Duplicate ids collapse into one dictionary entry but stay repeated in the list, so a
    /// repeated phoneme would be summed more than once per result.
    /// </summary>
    private void InitializeCache(List<string> phonemeKeys)
    {
        _cachedKeys = new Dictionary<string, string>(phonemeKeys.Count);
        _predefinedPhonemeKeys = new List<string>(phonemeKeys.Count);
        foreach (var key in phonemeKeys)
        {
            _cachedKeys[key] = key;
            _predefinedPhonemeKeys.Add(key);
        }
    }

    /// <summary>
    /// Polls every frame until a TextAsset is assigned, then reads only the first Settings entry;
    /// an asset with an empty Settings list throws here and wasInit stays false.
    /// </summary>
    private async UniTask InitiatePhonemMappings()
    {
        await new WaitUntil(() => _jsonAsset != null);
        _lipsyncData = JsonUtility.FromJson<CubismLipsyncData>(_jsonAsset.text);
        _phonemMappings = _lipsyncData.Settings[0].Mappings;

        var phonemeKeys = new List<string>();
        foreach (var mapping in _phonemMappings)
        {
            phonemeKeys.Add(mapping.Id);
            Debug.LogWarning(mapping.Id);
        }

        InitializeCache(phonemeKeys);

        wasInit = true;
    }

    /// <summary>
    /// The timer only advances when an event arrives, not once per frame. At about 0.0167 s per
    /// call it reaches 0.1667 after ten calls, so one result is queued and the nine before it are
    /// dropped; resetting to 0 discards any overshoot.
    /// </summary>
    public void HandleLipsyncUpdated(LipSyncInfo lipSyncInfo)
    {
        if (!_isLipsyncOn || !wasInit)
            return;

        if(_useTimeUpdate == true)
        {
            _timer += Time.deltaTime;
            if(_timer >= _updatePerSecond)
            {
                _lipSyncInfosQueue.Add(lipSyncInfo);
                _timer = 0;
            }
        }
        else
            _lipSyncInfosQueue.Add(lipSyncInfo);
    }

    /// <summary>
    /// Takes one item per call from the front of the queue; if events arrive faster than this runs,
    /// the queue grows and the mouth falls further behind the audio.
    /// </summary>
    public void HandleLipSyncInfoQueue()
    {
        if (_isLipsyncOn)
        {
            if (_lipSyncInfosQueue.Count <= 0)
                return;

            if (wasInit == true)
            {
                // Assuming the first item in the queue is the next to process
                ProcessLipsyncParam(_lipSyncInfosQueue[0]);
                _lipSyncInfosQueue.RemoveAt(0); // Remove the processed item from the queue
            }
        }
        else if (_isPosing == true)
        {
            UpdatePhonemPose(_posePhonemChar, _posePhonemValue);
        }
    }

    /// <summary>
    /// Reused between calls to avoid allocating a dictionary for every result; it is cleared at the
    /// start of each call.
    /// </summary>
    private Dictionary<string, float> _targetParamDict = new Dictionary<string, float>();

    private void ProcessLipsyncParam(LipSyncInfo lipSyncInfo)
    {
        if (_phonemMappings == null)
        {
            return;
        }

        _targetParamDict.Clear();

        // Process each phoneme
        for (int j = 0; j < _predefinedPhonemeKeys.Count; j++)
        {
            string phoneme = _predefinedPhonemeKeys[j];
            if (lipSyncInfo.phonemeRatios.TryGetValue(phoneme, out float ratio))
            {
                Mapping matchingMapping = null;
                // Linear search that stops at the first match, so if two mappings share an id only
                // the first one is used.
                for (int i = 0; i < _phonemMappings.Count; i++)
                {
                    if (_phonemMappings[i].Id == phoneme)
                    {
                        matchingMapping = _phonemMappings[i];
                        break;
                    }
                }

                if (matchingMapping != null)
                {
                    // Process targets
                    Target target;
                    string id;
                    for (int k = 0; k < matchingMapping.Targets.Count; k++)
                    {
                        target = matchingMapping.Targets[k];
                        id = target.Id;
                        if (!_targetParamDict.ContainsKey(id))
                        {
                            _targetParamDict[id] = 0;
                        }

                        _targetParamDict[id] += target.Value * ratio;
                    }
                }
            }
        }

        // Apply accumulated values
        foreach (var kvp in _targetParamDict)
        {
            string id = kvp.Key;
            float targetValue = kvp.Value;

            float currentValue;
            // A parameter seen for the first time starts at its target value, so it gets no
            // transition on first use.
            currentValue = currentParamValues.TryGetValue(id, out currentValue) ? currentValue : targetValue;
            float velocity;
            velocity = _paramVelocities.TryGetValue(id, out velocity) ? velocity : 0.0f;

            // With smoothingSpeed at 1 or above, the clamped Lerp returns targetValue exactly;
            // only values below 1 smooth the change over successive results.
            currentValue = Mathf.Lerp(currentValue, targetValue, smoothingSpeed);

            _paramVelocities[id] = velocity;
            currentParamValues[id] = currentValue;

            // Ids that the model does not have are skipped; _cubismModel must already be set, or
            // this line throws.
            CubismParameter paramPrefab = _cubismModel.Parameters.FindById(id);
            if (paramPrefab != null)
            {
                paramPrefab.Value = currentValue;
            }
        }
    }

    /// <summary>
    /// Only stores the pose; HandleLipSyncInfoQueue applies it each frame while lipsync is off and
    /// _isPosing is true.
    /// </summary>
    public void SetPhonemPhose(string phonem, float value)
    {
        _posePhonemChar = phonem;
        _posePhonemValue = value;
    }

    private void UpdatePhonemPose(string phonem, float value)
    {
        // Unknown phoneme ids, including the null set before any pose is given, match no mapping
        // and leave the model unchanged.
        Mapping mapping = _phonemMappings.Find((map => map.Id == phonem));
        if (mapping == null)
        {
            return;
        }

        var targetParamDict = new Dictionary<string, float>();

        foreach (Target target in mapping.Targets)
        {
            if (!targetParamDict.ContainsKey(target.Id))
            {
                targetParamDict.Add(target.Id, 0.0f);
            }
            targetParamDict[target.Id] += target.Value * value;
        }

        foreach (string id in targetParamDict.Keys)
        {
            float targetValue = targetParamDict[id];

            // Retrieve or initialize the current value for smoothing
            float currentValue;
            if (!currentParamValues.TryGetValue(id, out currentValue))
            {
                currentValue = targetValue;
                currentParamValues[id] = currentValue;
            }

            // Retrieve or initialize the velocity
            if (!_paramVelocities.ContainsKey(id))
            {
                _paramVelocities[id] = 0.0f;
            }

            float velocity = _paramVelocities[id];

            // Smoothly dampen from the current value to the target value
            currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref velocity, smoothingSpeed);

            // Save the updated values
            _paramVelocities[id] = velocity;
            currentParamValues[id] = currentValue;

            CubismParameter paramPrefab = _cubismModel.Parameters.FindById(id);

            if (paramPrefab != null)
            {
                paramPrefab.Value = currentValue;
            }
        }
    }
}
