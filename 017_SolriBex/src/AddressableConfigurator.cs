/*
 * Points Addressables at a remote content catalog chosen by an environment config.
 * ChangeEnvironment waits for Addressables to initialize and cancels any earlier load. It then
 * clears the loaded locators through RemoveRemoteCatalog and hands over to TryLoadRemote, which
 * reads the slug and base URL from EnvironmentManager. DownloadAndLoadCatalog fetches the catalog,
 * unpacks it through MakeItCrot, rewrites placeholders, writes it to a file and loads it from
 * there. Results arrive only through the onComplete and onError callbacks, while
 * IsCatalogReadyToUse and isProcessing carry state between calls.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using SolriBex.EnvironmentManagement;
using SolriBex.Build;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Cysharp.Threading.Tasks;
using UnityEngine.Assertions;
using Debug = UnityEngine.Debug;


public class AddressableConfigurator
{
    public string CatalogName { get { return "catalog_remote.json"; } }
    /// <summary>
    /// Set true only after a catalog has loaded. RemoveRemoteCatalog sets it false, which is what
    /// lets TryLoadRemote start again.
    /// </summary>
    public bool IsCatalogReadyToUse { get; private set; } = false;
    /// <summary>
    /// True from the start of TryLoadRemote until its success or error callback runs. A second load
    /// started in that window is refused with an error.
    /// </summary>
    bool isProcessing = false;
    private string tempPath;
    /// <summary>
    /// Source of the token for the load in flight, or null when none is pending.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;

    /// <summary>
    /// Uses the environment that EnvironmentManager currently reports.
    /// </summary>
    public async System.Threading.Tasks.Task ChangeEnvironment(Action onComplete, Action<string> onError)
    {
        await ChangeEnvironment(EnvironmentManager.CurrentEnvironment, onComplete, onError);
    }

    /// <summary>
    /// The returned task finishes once TryLoadRemote has started the download, not when the catalog
    /// is loaded, because the download is fire-and-forget. Completion is signalled only through
    /// onComplete or onError.
    /// </summary>
    public async System.Threading.Tasks.Task ChangeEnvironment(EnvironmentConfig config, Action onComplete, Action<string> onError)
    {
        await Addressables.InitializeAsync().ToUniTask();

        if (config == null)
        {
            string errorMessage = "ChangeEnvironment(): config is null";
            Debug.LogError(errorMessage);
            onError.Invoke(errorMessage);
            return;
        }

        // Cancelling the previous load makes its pending await throw, which sends that load down
        // its error path.
        cancellationTokenSource?.Cancel();
        // Each call's callbacks dispose its own source, and clear the field only while it still
        // holds that source, so a call that ends after a newer one began leaves the newer one's.
        var tokenSource = cancellationTokenSource = new CancellationTokenSource();

        // Clearing IsCatalogReadyToUse here is what lets TryLoadRemote pass its guard when a
        // catalog was already loaded.
        RemoveRemoteCatalog();
        TryLoadRemote(tokenSource.Token, 
        config, () => 
        {
            tokenSource.Dispose();
            if (cancellationTokenSource == tokenSource) cancellationTokenSource = null;
            onComplete.Invoke();
        },(error)=>
        {
            tokenSource.Dispose();
            if (cancellationTokenSource == tokenSource) cancellationTokenSource = null;
            onError.Invoke(error);
        }
        );
    }

    /// <summary>
    /// Drops every resource locator Addressables holds, not only the remote catalog's, and marks
    /// the catalog unusable.
    /// </summary>
    public void RemoveRemoteCatalog()
    {
        Debug.Log("RemoveRemoteCatalog() >> START");
        IsCatalogReadyToUse = false;
        Addressables.ClearResourceLocators();
        Debug.Log("RemoveRemoteCatalog() >> END");
    }

    /// <summary>
    /// Checks the guards, reads the two environment values and starts the download without awaiting
    /// it.
    /// </summary>
    private void TryLoadRemote(CancellationToken cancellationToken, EnvironmentConfig config, Action onComplete, Action<string> onError)
    {
        if (IsCatalogReadyToUse || isProcessing)
        {
            string errorMessage = string.Format("TryLoadRemote(): Process aborded: IsCatalogReadyToUse ({0}), isProcessing ({1})",
                IsCatalogReadyToUse, isProcessing);
            Debug.LogError(errorMessage);
            onError.Invoke(errorMessage);
            return;
        }
        isProcessing = true;
        // Cleared before the report, as on success, so a report that throws still leaves it clear.
        onError = new Action<string>(error => isProcessing = false) + onError;

        // The combined onError is also handed to GetEnvironmentValue, so any error reported
        // through it clears isProcessing too.
        string slug = EnvironmentManager.GetEnvironmentValue("CATALOG_SLUG", config, onError);
        Debug.Log("slug: " + slug + " config: " + config);
        
        if(string.IsNullOrEmpty(slug))
        {
            string errorMessage = "TryLoadRemote(): slug is null. Process aborted";
            Debug.LogError(errorMessage);
            onError.Invoke(errorMessage);
            return;
        }

        string baseURL = EnvironmentManager.GetEnvironmentValue("CATALOG_BASE_URL", config, onError);

        if (string.IsNullOrEmpty(baseURL))
        {
            string errorMessage = "baseURL is null. CATALOG_BASE_URL no found in EnvironmentManager";
            Debug.LogError(errorMessage);
            onError.Invoke(errorMessage);
            return;
        }
        // The success path clears isProcessing and sets IsCatalogReadyToUse before the caller's
        // callback runs.
        DownloadAndLoadCatalog(baseURL, slug, cancellationToken, () =>
        {
            isProcessing = false;
            IsCatalogReadyToUse = true;
            onComplete.Invoke();
        }, onError).Forget();
    }

    private async UniTask DownloadAndLoadCatalog(
        string baseURL,
        string slug,
        CancellationToken cancellationToken,
        Action onComplete,
        Action<string> onError)
    {
        Debug.Log("Loading from slug => " + slug);
        // With base B, slug S, app version V and platform folder P, this yields
        // B/S/V/P/catalog_remote.json.
        string catalogURL = baseURL + "/" + slug + "/" + AppVersionConfig.RuntimeAppVersion + "/" + RuntimePathResolver.GetPlatformFolderForRuntime() + "/" + CatalogName;
        Debug.Log("Catalog URL >> " + catalogURL);
        try
        {
            using (var request = UnityWebRequest.Get(catalogURL))
            {
                // A cancelled token makes this await throw, and the catch below reports that
                // through onError like any other failure.
                await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

                if (request.result != UnityWebRequest.Result.Success)
                {
                    var errorMessage = "Failed to download catalog: " + request.error;
                    Debug.LogError(errorMessage);
                    onError.Invoke(errorMessage);
                    return;
                }

                byte[] encryptedData = request.downloadHandler.data;
                // MakeItCrot returns null when the payload is not in its two-part form, which is
                // handled just below.
                byte[] decryptedCatalogData = MakeItCrot(encryptedData);

                if (decryptedCatalogData == null)
                {
                    var errorMessage = "decryptedCatalogData is null";
                    Debug.LogError(errorMessage);
                    onError.Invoke(errorMessage);
                    return;
                }

                string modifiedCatalogContent = Encoding.UTF8.GetString(decryptedCatalogData);
                // Placeholder text in the catalog is swapped for the slug, and the fixed storage
                // host prefix for baseURL, so bundle locations follow the chosen environment.
                modifiedCatalogContent = modifiedCatalogContent.Replace("env_slug", slug);
                modifiedCatalogContent = modifiedCatalogContent.Replace("https://storage.googleapis.com", baseURL);

                byte[] modifiedData = Encoding.UTF8.GetBytes(modifiedCatalogContent);
                // The catalog is loaded from a file under persistentDataPath. WriteAllBytes
                // replaces any file left by an earlier run.
                tempPath = System.IO.Path.Combine(Application.persistentDataPath, CatalogName);
                
                string tempDirectory = System.IO.Path.GetDirectoryName(tempPath);
                if (!System.IO.Directory.Exists(tempDirectory))
                {
                    System.IO.Directory.CreateDirectory(tempDirectory);
                }

                System.IO.File.WriteAllBytes(tempPath, modifiedData);

                var handle = Addressables.LoadContentCatalogAsync(tempPath);
                await handle.ToUniTask(cancellationToken: cancellationToken);

                if (handle.Status == AsyncOperationStatus.Succeeded)
                {
                    Debug.Log("Catalog loaded successfully.");

                    // The file is removed only after a successful load; on failure it stays until
                    // the next write replaces it.
                    if (System.IO.File.Exists(tempPath))
                    {
                        System.IO.File.Delete(tempPath);
                    }

                    onComplete.Invoke();
                }
                else
                {
                    var errorMessage = "Failed to load catalog.";
                    Debug.LogError(errorMessage);
                    onError.Invoke(errorMessage);
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the request, file I/O or cancellation end here, so they are reported
            // through onError instead of escaping the fire-and-forget task.
            var errorMessage = "Exception occurred: " + ex.Message;
            Debug.LogError(errorMessage);
            onError.Invoke(errorMessage);
        }
    }

    /// <summary>
    /// Splits the downloaded text on a fixed marker and passes the two parts and a key name to
    /// SimpleWha.CrotitBro. Its string result is returned as UTF-8 bytes.
    /// </summary>
    private byte[] MakeItCrot(byte[] encryptedData)
    {
        string[] splitArray = Encoding.UTF8.GetString(encryptedData).Split(new[] { "[pepega]" }, StringSplitOptions.None);
        // Exactly one marker is required. Text of the form x, marker, y gives two parts, while no
        // marker or two markers give one or three parts and the method returns null.
        if (splitArray.Length != 2)
        {
            return null;
        }
        string data1 = splitArray[0];
        string data2 = splitArray[1];
        string decryptedData = SimpleWha.CrotitBro(data1, data2, "CATALOG_DECRYPTION_PASSWORD");
        return Encoding.UTF8.GetBytes(decryptedData);

    }
}
