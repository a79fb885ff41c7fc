/*
 * Runs a self-update: it fetches a version text file from a remote bucket and compares it with a
 * built-in version string. If they differ, it downloads the matching zip into a temp folder while
 * driving the progress bar, writes a bash patcher script beside it, and enables the restart
 * button. Restart runs that script with the zip and the folder that holds the app bundle, waits
 * for it, and quits. Calls must go Initialize, then CheckForLatestRelease, then DoAutoUpdate,
 * because the download URL is set only by a version check that finds an update.
 */
using System;
using System.IO;
using System.IO.Compression;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

using SolriBex.EnvironmentManagement;

namespace SolriBex.Studio
{
    public class UIUpdater : UIResponsiveMenu
    {
        [Header("UI References")]
        public Slider progressBar;
        public TextMeshProUGUI progressText;
        public Button restartButton;


        [Header("Staging Settings")]
        public bool useStaging = true;

        /// <summary>
        /// Replaced by CheckForLatestRelease with the remote version plus .zip; both the local zip
        /// path and the patcher argument are built from it.
        /// </summary>
        public string updateZipFile = "1.0.0.zip";
        public string bucketBaseURL => EnvironmentManager.GetEnvironmentValue("CATALOG_BASE_URL");
        public string catalogSlug => EnvironmentManager.GetEnvironmentValue("CATALOG_SLUG");
        public string windowsFileLocation => "Apps/StandaloneWindows64";
        /// <summary>
        /// Joins the environment values into a folder URL ending in a slash, so file names are
        /// appended directly: base B and slug S give B/S/Apps/StandaloneWindows64/.
        /// </summary>
        public string win64BucketLocation => bucketBaseURL + "/" + catalogSlug + "/" + windowsFileLocation + "/";
        private string updateZipUrl;

        private string patcherFile;
        private string gameDirectory;
        private string updateDirectory;
        /// <summary>
        /// Folder under the OS temp path that holds both the downloaded zip and patcher.sh;
        /// RestartApp rebuilds both paths from it.
        /// </summary>
        readonly string tmpPatcherDir = Path.Combine(Path.GetTempPath(), "tordelio");

        [Header("Patcher Settings")]
        public string gameExecutable = "game.exe";
        public string gameApp = "game.app";

        public UnityEvent onUpdateComplete = new UnityEvent();

        /// <summary>
        /// Restart stays disabled until a download finishes or a matching cached zip is found.
        /// </summary>
        public override void Initialize()
        {
            restartButton.onClick.AddListener(RestartApp);
            restartButton.interactable = false;

            progressText.SetText("CHECKING FOR UPDATES...");
            progressBar.value = 0f;

            gameDirectory = Path.GetDirectoryName(Application.dataPath);
            Debug.Log("GameDirectory:" + gameDirectory);
            updateDirectory = Path.Combine(gameDirectory, "updates");

            base.Initialize();

            Debug.Log("DevTest" + win64BucketLocation + updateZipFile);
        }

        /// <summary>
        /// Shows the menu and downloads, then does not complete normally: UniTask.Never ends only
        /// as cancelled when this component is destroyed, so awaiting callers stay suspended while
        /// the user presses restart.
        /// </summary>
        public async UniTask DoAutoUpdate()
        {
            var token = this.GetCancellationTokenOnDestroy();

            ShowMenu();
            await DownloadUpdateZip();
            await UniTask.Never(token);
        }

       
        /// <summary>
        /// Checks the latest version published in the bucket.
        /// If it differs from the built-in version,
        /// builds the download URL of the update zip and assigns it to updateZipUrl.
        /// </summary>
        public async UniTask<bool> CheckForLatestRelease()
        {
            // Item1 is the remote version text and Item2 says whether it differs from the built-in
            // version; a failed request comes back as not different.
            var newVersionAvailable = await NewVersionAvailable();

            if (!newVersionAvailable.Item2)
            {
                // With nothing to install, listeners are told the update step is finished; when an
                // update exists, this event is not raised here.
                onUpdateComplete?.Invoke();
                return false;
            }

            Debug.LogError("[Updater] Update available! Local version differs from latest release.");

            // A remote version of 2.1.0, for example, gives 2.1.0.zip under the bucket folder.
            updateZipFile = newVersionAvailable.Item1 + ".zip";
            updateZipUrl = win64BucketLocation + updateZipFile;

            Debug.Log(updateZipUrl);

            return true;
        }

