// Stand-in for the Unity engine's AssetBundle: a plain bundle with no scenes and no assets.
using System;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        public string[] GetAllScenePaths() => new string[0];
    }
}
