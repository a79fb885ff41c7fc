/*
 * A benchmark panel that binds three sliders to the frame-rate cap, render scale and quality
 * level, and saves or loads those values as JSON in streamingAssets. Start wires the buttons and
 * sliders, then a MEC coroutine loads the settings half a second later. ApplySetting pushes the
 * settings into the sliders, whose change handlers apply them to the engine and copy them back
 * into settings. Holding O and P toggles a debug mode that shows the settings panel and frees the
 * cursor, and another button swaps which of two object lists is active.
 */
using MEC;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class BenchmarkingTest : MonoBehaviour
{
    /// <summary>
    /// Read fresh on each access from the active pipeline, so after a quality change it points at
    /// that level's URP asset.
    /// </summary>
    [SerializeField] UniversalRenderPipelineAsset assetToChange => GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
    public BenchmarkSlider FPS;
    public BenchmarkSlider Render;
    public BenchmarkSlider Quality;

    public Button btnSave;
    public Button btnReset;
    public Button btnLoad;
    /// <summary>
    /// Starts false, so the first toggle activates toActiveAzuki and hides toActiveBoredApe.
    /// </summary>
    bool toggleAzuki = false;
    public Button btnToggle;
    public List<GameObject> toActiveAzuki;
    public List<GameObject> toActiveBoredApe;
    private string SettingsFilePath => Path.Combine(Application.streamingAssetsPath, SettingsKey);
    public GameObject settingParent;

    /// <summary>
    /// Stays null until OnClickLoad or OnClickReset assigns it. The slider handlers and Update
    /// write into it.
    /// </summary>
    private BenchmarkSettings settings;
    private const string SettingsKey = "settings.json";

    public void Start()
    {
        btnReset.onClick.AddListener(OnClickReset);
        btnSave.onClick.AddListener(OnClickSave);
        btnLoad.onClick.AddListener(OnClickLoad);
        FPS.slider.onValueChanged.AddListener((f) => { OnFPSChanged(f); });
        Render.slider.onValueChanged.AddListener((f) => { OnRenderChanged(f); });
        Quality.slider.onValueChanged.AddListener((f) => { OnQualityChanged(f); });
        if (btnToggle)
        {
            btnToggle.onClick.AddListener(() => ToggleAzuki());
        }

        // The first load is deferred by half a second through LateStart rather than done here.
        Timing.RunCoroutine(LateStart());
    }

    /// <summary>
    /// Each call flips the flag, then shows one list while hiding the other. Destroyed or missing
    /// entries are skipped.
    /// </summary>
    private void ToggleAzuki()
    {
        toggleAzuki = !toggleAzuki;

        if (toggleAzuki)
        {
            foreach (var item in toActiveAzuki)
            {
                if (item)
                {
                    item.SetActive(true);
                }
            }

            foreach (var item in toActiveBoredApe)
            {
                if (item)
                {
                    item.SetActive(false);
                }
            }
        }
        else
        {
            foreach (var item in toActiveAzuki)
            {
                if (item)
                {
                    item.SetActive(false);
                }
            }

            foreach (var item in toActiveBoredApe)
            {
                if (item)
                {
                    item.SetActive(true);
                }
            }
        }
    }

    IEnumerator<float> LateStart()
    {
        yield return Timing.WaitForSeconds(0.5f);
        OnClickLoad();
    }

    private void OnQualityChanged(float newValue)
    {
        // The float slider value is truncated, so 2.7 selects level 2.
        settings.Quality = (int)newValue;
        QualitySettings.SetQualityLevel((int)newValue);
        // Switching level can switch the pipeline asset, so the Render slider is reset to that
        // asset's scale, which in turn runs OnRenderChanged.
        Render.slider.value = assetToChange.renderScale;
    }
    bool disableInput;
    void Update()
    {
        if(disableInput)
            return;

        // Holding both keys toggles debug mode. Delay then blocks input for half a second, so a
        // held pair flips the mode at most once per half second instead of every frame.
        if (Input.GetKey(KeyCode.O) && Input.GetKey(KeyCode.P))
        {
            settings.DebugMode = !settings.DebugMode;
            SetDebugMode();
            Timing.RunCoroutine(Delay());
        }
    }

    IEnumerator<float> Delay()
    {
        disableInput = true;
        yield return Timing.WaitForSeconds(0.5f);
        disableInput = false;
    }
    private void OnRenderChanged(float newValue)
    {
        // Scale is kept between 0.1 and 2: 2.5 becomes 2 and 0.05 becomes 0.1. The clamped value
        // is what gets stored.
        float value = Mathf.Clamp(newValue, 0.1f, 2f);
        assetToChange.renderScale = value;

        settings.Render = value;
    }

    private void OnFPSChanged(float newValue)
    {
        // Truncated like quality, so 59.9 caps the frame rate at 59.
        settings.FPS = (int)newValue;
        Application.targetFrameRate = (int)newValue;
    }

    private void OnClickSave()
    {
        var jsonText = JsonConvert.SerializeObject(settings);
        System.IO.File.WriteAllText(SettingsFilePath, jsonText);
    }

    private void OnClickReset()
    {
        // Reset only replaces the in-memory values with defaults; nothing is written to disk until
        // Save.
        settings = new BenchmarkSettings();

        ApplySetting();
    }

    public void ApplySetting()
    {
        FPS.slider.value = settings.FPS;
        // The quality level's handler shows its pipeline's scale in the Render slider, so the saved scale is set after it.
        float render = settings.Render;
        Quality.slider.value = settings.Quality;
        Render.slider.value = render;

        // Debug mode has no slider whose handler would apply it, so it is applied directly.
        SetDebugMode();
    }

    void SetDebugMode()
    {
        if (settingParent)
            settingParent.SetActive(settings.DebugMode);
        Cursor.visible = settings.DebugMode;
        Cursor.lockState = settings.DebugMode ? CursorLockMode.None : CursorLockMode.Locked;
    }

    private void OnClickLoad()
    {
        // With no file, defaults are used. With a file, any fields absent from the JSON keep their
        // initializer values.
        if (!File.Exists(SettingsFilePath))
        {
            Debug.Log("No file detected");
            settings = new BenchmarkSettings();
        }
        else
        {
            var jsonText = System.IO.File.ReadAllText(SettingsFilePath);
            settings = JsonConvert.DeserializeObject<BenchmarkSettings>(jsonText);
        }

        ApplySetting();
    }
}

/// <summary>
/// Defaults are debug off, a 60 FPS cap, render scale 1 and quality level index 2.
/// </summary>
[System.Serializable]
public class BenchmarkSettings
{
    public bool DebugMode = false;

    public int FPS = 60;

    public float Render = 1f;

    public int Quality = 2;
}
