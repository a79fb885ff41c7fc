// Stand-in for StandaloneFileBrowser (SFB): a host has no file dialog, so each dialog answers with the next selection that a host or test queued, else an empty (cancelled) one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        private static readonly Queue<string[]> selections = new Queue<string[]>();

        /// <summary>Host API: the paths that the next dialog answers with, as if the user picked them.</summary>
        public static void QueueSelection(params string[] paths)
        {
            lock (selections) selections.Enqueue(paths ?? Array.Empty<string>());
        }

        /// <summary>Host API: forgets selections not yet answered.</summary>
        public static void ClearSelections()
        {
            lock (selections) selections.Clear();
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
            => Answer(title, multiselect);

        /// <summary>The dialog closes on the next frame of the player loop, which then calls back.</summary>
        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb)
        {
            var paths = Answer(title, multiselect);
            EngineHost.Post(() => cb?.Invoke(paths));
        }

        private static string[] Answer(string title, bool multiselect)
        {
            string[] paths;
            lock (selections) paths = selections.Count > 0 ? selections.Dequeue() : Array.Empty<string>();
            if (!multiselect && paths.Length > 1) paths = paths.Take(1).ToArray();
            Debug.Log($"[StandaloneFileBrowser] {title}: {(paths.Length == 0 ? "no selection" : string.Join(", ", paths))}");
            return paths;
        }
    }
}