        async UniTask<(string, bool)> NewVersionAvailable()
        {
            string url = win64BucketLocation + "latest_version.txt";

            Debug.Log("[Updater] Checking for latest version at: " + url);

            UnityWebRequest request = UnityWebRequest.Get(url);
            try
            {
                var operation = request.SendWebRequest();

                // Polls once per frame until the request finishes; the finally block disposes the
                // request on every path.
                while (!operation.isDone)
                {
                    await UniTask.Yield();
                }

                if (request.result == UnityWebRequest.Result.Success)
                {
                    // Trimming stops a trailing newline in the file from counting as a version
                    // change.
                    string latestVersion = request.downloadHandler.text.Trim();
                    Debug.LogError(latestVersion);
                    return (latestVersion, latestVersion != "2.0.9.8.Livestream");
                }
                else
                {
                    Debug.LogError("Error: " + request.error);

                    // Returning the built-in version with false makes an unreachable server look
                    // like an up-to-date install.
                    return ("2.0.9.8.Livestream", false);
                }
            }
            finally
            {

                request?.Dispose();
            }
        }

        async UniTask DownloadUpdateZip()
        {
            string localUpdateZipPath = string.Empty;

            // The zip goes into the temp patcher folder, which is where RestartApp tells the
            // script to read it from.
            localUpdateZipPath = Path.Combine(tmpPatcherDir, updateZipFile);

            // Get the expected file size from the URL.
            long expectedSize = await GetDownloadSize();
            FileInfo fileInfo = new FileInfo(localUpdateZipPath);
            // A missing file counts as size 0.
            long localFileSize = fileInfo.Exists ? fileInfo.Length : 0;

            Debug.LogError(expectedSize + $" : " + localFileSize);

            // Compare file sizes.
            if (File.Exists(localUpdateZipPath) && (expectedSize == localFileSize))
            {
                Debug.Log("[Updater] Update already downloaded. Skipping download.");
                progressText.text = "UPDATE ALREADY DOWNLOADED!";
                restartButton.interactable = true;

                progressBar.value = 1;

                // The script is written even when the cached zip is reused, so patcher.sh exists
                // before restart is used.
                PreparePatcher();

                return;
            }
            else
            {
                // If there's an incomplete or outdated file, delete it.
                if (File.Exists(localUpdateZipPath))
                {
                    // Reached when the sizes differ or the size lookup failed and returned 0; a
                    // partial 5,000,000-byte file, for example, is deleted before the download
                    // starts again.
                    File.Delete(localUpdateZipPath);
                }
            }

            // Create a Uri from the URL string and pass it to UnityWebRequest.Get.
            Uri uri = new Uri(updateZipUrl);

            Debug.Log($"[Updater] Downloading update from {uri}");

            using (UnityWebRequest request = UnityWebRequest.Get(uri))
            {
                // Writes straight to disk at the zip path, so an interrupted download leaves a
                // partial file that the size check catches on the next run.
                request.downloadHandler = new DownloadHandlerFile(localUpdateZipPath);
                request.SetRequestHeader("User-Agent", "UnityGoogleStorageUpdater");

                var asyncOp = request.SendWebRequest();

                while (!asyncOp.isDone)
                {
                    // The bar takes the raw 0–1 progress, while the label truncates it, so 0.437
                    // reads UPDATING: 43%.
                    float progress = request.downloadProgress;

                    progressBar.value = progress;
                    progressText.text = $"UPDATING: {(int)(progress * 100)}%";

                    await UniTask.Yield();
                }

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("[Updater] Download error: " + request.error);
                    progressText.text = "DOWNLOAD FAILED!";
                    // On failure no patcher is prepared and the restart button stays disabled.
                    return;
                }
            }

            progressText.text = "DOWNLOAD COMPLETE!";
            Debug.Log("[Updater] Download complete.");

            PreparePatcher();

            restartButton.interactable = true;
        }

