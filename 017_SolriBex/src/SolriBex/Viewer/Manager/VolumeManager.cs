/*
 * Keeps a list of post-processing Volume components: index 0 holds the base profile and the last
 * index holds an override. Missing volumes are taken from, or added to, the GameObject of the main
 * camera's active Cinemachine virtual camera, so such a camera must be live when a slot is filled.
 * Clear destroys every volume after index 0, leaving only the base.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering;
using SolriBex.Utilities.Logging;
using Logger = SolriBex.Utilities.Logging.Logger;

namespace SolriBex.Viewer.Manager
{
    public class VolumeManager : MonoBehaviour
    {
        [SerializeField]
        private List<Volume> volumes = new();

        /// <summary>
        /// A null profile is logged and ignored. If the list has entries, slot 0 is reused, or
        /// recreated if destroyed. If it is empty, the first Volume under the active virtual camera
        /// is adopted, inactive children included; when there is none, a new one is added.
        /// </summary>
        public void SetVolumeProfile(VolumeProfile volumeProfile)
        {
            if (!volumeProfile)
            {
                Logger.LogError("VolumeProfile is null.");
                return;
            }
    
            if (volumes?.Count > 0)
            {
                if (volumes[0] == null)
                {
                    volumes[0] = AddVolume();
                }
                
                volumes[0].profile = volumeProfile;
            }
            else
            {
                var existingVolumes = GetVolumes();
                if (existingVolumes.Length > 0)
                {
                    volumes.Add(existingVolumes[0]);
                }
                else
                {
                    volumes.Add(AddVolume());
                }
                
                volumes[0].profile = volumeProfile;
            }
        }
        
        /// <summary>
        /// Pads the list to at least two entries whose priority equals their index; for example, an
        /// empty list gains volumes of priority 0 and 1. It then sets the profile on the last
        /// entry. A destroyed last entry is replaced with a new volume of priority 0.
        /// </summary>
        public void SetVolumeProfileOverride(VolumeProfile volumeProfile)
        {
            while (volumes.Count < 2)
            {
                volumes.Add(AddVolume(volumes.Count));
            }
            
            var lastIndex = volumes.Count-1;
            if (volumes[lastIndex] == null)
            {
                volumes[lastIndex] = AddVolume();
            }
            
            volumes[lastIndex].profile = volumeProfile;
        }

        public void SetVolumesState(bool state)
        {
            foreach (var volume in volumes)
            {
                volume.enabled = state;
            }
        }

        public void SelectInScene()
        {
            Logger.Log("Editor Feature only.");
        }

        public void SelectVolumeProfile(string profileName)
        {
            Logger.Log("Editor Feature only.");
        }

        /// <summary>
        /// Entries after index 0 are collected first, so removing them does not shift the indices
        /// being walked. Destroy removes only the Volume component, not its GameObject.
        /// </summary>
        public void Clear()
        {
            var cacheVolume = new List<Volume>();
            for (var i = 1; i < volumes.Count; i++)
            {
                cacheVolume.Add(volumes[i]);
            }

            foreach (var volume in cacheVolume)
            {
                volumes.Remove(volume);
                Destroy(volume);
            }
        }
        
        private Volume[] GetVolumes()
        {
            var brain = Camera.main.GetComponent<CinemachineBrain>();
            if (!brain)
            {
                Logger.LogError("CinemachineBrain no found on " + Camera.main + ".");
                return null;
            }

            if (brain.ActiveVirtualCamera == null)
            {
                Logger.LogError("Active Virtual Camera no found from CinemachineBrain.");
                return null;
            }
            
            var activeVirtualCamera = brain.ActiveVirtualCamera;
            return activeVirtualCamera.VirtualCameraGameObject.GetComponentsInChildren<Volume>(true);
        }

        /// <summary>
        /// Returns null after logging when the main camera has no CinemachineBrain or no active
        /// virtual camera.
        /// </summary>
        private Volume AddVolume(int priority = 0)
        {
            var brain = Camera.main.GetComponent<CinemachineBrain>();
            if (!brain)
            {
                Logger.LogError("CinemachineBrain no found on " + Camera.main + ".");
                return null;
            }

            if (brain.ActiveVirtualCamera == null)
            {
                Logger.LogError("Active Virtual Camera no found from CinemachineBrain.");
                return null;
            }
            
            var activeVirtualCamera = brain.ActiveVirtualCamera;
            var result = activeVirtualCamera.VirtualCameraGameObject.AddComponent<Volume>();
            result.priority = priority;
            return result;
        }
    }
}
