/*
 * Holds per-character tracking settings and a table of bone names with transform paths. GetPath
 * walks a rig by a fixed list of bone names and records the path of each bone it finds. The path
 * properties later read that table by name. Thigh and knee accept two names, so rigs with or
 * without segmented joints both resolve.
 */
using System.Collections.Generic;
using SolriBex.Utilities.Logging;
using Tracking4All;
using UnityEngine;


[CreateAssetMenu(fileName = "New Character Tracker Data", menuName = "SolriBex/New Character Tracker Data...", order = 0)]
public class CharacterTrackerData : ScriptableObject
{
    
    public bool useTwistRelaxer = true;
    public bool useHandPoser = true;
    public bool useHandTracker = true;
    public bool useHandIK;
    public bool useBlinker;

    public float minimumLeftHandPoseBlend = 0.3f;
    public float minimumRightHandPoseBlend = 0.3f;
    public Tracking4All.Avatar avatarReffData;

    [Space]
    public List<BoneData> boneDatas = new List<BoneData>();


    public bool useOffsetData = true;
    public CharacterOffsetData characterOffsetData;
    public BlendshapeModelTracking[] blendshapeModelTrackings;
    
    
    /// <summary>
    /// Each property scans boneDatas from the start on every read and gives null when the bone is
    /// missing.
    /// </summary>
    public string rootPath => GetPathByName("bind_grp");
    public string rootNodePath => GetPathByName("spine_m_1_def");
    public string pelvisPath => GetPathByName("hip_m_def");
    public string spine2Path => GetPathByName("spine_m_2_def");
    public string spine3Path => GetPathByName("spine_m_3_def");
    public string spine4Path => GetPathByName("spine_m_4_def");
    public string chestPath => GetPathByName("spine_m_chest_def");
    public string clavLeftPath => GetPathByName("arm_l_clav_def");
    public string shoulderLeftPath => GetPathByName("shoulder_l_seg_1_def");
    public string elbowLeftPath => GetPathByName("elbow_l_seg_1_def");
    public string wristLeftPath => GetPathByName("wrist_l_def");
    public string clavRightPath => GetPathByName("arm_r_clav_def");
    public string shoulderRightPath => GetPathByName("shoulder_r_seg_1_def");
    public string elbowRightPath => GetPathByName("elbow_r_seg_1_def");
    public string wristRightPath => GetPathByName("wrist_r_def");
    public string neckPath => GetPathByName("neck_m_1_def");
    public string headPath => GetPathByName("head_m_def");
    /// <summary>
    /// The first entry matching either name wins in list order; GetPath adds the seg_1 name before
    /// the plain one, so a rig having both yields the segmented bone.
    /// </summary>
    public string thighLeftPath => GetPathByName("thigh_l_seg_1_def","thigh_l_def");
    public string kneeLeftPath => GetPathByName("knee_l_seg_1_def","knee_l_def");
    public string ankleLeftPath => GetPathByName("ankle_l_def");
    public string thighRightPath => GetPathByName("thigh_r_seg_1_def","thigh_r_def");
    public string kneeRightPath => GetPathByName("knee_r_seg_1_def","knee_r_def");
    public string ankleRightPath => GetPathByName("ankle_r_def");

    /// <summary>
    /// Unlike the single-name lookup, a miss here is not logged.
    /// </summary>
    private string GetPathByName(string boneName, string alternateBoneName)
    {
        foreach (BoneData boneData in boneDatas)
        {
            if (boneData.boneName == boneName || boneData.boneName == alternateBoneName)
            {
                return boneData.bonePath;
            }
        }
        return null; // or you could return an empty string ""
    }
    
    private string GetPathByName(string boneName)
    {
        foreach (BoneData boneData in boneDatas)
        {
            if (boneData.boneName == boneName)
            {
                return boneData.bonePath;
            }
        }
        // The second argument is passed to the project's own logger and its meaning is not shown
        // here.
        SolriBex.Utilities.Logging.Logger.LogError("Bone not found: " + boneName, false);
        return null; // or you could return an empty string ""
    }

    /// <summary>
    /// Rebuilds the table from scratch. Names not found are logged and left out, so the table can
    /// hold fewer entries than the name list.
    /// </summary>
    private void GetPath(Transform root)
    {
        boneDatas.Clear();
        
        string[] boneNames = new string[]
        {
            "bind_grp",
            "spine_m_1_def",
            "hip_m_def",
            "spine_m_2_def",
            "spine_m_3_def",
            "spine_m_4_def",
            "spine_m_chest_def",
            "arm_l_clav_def",
            "shoulder_l_seg_1_def",
            "elbow_l_seg_1_def",
            "wrist_l_def",
            "arm_r_clav_def",
            "shoulder_r_seg_1_def",
            "elbow_r_seg_1_def",
            "wrist_r_def",
            "neck_m_1_def",
            "head_m_def",
            "thigh_l_seg_1_def",
            "thigh_l_def",
            "knee_l_seg_1_def",
            "knee_l_def",
            "ankle_l_def",
            "thigh_r_seg_1_def",
            "thigh_r_def",
            "knee_r_seg_1_def",
            "knee_r_def",
            "ankle_r_def"
        };
        foreach (var boneName in boneNames)
        {
            // Recursive check for child with specific name
            Transform child = FindChildRecursive(root, boneName);
        
            if (child != null){
                BoneData boneData = new BoneData();
                // child.name equals the searched name, because FindChildRecursive matches names
                // exactly.
                boneData.boneName = child.name;
                boneData.bonePath = GetTransformPath(child);
                boneDatas.Add(boneData);
            }
            else
            {
                Debug.Log("Target not found: " + boneName);
            }
        }
        root = null;
        Debug.Log("Root transform has been set to null in the inspector.");
    }

    private string GetTransformPath(Transform target)
    {
        if (target == null) return null;

        string path = target.name;
        // Walks up until the scene root or the first transform whose name contains bind_grp, which
        // is kept as the first segment. Example: a wrist found under bind_grp gives
        // "bind_grp/.../wrist_l_def", and bind_grp itself gives just "bind_grp".
        while (target.parent != null && !target.name.Contains("bind_grp"))
        {
            target = target.parent;
            path = target.name + "/" + path;
        }
        return path;
    }
    
    
    
    /// <summary>
    /// Depth-first search that returns the first match. The parent passed in is never compared
    /// itself, so giving GetPath the bind_grp transform as root leaves bind_grp out of the table.
    /// </summary>
    private Transform FindChildRecursive(Transform parent, string childName)
    {
        // Loop through all children transforms of the parent
        foreach (Transform child in parent)
        {
            // Check if this child is the one we're looking for
            if (child.name == childName)
            {
                return child;
            }

            // Recursively check the child's children
            Transform found = FindChildRecursive(child, childName);
            if (found != null)
            {
                return found;
            }
        }

        // Return null if we didn't find the child
        return null;
    }
}
