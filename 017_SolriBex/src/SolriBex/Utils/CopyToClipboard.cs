/*
 * Puts text on the system clipboard through GUIUtility.systemCopyBuffer and logs the copied text.
 */
using UnityEngine;
using SolriBex.Utilities.Logging;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Utils
{
    public static class CopyToClipboard
    {
        public static void Copy(string text)
        {
            GUIUtility.systemCopyBuffer = text;
            Logger.Log("Copied to clipboard: " + text);
        }
    }
}
