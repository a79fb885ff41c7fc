using DG.Tweening;
using Cinemachine;
using UnityEngine;
using UnityEngine.Serialization;

public class AdaptiveCameraOffset : MonoBehaviour
{
    public bool adjustOffset = true;
    public bool adjustFOV;
    public CinemachineVirtualCamera virtualCamera;
    public CinemachineTransposer transposer;
    public Vector3 defaultOffset;
    public float baseAspectRatio = 16f / 9f; // The reference aspect ratio for your camera view
    public float baseFov = 60f; // Default field of view
    public float duration = 0.5f; 
    public float targetFOV = 45f; 

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// Captures the current follow offset as the base that AdjustCameraOffset scales each frame.
    /// </summary>
    public void GetValue()
    {
        Init();
        defaultOffset = transposer.m_FollowOffset;
    }

    public void Init()
    {
        virtualCamera = GetComponent<CinemachineVirtualCamera>();
        transposer = virtualCamera.GetCinemachineComponent<CinemachineTransposer>();
    }

    /// <summary>
    /// Runs from Update and fetches the components again each time, before writing offset and FOV.
    /// </summary>
    void AdjustCamera()
    {
        Init();
        float currentAspectRatio = GetAspectRatio();

        if (adjustOffset)
            AdjustCameraOffset(currentAspectRatio);
        if (adjustFOV)
            AdjustCameraFov(currentAspectRatio);
    }

    void AdjustCameraOffset(float aspectRatio)
    {
        // Calculate the new offset based on the aspect ratio
        Vector3 newOffset = new Vector3(defaultOffset.x, defaultOffset.y, defaultOffset.z);
        // Only x scales with aspect. At 16:9 (1.78), an x of 2 becomes 3.56, and y and z stay as
        // captured.
        newOffset.x = newOffset.x * aspectRatio;
        // Adjust the camera distance
        transposer.m_FollowOffset = newOffset;
    }

    void AdjustCameraFov(float aspectRatio)
    {
        // Adjust the field of view to maintain the same vertical or horizontal view
        float fovAdjustment = baseAspectRatio / aspectRatio;
        // Example: a base of 16/9 on a 4:3 screen gives a ratio of 1.333, so 60 * 1.333 = 80
        // degrees.
        virtualCamera.m_Lens.FieldOfView = baseFov * fovAdjustment;
    }

    public void AnimateFOV()
    {
        // Switched off first so the per-frame FOV write in Update does not overwrite the tween.
        adjustFOV = false;
        float fovAdjustment = baseAspectRatio / GetAspectRatio();

        // Use DoTween to smoothly transition the FOV value
        DOTween.To(() => virtualCamera.m_Lens.FieldOfView,
            value => virtualCamera.m_Lens.FieldOfView = value,
            targetFOV, duration);
    }


    /// <summary>
    /// Skips while virtualCamera is unset; otherwise offset and FOV are rewritten every frame.
    /// </summary>
    void Update()
    {
        if (virtualCamera == null)
            return;
        AdjustCamera();
    }

    float GetAspectRatio()
    {
        return ((float)Screen.width / (float)Screen.height);
    }
}
