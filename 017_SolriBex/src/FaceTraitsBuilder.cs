/*
 * Builds a random face: one prefab from each of four trait arrays is instantiated under parent,
 * its CubismModel is registered with the syncer, and the instance is then activated.
 */
using Live2D.Cubism.Framework.Expression;
using Live2D.Cubism.Framework.MouthMovement;
using UnityEngine;

public class FaceTraitsBuilder : MonoBehaviour
{
    [SerializeField] private CubismModelSyncer _syncer;
    [SerializeField] private Transform parent;
    [SerializeField] private GameObject[] eyeTraits;
    [SerializeField] private GameObject[] cheekTraits;
    [SerializeField] private GameObject[] mouthTraits;
    [SerializeField] private GameObject[] noseTraits;
    
    private void Start()
    {
        BuildFace();
    }

    [ContextMenu("Build Face")]
    public void BuildFace()
    {
        // Random.Range with integers excludes its maximum, so the index runs from 0 to Length-1;
        // an empty array still yields 0 and the lookup throws.
        int randomEye = Random.Range(0, eyeTraits.Length);
        var eyeTrait = Instantiate(eyeTraits[randomEye], parent);
        int randomCheek = Random.Range(0, cheekTraits.Length);
        var cheekTrait = Instantiate(cheekTraits[randomCheek], parent);
        int randomMouth = Random.Range(0, mouthTraits.Length);
        var mouthTrait = Instantiate(mouthTraits[randomMouth], parent);
        int randomNose = Random.Range(0, noseTraits.Length);
        var noseTrait = Instantiate(noseTraits[randomNose], parent);
        
        // Called from Start, after the syncer's Awake if it was in the scene from the start, so
        // these models get parameter sync but their eye and mouth controllers are not collected.
        _syncer.FillTraitsModelList(eyeTrait.GetComponent<Live2D.Cubism.Core.CubismModel>());
        _syncer.FillTraitsModelList(cheekTrait.GetComponent<Live2D.Cubism.Core.CubismModel>());
        _syncer.FillTraitsModelList(mouthTrait.GetComponent<Live2D.Cubism.Core.CubismModel>());
        _syncer.FillTraitsModelList(noseTrait.GetComponent<Live2D.Cubism.Core.CubismModel>());
        
        // Activation comes after registration, so the syncer already holds each model when the
        // instance becomes active.
        eyeTrait.SetActive(true);
        cheekTrait.SetActive(true);
        mouthTrait.SetActive(true);
        noseTrait.SetActive(true);

    }
}
