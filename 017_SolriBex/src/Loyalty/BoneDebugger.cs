using UnityEngine;
using System.IO;
using System.Text;

namespace Loyalty
{
    public class BoneDebugger : MonoBehaviour
    {
        public Transform target; // Root bone (e.g., "root_tr")
        public string fileName; // File name for saving

        /// <summary>
        /// Writes into StreamingAssets, which may be read-only in a built player.
        /// </summary>
        public void Write()
        { 
            StringBuilder hierarchy = new StringBuilder();
            AppendBoneHierarchy(target, 0, hierarchy);

            // Save the hierarchy to a text file
            string path = Path.Combine(Application.streamingAssetsPath, fileName);
            File.WriteAllText(path, hierarchy.ToString());
            Debug.Log("Bone hierarchy saved to: " + path);
        }

        private void AppendBoneHierarchy(Transform bone, int indentLevel, StringBuilder builder)
        {
            // Add indentation and append bone name
            string indent = new string(' ', indentLevel * 4);
            // Each depth level indents by four spaces, and only non-root lines get the branch
            // marker.
            builder.AppendLine(indent + (indentLevel > 0 ? "|-- " : "") + bone.name);

            // Recursively process child bones
            foreach (Transform child in bone)
            {
                AppendBoneHierarchy(child, indentLevel + 1, builder);
            }
        }
    }
}
