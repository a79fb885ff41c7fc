/*
 * Lets a tester load a face prefab chosen from a dropdown and make it the current body model.
 * Start registers InternalLoadAvatar as the dropdown's selection callback and fills the options
 * with the prefab names. Each selection destroys the previous instance and the first child under
 * the load parent, instantiates the matching prefab there, hands it to the asset builder and shows
 * the camera UI.
 */
using System;
using System.Collections.Generic;
using SolriBex.Viewer.Manager;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LocalLoadAvatarInternalTool : MonoBehaviour
{
    [SerializeField] private AssetBuilder assetBuilder;
    [SerializeField] private Transform loadParentPos;
    [SerializeField] private TMP_Dropdown avatarLoadDropdown;
    [SerializeField] private UISettingDropdown _dropdown;
    [SerializeField] private GameObject cameraUI;
    [SerializeField] private List<GameObject> facePrefabs;

    private GameObject goCache;

    private void Start()
    {
        _dropdown.Enabled(true);
        _dropdown.OnDropdownSelected = InternalLoadAvatar;
        _dropdown.Init();
        InitAvatarDropdown();
    }

    private void InitAvatarDropdown()
    {
        // With no prefabs, the dropdown keeps whatever options it had.
        if (facePrefabs.Count <= 0) return;
        
        var optionList = new List<string>();
        foreach (var prefab in facePrefabs)
        {
            optionList.Add(prefab.name);
        }
        
        _dropdown.SetValues(optionList.ToArray());
    }
    
    private void InternalLoadAvatar(string name)
    {
        if (goCache != null)
        {
            Destroy(goCache);
        }
        if (loadParentPos.childCount > 0)
        {
            Destroy(loadParentPos.GetChild(0).gameObject);
        }

        _dropdown.SetValue(name, false);
        // The options come from the prefab names, so this finds the first prefab with the chosen
        // name. If two prefabs share a name, the later one can never be loaded.
        var index = facePrefabs.FindIndex(x => x.name == name);
        
        goCache = Instantiate(facePrefabs[index], loadParentPos);

        assetBuilder.CurrentBodyModel = goCache;
        cameraUI.SetActive(true);
    }
}
