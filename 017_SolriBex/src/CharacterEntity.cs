/*
 * Acts as the hub of a spawned character, holding its animation, audio, lipsync, dressing,
 * blendshape and direction components and steering cameras and talking state through them. Awake
 * detaches the top-level virtual cameras and the showcase camera from the hierarchy, so OnDestroy
 * has to destroy them explicitly. Start subscribes CharacterBlendshape to emotion changes from
 * NewBodyController. Talking mode and resets are forwarded to CharacterBlink and
 * CharacterBlendshape, and the targeted-camera methods retarget or rebuild a follow camera around
 * a head-level anchor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Animancer;
using Cinemachine;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using MEC;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Audio;
using uLipSync;
using UnityEngine.SceneManagement;
using VelreLin.Extension;

public class CharacterEntity : MonoBehaviour
{
    public AnimancerComponent animancer;

    public AudioSource audioSource;
    public NewBodyController BodyControl;
    public uLipSync.uLipSync uLipSync;
    public MagicaDresser dresser;
    public CharacterBlendshape characterBlendshape;
    public CharacterDirection characterDirection;
    public CameraShowcaseManager targetedCamera;
    public AudioClip NoResultClip { get; set; }
    public static Action OnReadyChat;

    CharacterBlink blinker;
    IcharacterController icharacter;
    bool inited;
    bool talkingMode;

    /// <summary>
    /// Taken from the audio source's output mixer group in Init, and pitch correction is skipped
    /// while it is null.
    /// </summary>
    AudioMixer _targetAudioMixer;
    List<GameObject> availableCams;
    public bool SkipEntrance { get; set; }
    NewEmotion startEmotion;

    #region Unity
    private void Awake()
    {
        Init();
    }
    void Start()
    {
        var targetRenderer = GetComponentsInChildren<Renderer>().ToList();
        SetupMaterial(targetRenderer);
        if (BodyControl == null)
        {
            Debug.LogError($"{gameObject.name} : BodyControl is null. Process stopped.");
            return;
        }
        if (characterBlendshape == null)
        {
            Debug.LogError($"{gameObject.name} : characterBlendshape is null. Process stopped.");
            return;
        }
        // From here on, each emotion change on the body controller drives the face blendshapes.
        BodyControl.OnChangeEmotion += characterBlendshape.SetBlendshape;

        characterBlendshape.InitiateRuntimeBlendshape();
        characterBlendshape.SetBlendshape(startEmotion);
    }

    private void OnDestroy()
    {
        // Init unparented these cameras, so they would outlive this object unless destroyed here.
        for (int i = availableCams.Count - 1; i >= 0; i--)
        {
            Destroy(availableCams[i].gameObject);
        }
        if (targetedCamera)
        {
            Destroy(targetedCamera.gameObject);
        }
        if (BodyControl == null)
        {
            Debug.LogError($"{gameObject.name} : BodyControl is null. Process stopped.");
            return;
        }
        // Assigning null drops every subscriber, not only the one added in Start.
        BodyControl.OnChangeEmotion = null;
    }
    #endregion

    #region Init Utilities
    /// <summary>
    /// Guarded so that Awake and SetCameraTarget can both call it, and only the first call does the
    /// work.
    /// </summary>
    void Init()
    {
        if (inited)
        {
            return;
        }
        inited = true;
        // Collects virtual cameras that have no parent camera, inactive ones included.
        availableCams = GetComponentsInChildren<CinemachineVirtualCamera>(true)
            .Where(c => c.ParentCamera == null)
            .Select(c => c.gameObject)
            .ToList();
        foreach (GameObject i in availableCams)
        {
            i.SetActive(false);
            if (i)
            {
                // Unparenting keeps the cameras from moving with the character, and they stay
                // inactive until SetCamera picks one.
                i.transform.parent = null;
            }
        }
        if (targetedCamera == null)
        {
            targetedCamera = GetComponentInChildren<CameraShowcaseManager>();
        }
        if (targetedCamera)
        {
            targetedCamera.transform.parent = null;
        }
        blinker = GetComponent<CharacterBlink>();

        if (audioSource != null)
        {
            if (audioSource.outputAudioMixerGroup)
            {
                _targetAudioMixer = audioSource.outputAudioMixerGroup.audioMixer;
            }
        }

        AdjustAudioSpeed(0);
    }

    IEnumerator<float> DelayAndAct(float delay, Action Do)
    {
        yield return Timing.WaitForSeconds(delay);
        Do?.Invoke();
    }

    #endregion
    void SetupMaterial(List<Renderer> renderers)
    {
    }

    void CreateNewTargetedCamera(TargetedCameraData data)
    {
        #region Create Target Anchor

        GameObject targetCamReceiver = new GameObject("HeadLevel");
        targetCamReceiver.transform.parent = transform;
        targetCamReceiver.transform.localPosition = new(0, data.YHeadOffset, 0);
        #endregion
        #region Create Showcase Camera
        // Takes the name part before the first underscore in upper case, so robot_01 yields
        // "Showcase Camera ROBOT".
        string nameOnly = gameObject.name.Split('_')[0].ToUpper();
        GameObject camShowcaseParent = new GameObject("Showcase Camera " + nameOnly);
        camShowcaseParent.AddComponent<CinemachineFreeLook>();
        camShowcaseParent.AddComponent<CinemachineCameraOffset>();
        targetedCamera = camShowcaseParent.AddComponent<TargetedCamera>();
        targetedCamera.AssignTargetTransform(targetCamReceiver.transform);
        targetedCamera.AssignTargetedCameraData(data);

        #endregion
    }

    /// <summary>
    /// Raises pitch by speedIncrease and sets the mixer's PitchShift to the inverse, so their
    /// product stays 1. For example, 0.25 gives pitch 1.25 and PitchShift 0.8, and Init's call with
    /// 0 sets both to 1.
    /// </summary>
    public void AdjustAudioSpeed(float speedIncrease)
    {
        if (audioSource != null && _targetAudioMixer != null)
        {
            audioSource.pitch = 1;
            audioSource.pitch += speedIncrease;

            _targetAudioMixer.SetFloat("PitchShift", (1 / (1 + speedIncrease)));
        }
    }

    public void SetCamera(int index)
    {
        // An index the OutOfIndex check rejects leaves the cameras unchanged; otherwise exactly
        // the chosen camera ends up active.
        if (ZalroVia.Utilities.OutOfIndex(availableCams.Count, index))
            return;

        foreach (GameObject _camera in availableCams)
        {
            _camera.SetActive(false);
        }

        availableCams[index].SetActive(true);
    }

    public void StartTalkingMode()
    {
        talkingMode = true;

        // talkingMode is recorded even without a blinker, but then the blendshape randomness is
        // left unchanged as well.
        if (blinker == null)
        {
            return;
        }
        blinker.SetRandomBlink(true);
        characterBlendshape.SetRandomBlendshape(true);
    }

    public void SetLipsyncState(bool state)
    {
        uLipSync.enabled = state;
        // The controller is looked up under this object on first use and then cached.
        if (icharacter == null)
        {
            icharacter = GetComponentInChildren<IcharacterController>();
        }
        icharacter.SetLipsyncState(state);
    }

    public void EndTalkingMode()
    {
        talkingMode = false;

        if (blinker == null)
        {
            return;
        }
        blinker.SetRandomBlink(false);
        characterBlendshape.SetRandomBlendshape(false);
    }

    public void ResetBlendshape(float lip = 0.1f, float body = 0.25f, bool resetBody = true, bool disableLipsync = true, Action OnDone = null)
    {
        if (disableLipsync)
        {
            SetLipsyncDisable(true);
        }
        characterBlendshape.ResetBlendshape(lip, body, resetBody);
        // OnDone waits only for the lip duration, not the body one, so with the defaults it runs
        // 0.1 s later.
        Timing.RunCoroutine(DelayAndAct(lip, OnDone));
    }

    public void SetCameraTarget(Transform target)
    {
        // Calling Init here lets this run before Awake, for example while the object is still
        // inactive.
        Init();
        foreach (GameObject camera in availableCams)
        {
            if (camera.GetComponent<CinemachineVirtualCamera>() is CinemachineVirtualCamera vCam && vCam)
            {
                vCam.Follow = target;
            }
        }
    }

    public void SetTargetedCameraData(CameraOrientation cameraOrientation)
    {
        if (targetedCamera)
        {
            // Tries the anchor names HeadLevel, Head, Target and CamTarget in that order and uses
            // the first one found. If none is found, the camera builds its own target from this
            // transform.
            GameObject head = gameObject.Find("HeadLevel", true);
            if (!head)
            {
                head = gameObject.Find("Head", true);
            }
            if (!head)
            {
                head = gameObject.Find("Target", true);
            }
            if (!head)
            {
                head = gameObject.Find("CamTarget", true);
            }
            if (head)
            {
                targetedCamera.AssignTargetTransform(head.transform);
            }
            else
            {
                targetedCamera.CreateNewTargetCamera(transform);
            }
            targetedCamera.AssignTargetedCameraData(cameraOrientation);
        }
    }

    public void SetTargetedCameraData(TargetedCameraData data)
    {
        GameObject head = gameObject.Find("HeadLevel", true);
        if (head)
        {
            Destroy(head);
        }
        if (targetedCamera != null)
        {
            // After DestroyImmediate, targetedCamera compares equal to null at once, so the wait
            // below ends quickly. By the time the 0.2 s delay ends, the deferred Destroy of the
            // old HeadLevel has run before a new one is made.
            DestroyImmediate(targetedCamera.gameObject, true);
            DestroyTargetCameraAndStartFallback().Forget();
        }
        else
        {
            CreateNewTargetedCamera(data);
        }

        async UniTaskVoid DestroyTargetCameraAndStartFallback()
        {
            await UniTask.WaitUntil(CanStartNew);
            await UniTask.WaitForSeconds(0.2f);

            CreateNewTargetedCamera(data);
        }

        bool CanStartNew() => targetedCamera == null;
    }
    public void SetLipsyncDisable(bool val)
    {
        characterBlendshape?.SetLipsyncDisable(val);        
    }

    /// <summary>
    /// Odin shows this as an inspector button that refills the references from this GameObject,
    /// leaving null any field whose component is absent.
    /// </summary>
    [Button]
    public void GetSelf()
    {
        animancer = GetComponent<AnimancerComponent>();
        audioSource = GetComponent<AudioSource>();
        BodyControl = GetComponent<NewBodyController>();
        uLipSync = GetComponent<uLipSync.uLipSync>();
        dresser = GetComponent<MagicaDresser>();
        blinker = GetComponent<CharacterBlink>();
        characterBlendshape = GetComponent<CharacterBlendshape>();
        characterDirection = GetComponent<CharacterDirection>();
        Debug.Log("All components assigned to self.");
    }
}
