/*
 * Holds the lip-sync profiles and gives a uLipSync component the profile at a chosen index,
 * falling back to a default profile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLipSync;

namespace SolriBex.Dojo
{
    public class LipsyncProfileManager : Singleton<LipsyncProfileManager>
    {
        [SerializeField]
        private List<Profile> _lipsyncProfiles = new();
        [SerializeField]
        private Profile _defaultLipsyncProfile;

        public void AssignLipsyncProfile(uLipSync.uLipSync uLipSyncControl, int profileIndex)
        {
            // Gives null for a negative or out-of-range index or a null entry, so the default
            // profile is used in those cases.
            Profile curProfile = _lipsyncProfiles.ElementAtOrDefault(profileIndex);
            uLipSyncControl.profile = curProfile ?? _defaultLipsyncProfile;
        }
    }
}
