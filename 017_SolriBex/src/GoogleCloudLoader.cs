/*
 * Connects Addressables to a private storage bucket. After Addressables initializes, it downloads
 * a signed catalog file and decrypts it with SimpleWha. It then writes the catalog to persistent
 * storage, loads it, and deletes the written file. It also installs a web request override that
 * rewrites each later bundle URL into a signed one. Pressing Space loads and instantiates the
 * asset named by keyToLoad. All signing uses bucketName and the key text in stg.
 */
using Google.Apis.Auth.OAuth2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

public class GoogleCloudLoader : MonoBehaviour
{
    /// <summary>
    /// A TextAsset holding key text; this class does not read it, because signing uses stg.value.
    /// </summary>
    public TextAsset key;
    public string keyToLoad = "YourAssetKey";
    public string catalogName = "catalog.json";
    public string bucketName = "unity-asset-staging";
    public string bucketNameProduction = "unity-asset-prod";
    /// <summary>
    /// Holds the service-account JSON key text passed to every signing call.
    /// </summary>
    public StringContainer stg;
    public StringContainer prod;
    /// <summary>
    /// Records where the decrypted catalog was written, so the load callback can delete that file
    /// afterwards.
    /// </summary>
    private string tempPath;
    private void Start()
    {
        Addressables.InitializeAsync().Completed += (handle) =>
        {
            if (handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
            {
                Debug.Log("Addressables initialized successfully.");
                // The coroutine runs until its first yield before the override is assigned; the
                // catalog request itself is signed directly.
                StartCoroutine(DownloadAndLoadCatalog());
                Addressables.WebRequestOverride = CustomWebRequestOverride;
            }
            else
            {
                Debug.LogError("Failed to initialize Addressables.");
            }
        };
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            TryLoad();
        }
    }

    private void TryLoad()
    {
        // The asset can resolve only after the downloaded catalog has loaded; until then, this key
        // may not be found.
        Addressables.LoadAssetAsync<GameObject>(keyToLoad).Completed += GoogleCloudLoader_Completed;
    }

    private void GoogleCloudLoader_Completed(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> obj)
    {
        Debug.Log("Loaded: " + obj.Result.name);
        Instantiate(obj.Result);
    }

    private void CustomWebRequestOverride(UnityWebRequest request)
    {
        // StartCoroutine runs the body up to its first yield at once, so the URL is rewritten
        // before Addressables sends the request.
        StartCoroutine(ReplaceUrlWithSignedUrl(request));
    }

    private IEnumerator ReplaceUrlWithSignedUrl(UnityWebRequest request)
    {
        string assetPath = GetAssetPathFromUrl(request.url);
        Debug.Log("Asset path => " + assetPath);
        // URLs without the platform folder keep their original address unsigned.
        if (!string.IsNullOrEmpty(assetPath))
        {
            string signedUrl = GcsSignedURLGenerator.GenerateSignedUrl(bucketName, assetPath, stg.value);
            // Only the part before '?' is logged, which keeps the signature out of the log.
            Debug.Log("Signed URL => " + signedUrl.Split('?')[0]);
            request.url = signedUrl;
        }
        yield return null;
    }

    public string GetAssetPathFromUrl(string url)
    {
        string platformFolder = RuntimePathResolver.GetPlatformFolderForRuntime();

        if (url.Contains(platformFolder))
        {
            // The extra 1 skips the slash after the folder; for example,
            // ".../StandaloneOSX/a.bundle" yields "a.bundle".
            int platformIndex = url.IndexOf(platformFolder) + platformFolder.Length + 1;
            return url.Substring(platformIndex);
        }
        return string.Empty;
    }

    private IEnumerator DownloadAndLoadCatalog()
    {
        // Fetches the catalog from bucket/platform/catalogName.
        string catalogUrl = GcsSignedURLGenerator.GenerateSignedUrl(bucketName, catalogName, stg.value);
        var request = UnityWebRequest.Get(catalogUrl);
        yield return request.SendWebRequest();
        Debug.Log("URL : " + catalogUrl.Split('?')[0]);
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Failed to download catalog: " + request.error);
            yield break;
        }

        byte[] encryptedData = request.downloadHandler.data;
        byte[] decryptedCatalogData = MakeItCrot(encryptedData);

        if (decryptedCatalogData == null)
        {
            Debug.LogError("Crot failed.");
            yield break;
        }

        // The catalog name may contain subfolders, so its directory is created first.
        string encryptedDirPath = Path.Combine(Application.persistentDataPath, catalogName);
        string outputDirectory = Path.GetDirectoryName(encryptedDirPath);

        if (!Directory.Exists(outputDirectory))
        {
            Directory.CreateDirectory(outputDirectory);
        }
        tempPath = encryptedDirPath;
        File.WriteAllBytes(encryptedDirPath, decryptedCatalogData);

        Debug.Log("Decrypted catalog saved at: " + encryptedDirPath);

        Addressables.LoadContentCatalogAsync(encryptedDirPath).Completed += (handle) =>
        {
            if (handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
            {
                Debug.Log("Catalog loaded successfully.");

                // The file is removed only after a successful load; if the load fails, the file
                // stays on disk.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                    Debug.Log("Encrypted catalog file deleted from: " + tempPath);

                }
            }
            else
            {
                Debug.LogError("Failed to load catalog.");
            }
        };
    }

    /// <summary>
    /// Expects the download text to hold exactly two parts separated by the marker: the Base64
    /// ciphertext first and the Base64 IV second. Any other part count logs an error and returns
    /// null. Bad Base64 or padding makes the decryption throw instead.
    /// </summary>
    private byte[] MakeItCrot(byte[] encryptedData)
    {
        string[] splitArray = Encoding.UTF8.GetString(encryptedData).Split(new[] { "[pepega]" }, StringSplitOptions.None);
        if (splitArray.Length != 2)
        {
            Debug.LogError("Invalid encrypted data format");
            return null;
        }
        string data1 = splitArray[0];
        string data2 = splitArray[1];
        string decryptedData = SimpleWha.CrotitBro(data1, data2, "CATALOG_DECRYPTION_PASSWORD");
        return Encoding.UTF8.GetBytes(decryptedData);

    }
}
