/*
 * Holds a destination folder path under Assets and a list of model GameObjects, and exposes
 * ExtractAnimations, GetPath and GetAnimationClipsFromImporter as its public entry points.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

public class AnimationExtractor : MonoBehaviour
{
    public string extractTo = "Assets/_ProjectData/Animation/Humanoid/";
    public List<GameObject> fbxToExtract;

    public void ExtractAnimations()
    {
    }

    public string GetPath(UnityEngine.Object obj)
    {
        return "";
    }

    public static AnimationClip[] GetAnimationClipsFromImporter(string modelImporterPath)
    {
        return null;
    }
}
