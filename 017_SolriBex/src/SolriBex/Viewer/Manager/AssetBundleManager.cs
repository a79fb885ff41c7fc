/*
 * Downloads an asset bundle through the loader factory and turns the first scene inside it into
 * one GameObject hierarchy. DownloadAssetBundle first destroys the previously built hierarchy,
 * then requests the bundle. On success, a coroutine loads the scene additively, moves every root
 * object under a new root node and unloads the scene. The resulting root is stored in
 * goLastCreated, the only state kept between calls, so that ClearAll or the next download can
 * remove it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using VelreLin.Factory;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace SolriBex.Viewer.Manager
{
  public class AssetBundleManager : MonoBehaviour
  {
    public WWWLoaderFactory wwwFactory;

    GameObject goLastCreated;

    public void DownloadAssetBundle(string url, Action onComplete, Action<string> onError)
    {
      if (goLastCreated)
      {
        DestroyImmediate(goLastCreated);
      }
      
      wwwFactory.Request(url, WWWLoaderFactory.DataType.AssetBundle, () => Debug.Log("Download Start: " + url),
        progress => Debug.Log("Download Progress:" + progress),
        data =>
        {
          // If unpacking fails, the result is null. onComplete still fires in that case, and
          // goLastCreated is set to null.
          UnpackBundle(data.AssetBundle, (result) =>
          {
            goLastCreated = result;
            onComplete();
          });
        }, onError, true);
      
      return;
    }

    public void ClearAll()
    {
      if (goLastCreated)
      {
        Destroy(goLastCreated);
      }
    }
    
    void UnpackBundle(AssetBundle assetBundle, Action<GameObject> onComplete)
    {
      StartCoroutine(UnpackBundleCoroutine(assetBundle, onComplete,"TMP_AssetBundle"));
    }
    
    private IEnumerator UnpackBundleCoroutine(AssetBundle assetBundle, Action<GameObject> onComplete, string rootNodeName)
    {
      // Get the first scene path from the AssetBundle
      string[] scenePaths = assetBundle.GetAllScenePaths();
      
      if (scenePaths.Length == 0)
      {
        Debug.LogError("No scenes found in this AssetBundle");
        onComplete?.Invoke(null);
        yield break;
      }

      string scenePath = scenePaths[0];
      // The scene is loaded by name, not path: "Assets/Scenes/Room.unity" becomes "Room".
      string sceneName = Path.GetFileNameWithoutExtension(scenePath);
      
      Debug.Log($"Starting to extract scene: {sceneName}");
      
      AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
      yield return asyncLoad;
      
      if (!asyncLoad.isDone)
      {
        Debug.LogError($"Failed to load scene: {sceneName}");
        onComplete?.Invoke(null);
        yield break;
      }

      Scene loadedScene = SceneManager.GetSceneByName(sceneName);
      if (!loadedScene.IsValid())
      {
        Debug.LogError($"Failed to get valid scene reference: {sceneName}");
        onComplete?.Invoke(null);
        yield break;
      }
      
      GameObject rootNode = new GameObject(rootNodeName);
      
      // Get all root GameObjects from the scene
      GameObject[] sceneObjects = loadedScene.GetRootGameObjects();
      
      // Move all objects to the root node
      foreach (GameObject obj in sceneObjects)
      {
        // Passing true keeps each object's world position, rotation and scale while it moves under
        // the root node.
        obj.transform.SetParent(rootNode.transform, true);
      }

      // The root node was created in the active scene, so the objects moved under it are not
      // unloaded with the bundle's scene.
      AsyncOperation unloadOp = SceneManager.UnloadSceneAsync(loadedScene);
      yield return unloadOp;
      
      if (unloadOp.isDone)
      {
        Debug.Log($"Successfully extracted scene '{sceneName}' to '{rootNodeName}' GameObject");
        onComplete?.Invoke(rootNode);
      }
      else
      {
        Debug.LogError($"Failed to unload scene after extraction: {sceneName}");
        // The root is still returned, since the objects were already moved out of the scene.
        onComplete?.Invoke(rootNode); 
      }
    }
  }
}
