/*
 * Holds the user's tracking, virtual-camera, smoothing and frame-rate preferences, saves them as
 * JSON in PlayerPrefs and applies them to a character's tracking components. Initialization loads
 * the settings and must run before any toggle, since every toggle writes to UserSettings. Each
 * setter stores its value and saves at once. ToggleFaceTracking keeps the face and eyes-and-lips
 * flags opposite, and the eyes-and-lips toggle calls it with the inverted value.
 */
using SolriBex.Dojo;
using SolriBex.Studio.Domain;
using SolriBex.Studio;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Tracking4All;
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
    public UserSettings UserSettings { get; private set; }

    public void Initialization()
    {
        LoadUserSettings();
    }

    public void ToggleHeadTracking(CharacterEntity entity)
    {
        // Reapplies the stored mode, but the first call rewrites the flags before the second check
        // runs. With both flags true, ToggleFaceTracking(true) sets EyesAndLipsTrackingActive to
        // false, so only face mode is applied. With face false and eyes true, only the second
        // branch runs and calls ToggleFaceTracking(false).
        if (UserSettings.FaceTrackingActive)
        {
            ToggleFaceTracking(entity, true);
        }
        if (UserSettings.EyesAndLipsTrackingActive)
        {
            ToggleEyesLipsTracking(entity, true);
        }
    }
    
     public async void ToggleFaceTracking(CharacterEntity Entity, bool val)
    {
        UserSettings.FaceTrackingActive = val;
             UserSettings.EyesAndLipsTrackingActive = !val;
        // Saving happens before the null check, so the choice persists even when no character is
        // supplied.
        SaveUserSettings();

        if (Entity == null)
            return;

        var avatar = Entity.GetComponent<Tracking4All.Avatar>();
        var tracker = Entity.GetComponent<CharacterTracker>();
        if (tracker != null)
        {
            // Face tracking is switched on in both modes; they differ only in the head adjustment
            // below.
            tracker.SetFaceTrackingState(true);
            avatar.EnableFace();

            if (UserSettings.EyesAndLipsTrackingActive)
            {
                // Because the method is async void, callers get control back at this await and
                // cannot wait for the head rotation change made 0.1 seconds later.
                await UniTask.WaitForSeconds(0.1f);

                var headIK = tracker.HeadIK;
                if (headIK != null)
                {
                    // Get the head's transfer component and update its reference rotation
                    var transfer = headIK?.Target.GetComponent<TransferTargetTransform>();
                    if (transfer != null)
                    {
                        transfer.SetTransferRot(false);
                        transfer.transform.localRotation = Quaternion.Euler(0, 0, 90);
                    }
                }
                else
                {
                    Debug.LogWarning("Head IK not found on tracker: " + tracker.name);
                }
            }
        }
    }

    public void ToggleEyesLipsTracking(CharacterEntity entity, bool val)
    {
        ToggleFaceTracking(entity, !val);
    }


    public void ToggleHandTracking(CharacterEntity Entity)
    {
        // Reapplies the stored hand-tracking flag to the given character.
        ToggleHandTracking(Entity, UserSettings.HandTrackingActive);
    }

    public void ToggleHandTracking(CharacterEntity Entity, bool val)
    {
        UserSettings.HandTrackingActive = val;

        if (Entity != null)
        {
            var avatar = Entity.GetComponent<Tracking4All.Avatar>();
            var tracker = Entity.GetComponent<CharacterTracker>();

            if (avatar != null)
            {
                Debug.Log("ht: " + UserSettings.HandTrackingActive);
                if (UserSettings.HandTrackingActive)
                {
                    avatar.EnableHand();
                }
                else
                {
                    avatar.DisableHand();
                }
            }
        }

        // The flag is saved whether or not an entity or avatar was found.
        SaveUserSettings();
    }

    public void ToggleVirtualCamera(bool val)
    {
        UserSettings.VirtualCameraActive = val;
        if (val)
        {
            InstallVirtualCamera(false);
        }
        else
        {
            UninstallVirtualCamera(false);
        }
        SaveUserSettings();
    }

    public void ToggleHighSmoothness(bool val)
    {
        UserSettings.HighSmoothness = val;
        SaveUserSettings();
    }

    public void InstallVirtualCamera(bool createNoWindow)
    {
        Debug.Log("[UNICAMEX] INSTALLING");
        UniCamEx.UniCamExPlugin.Install();
    }

    public void UninstallVirtualCamera(bool createNoWindow)
    {
        Debug.Log("[UNICAMEX] UNINSTALLING");
        UniCamEx.UniCamExPlugin.Uninstall();
    }

    public void ChangeTargetFPS(int fps)
    {
        UserSettings.TargetFPS = fps;
        Application.targetFrameRate = fps;
        SaveUserSettings();
    }

    private void SaveUserSettings()
    {
        string jsonSettings = JsonConvert.SerializeObject(UserSettings);
        PlayerPrefs.SetString("UserSettings", jsonSettings);
    }

    private void LoadUserSettings()
    {
        string jsonSettings = PlayerPrefs.GetString("UserSettings");
        // An empty string means nothing was stored yet, so defaults are created and written back
        // at once.
        if (string.IsNullOrEmpty(jsonSettings))
        {
            UserSettings = new UserSettings();
            SaveUserSettings();
        }
        else
        {
            // Malformed stored JSON makes DeserializeObject throw, and nothing here catches that.
            // A stored JSON 'null' leaves UserSettings null.
            UserSettings loadedSettings = JsonConvert.DeserializeObject<UserSettings>(jsonSettings);
            UserSettings = loadedSettings;
            Debug.Log("User Settings Loaded");
        }
    }

    private void DebugInstallVirtualCamera()
    {
        InstallVirtualCamera(false);
    }

    private void DebugUninstallVirtualCamera()
    {
        UninstallVirtualCamera(false);
    }
}