        async UniTask<long> GetDownloadSize()
        {
            // HEAD returns only the headers, which gives the size without downloading the body.
            using (UnityWebRequest request = UnityWebRequest.Head(updateZipUrl))
            {
                try
                {
                    await request.SendWebRequest().ToUniTask();

                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        Debug.LogError("Error: " + request.error);
                        // Every failure path returns 0, which DownloadUpdateZip compares against
                        // the local size like any other value.
                        return 0L;
                    }

                    // Get the content length header.
                    string contentLengthString = request.GetResponseHeader("Content-Length");

                    if (!string.IsNullOrEmpty(contentLengthString) && long.TryParse(contentLengthString, out long size))
                    {
                        return size;
                    }

                    Debug.LogWarning("Content-Length header not found or invalid.");
                    return 0L;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return 0L;
                }
            }
        }

        /// <summary>
        /// The paths are recomputed here the same way Initialize computes them.
        /// </summary>
        void PreparePatcher()
        {
            // Define the paths with forward slashes (adjust for your macOS game).
            gameDirectory = Path.GetDirectoryName(Application.dataPath);

            updateDirectory = Path.Combine(gameDirectory, "updates");

            // The script asks for sudo, quits the running app and waits until no process matches
            // the bundle name, and requires exactly two arguments: the zip and the target folder.
            // It unzips into a fresh mktemp folder, checks that the zip holds the expected bundle
            // and that the target folder exists, then deletes the old bundle and moves the new one
            // in. Any failed check exits with status 1.
            string patcherScript = @"
#!/bin/bash
echo ""🔔 Auto Update from Tordelio needs your permission to update the application in /Applications.""

# Prompt for sudo upfront
sudo -v

APP_NAME=""tordelio""

osascript -e ""tell application ""$APP_NAME"" to quit""
sleep 2

# Check if it's still running, force kill if needed
if pgrep -f ""$APP_NAME.app"" > /dev/null; then
    pkill -f ""$APP_NAME.app""
fi

# Wait until fully closed
while pgrep -f ""$APP_NAME.app"" > /dev/null; do
    sleep 1
done

echo ""Arg 1: $1""
echo ""Arg 2: $2""
# Check if we were passed the correct arguments
if [ ""$#"" -ne 2 ]; then
    echo ""Usage: $0 <update.zip> <app_directory>""
    exit 1
fi

# Assign the arguments to variables
UPDATE_ZIP=""$1""
APP_DIR=""$2""

# Path to unzip into: a new private folder, so nothing planted beforehand is moved into the app
TMP_DIR=""$(mktemp -d)""

# Create a temporary directory to unzip the contents
mkdir -p ""$TMP_DIR""

# Unzip the update.zip into the temporary directory
echo ""Unzipping update file...""
unzip ""$UPDATE_ZIP"" -d ""$TMP_DIR""

# Check if the tordelio.app directory exists inside the zip file
if [ ! -d ""$TMP_DIR/tordelio.app"" ]; then
    echo ""Error: tordelio.app directory not found in the zip file.""
    exit 1
fi

# Verify the app directory exists
if [ ! -d ""$APP_DIR"" ]; then
    echo ""Error: $APP_DIR does not exist.""
    exit 1
fi

# Remove the old .app file
echo ""Removing old app bundle...""
rm -rf ""$APP_DIR/tordelio.app""

# Move the new .app bundle to the app directory
echo ""Replacing with new app bundle...""
mv ""$TMP_DIR/tordelio.app"" ""$APP_DIR""

echo ""Patch complete!""
";

            if (!Directory.Exists(tmpPatcherDir))
            {
                Directory.CreateDirectory(tmpPatcherDir);
            }

            // Write the script to disk.
            string scriptPath = Path.Combine(tmpPatcherDir, "patcher.sh");
            // Overwritten on every call.
            File.WriteAllText(scriptPath, patcherScript);

            // Make it executable (this call may be optional depending on your environment).
            try
            {
                // A failure here is logged and ignored; RestartApp passes the script to bash as an
                // argument, which does not need the executable bit.
                System.Diagnostics.Process.Start("chmod", "+x \"" + scriptPath + "\"");
            }
            catch (Exception ex)
            {
                Debug.LogError("Error setting executable permissions: " + ex.Message);
            }

            patcherFile = scriptPath;
        }

        void RestartApp()
        {
            try
            {
                // Build paths for mac.
                string patcherFilePath = Path.Combine(tmpPatcherDir, "patcher.sh");
                string updateDir = Path.Combine(tmpPatcherDir, updateZipFile);
                // Goes two levels up from the data folder: on macOS dataPath is the bundle's
                // Contents folder, so /Applications/App.app/Contents gives /Applications, where
                // the script replaces the bundle.
                string updatedDir = Path.GetDirectoryName(Path.GetDirectoryName(Application.dataPath));
                string gameAppDestination = gameApp;

                // Start the patcher script with Bash.
                System.Diagnostics.Process p = new System.Diagnostics.Process();

                p.StartInfo.FileName = "bash";
                // Each path is wrapped in double quotes so that a path with spaces stays one
                // argument.
                p.StartInfo.Arguments = $"\"{patcherFilePath}\" \"{updateDir}\" \"{updatedDir}\"";

                // Debug the patcher file and update directories.
                Debug.Log(updateDir);
                Debug.Log(updatedDir);
                Debug.Log(gameAppDestination);

                p.Start();
                // Blocks the calling thread until the script exits, including its sudo prompt and
                // its wait for the app to close.
                p.WaitForExit();

                // Check the exit status of the script.
                if (p.ExitCode != 0)
                {
                    Debug.LogError("[Updater] Patch script exited with error code: " + p.ExitCode);
                }
                else
                {
                    Debug.Log("[Updater] Patch script completed successfully.");
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; the Quit call below runs either way.
                Debug.LogError("[Updater] Error running patcher: " + e.Message);
            }

            // Exit the application so that the patch process can finish.
            Application.Quit();
        }
    }
}
