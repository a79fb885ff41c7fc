using System.IO;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The project's own files that the code reads from disk under Application.dataPath (the engine's Assets folder, e.g.
    /// the record studio's presets), as they ship beside the code in Data/Assets: copied there when missing.
    /// </summary>
    public static class ProjectAssets
    {
        public static void Copy()
        {
            var source = Path.Combine(System.AppContext.BaseDirectory, "Data", "Assets");
            if (!Directory.Exists(source)) return;
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(Application.dataPath, Path.GetRelativePath(source, file));
                if (File.Exists(target)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}
