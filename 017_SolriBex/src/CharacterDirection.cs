/*
 * Each frame turns targetToRotate about the vertical axis to face the main camera, whose transform
 * is cached in Start.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class CharacterDirection : MonoBehaviour
{
    public bool followCam = true;
    public bool followMouse = true;
    public Transform targetToRotate;

    private Transform cameraTransform;

    void Start()
    {
        cameraTransform = Camera.main.transform;
        if (Application.isMobilePlatform)
        {
            followMouse = false;
        }
    }

    void Update()
    {
        if(targetToRotate == null)
        {
            return;
        }
        if (followCam && cameraTransform != null)
        {
            Vector3 targetDirection = cameraTransform.position - targetToRotate.position;
            // Zeroing the height difference keeps the rotation level, so a camera above the
            // character turns it without tilting it.
            targetDirection.y = 0;
            Quaternion lookRotation = Quaternion.LookRotation(targetDirection);
            targetToRotate.rotation = lookRotation;
        }
    }
}
