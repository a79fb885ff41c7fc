/*
 * In Start, points the scene's lipsync controller at this trait's model and motion-sync asset,
 * which lets the controller finish loading its mappings.
 */
using UnityEngine;

public class CubismMouthDataForLipsync : CubismTraitsData
{
    [SerializeField] private TextAsset _motionSyncer; 
    private CubismLipsyncController _lipsyncController;

    private void Start()
    {
       _lipsyncController = FindObjectOfType<CubismLipsyncController>();
       _lipsyncController.SetModel(_thisModel);
       _lipsyncController.SetMotionSyncData(_motionSyncer);
    }
}
