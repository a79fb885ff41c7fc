/*
 * Connects an internal demo manager to the asset builder and the UI. When execution toggles, it
 * hides or shows the mode panel; on starting execution it stops the model's audio and hands the
 * current body model over. Audio previews play through the model's AudioSource, and background
 * colours go to a 2D controller. The collection subscription is deferred to Update; it first
 * pushes the selected group, and isSubscribed ensures it happens once per enable. A button flips
 * between the render and viewer panels.
 */
using SolriBex.Viewer;
using SolriBex.Viewer.Manager;
using InternalTool;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InternalRenderToolManager : MonoBehaviour
{
    [SerializeField] InternalDemoManager _internalDemoManager;
    [SerializeField] AssetBuilder _assetBuilder;
    
    [SerializeField] UIAssetMenu _uiAssetMenu;
    
    [SerializeField] GameObject _modeUiPanel;
    
    [SerializeField] UnityEngine.UI.Button _modeToggleButton;
    [SerializeField] GameObject _renderModeUiPanel;
    [SerializeField] GameObject _viewerModeUiPanel;
    

    /// <summary>
    /// False after Awake, Start and OnDisable, and true once Update has subscribed. Because
    /// OnDisable clears it, re-enabling the component makes Update subscribe again and push the
    /// selected group again.
    /// </summary>
    bool isSubscribed;
    void Awake()
    {
        isSubscribed = false;
    }

    void OnEnable()
    {
        if(_internalDemoManager != null)
        {
            _internalDemoManager.OnExecuteToggled += HandleOnExecuteToggled;
            _internalDemoManager.OnAudioPreviewed += HandleOnAudioPlayed;
            _internalDemoManager.OnBgColorChanged += Handle2DModelBGColorMatch;
        }
        _modeToggleButton.onClick.AddListener(ToggleMode);
    }

    void OnDisable()
    {
        if(_internalDemoManager != null)
        {
            _internalDemoManager.OnExecuteToggled -= HandleOnExecuteToggled;
            _internalDemoManager.OnAudioPreviewed -= HandleOnAudioPlayed;
            _internalDemoManager.OnBgColorChanged -= Handle2DModelBGColorMatch;
        }

        // Unsubscribes only after Update has subscribed. The flag is cleared only when the menu
        // reference exists, so a missing menu leaves it true.
        if (isSubscribed)
        {
            if (_uiAssetMenu != null)
            {
                isSubscribed = false;
                _uiAssetMenu.OnSetCollection -= HandleCollectionChanged;
            }
        }
        _modeToggleButton.onClick.RemoveListener(ToggleMode);
    }

    void Start()
    {
        isSubscribed = false;
        DisableUnusedUI();
        _renderModeUiPanel.SetActive(true);
        _viewerModeUiPanel.SetActive(false);
    }

    /// <summary>
    /// Runs its body on the first frame after Start or re-enable. It sends the currently selected
    /// group before listening, so the demo manager matches the menu even before any collection
    /// change.
    /// </summary>
    void Update()
    {
        if (isSubscribed == false)
        {
            _internalDemoManager.ChangeExternalCharacter(_assetBuilder.SelectedNFTGroup.ToString());
            _uiAssetMenu.OnSetCollection += HandleCollectionChanged;
            isSubscribed = true;
        }
    }

    private void LoadSceneAdditive(string sceneName)
    {
        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Logs an error and returns when no body model is loaded. Only models that carry a
    /// TwoDimensionalCharacterController are recoloured; other models ignore the colour.
    /// </summary>
    void Handle2DModelBGColorMatch(Color bgColor)
    {
        if(_assetBuilder.CurrentBodyModel == null)
        {
            Debug.LogError("CurrentBodyModel is null");
            return;
        }
        if(_assetBuilder.CurrentBodyModel.TryGetComponent(out TwoDimensionalCharacterController twoD))
        {
            twoD.ManualChangeColor(bgColor);
        }
    }
    void HandleOnExecuteToggled()
    {
        Debug.Log("HandleOnExecuteToggled");
        // The mode panel is visible only while the demo is not executing.
        _modeUiPanel.SetActive(!_internalDemoManager.IsExecuting);
        if (_internalDemoManager.IsExecuting)
        {
            if(_assetBuilder.CurrentBodyModel == null)
                return;
            // Silences any preview still playing on the model before the demo manager takes it
            // over.
            if (_assetBuilder.CurrentBodyModel.TryGetComponent(out AudioSource audioSource))
            {
                audioSource.Stop();
            }
            _internalDemoManager.AssignExternalCharacterModel(_assetBuilder.CurrentBodyModel);
        }
    }

    void HandleCollectionChanged(string collectionName)
    {
        Debug.Log("NEWCOLLECTION: " + collectionName);
        _internalDemoManager.ChangeExternalCharacter(collectionName);
    }

    void HandleOnAudioPlayed(AudioClip clip)
    {
        if(_assetBuilder.CurrentBodyModel == null)
            return;
        if (_assetBuilder.CurrentBodyModel.TryGetComponent(out AudioSource audioSource))
        {
            audioSource.Stop();
            // Stop runs first so that consecutive previews do not pile up on the same source.
            audioSource.PlayOneShot(clip);
        }
    }

    
    void ToggleMode()
    {
        Debug.Log("TOGGLE");
        // Each panel is flipped on its own. Start sets them to opposite states, so every toggle
        // keeps exactly one visible.
        _renderModeUiPanel.SetActive(!(_renderModeUiPanel.activeSelf));
        _viewerModeUiPanel.SetActive(!(_viewerModeUiPanel.activeSelf));
    }

    /// <summary>
    /// Hides the ambience, animation player and emotion menus found in the scene. Only a missing
    /// ambience menu logs an error; the other two are skipped silently when absent.
    /// </summary>
    void DisableUnusedUI()
    {
        var ambience = FindObjectOfType<UIAmbienceMenu>();
        var animationPlayer = FindObjectOfType<UIAnimationPlayerMenu>();
        var emote = FindObjectOfType<UIEmotionMenu>();
        if (ambience is null)
        {
            // Handle the case where the component wasn't found.
            Debug.LogError("UIAmbienceMenu was not found in the scene. Please assign a reference via the Inspector.");
        }
        else
        {
            ambience.gameObject.SetActive(false);
        }

        animationPlayer?.gameObject.SetActive(false);
        emote?.gameObject.SetActive(false);
    }
}
