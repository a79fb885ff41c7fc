/*
 * Builds folder path strings for project assets and data by joining constants, and derives folders
 * beside Unity's Assets folder from Application.dataPath at runtime.
 */
using UnityEngine;

namespace SolriBex.Internal
{
    public class AssetPath
    {
        // /Assets with /Local
        public static string LocalDir() => Application.dataPath.Replace("/Assets", "/Local/");
        public const string ProjectDirectory = "_SolriBex/";
        public const string ResourcesDirectory = "SolriBex/";
        public const string ResourcesDirectoryCommmon = "SolriBex-common/";
        public const string Root = "Assets/" + AssetPath.ProjectDirectory + "Resources/"; 
        /// <summary>
        /// Replaces every "/Assets" occurrence, so "/proj/Assets" becomes "/proj/", the project
        /// root with a trailing slash.
        /// </summary>
        public static string DataPath = Application.dataPath.Replace("/Assets", "/");

        public class Data
        {
            public const string Dir = "data/";
            public const string DirPath = "Assets/" + AssetPath.ProjectDirectory + "Resources/"  + "data/";

            public class Collection {
                public const string Dir = "collection/";
                /// <summary>
                /// Gives "Assets/_SolriBex/Resources/data/collection/".
                /// </summary>
                public const string DirPath = "Assets/" + AssetPath.ProjectDirectory + "Resources/"  + "data/" + Dir;
                /// <summary>
                /// Is relative to the Resources folder, without the "Assets/_SolriBex/Resources/"
                /// prefix.
                /// </summary>
                public const string DirResPath =  "data/" + Dir;
                
            }
        }
    }
}
