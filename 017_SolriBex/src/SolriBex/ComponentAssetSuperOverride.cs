/*
 * Switches between alternative sets of objects according to SuperOverride values. Init renames
 * this object after its parent and records, for each setting, which objects to toggle.
 * ForceSuperOverrides turns every setting off, then turns on the settings whose value appears in
 * the requested list. If nothing matched, it turns on the settings tagged None instead. Init must
 * run before ForceSuperOverrides, because SubAssets is only built there.
 */
using System.Collections.Generic;
using System.Linq;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using VelreLin.Extension;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SolriBex
{
    public class ComponentAssetSuperOverride : MonoBehaviour
    {
        [SerializeField] private SelfOverrideData[] settings;

        public void Init()
        {
            // Reads the parent's name, so the object has to have a parent when Init runs.
            gameObject.name = transform.parent.gameObject.name + "-SuperOverride";

            foreach (var setting in settings)
            {
                setting.SubAssets = new List<GameObject>();
                foreach (Transform child in setting.goTarget.transform)
                {
                    var smrs = child.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                    // A direct child with no skinned meshes is toggled itself. Otherwise each
                    // renderer's object is toggled instead of the child. For example, a "Jacket"
                    // child holding two skinned meshes adds those two objects and not "Jacket".
                    if (smrs == null || smrs.Length == 0)
                        setting.SubAssets.Add(child.gameObject);
                    else
                        setting.SubAssets.AddRange(smrs.Select(a => a.gameObject));
                }
            }
        }

        public void ForceSuperOverrides(List<SuperOverride> superOverrides)
        {
            ClearSuperOverride();

            var enabled = false;
            // One requested value can activate several settings. Duplicate values just reactivate
            // objects that are already on.
            foreach (var superOverride in superOverrides)
                foreach (var setting in settings)
                    if (superOverride == setting.SuperOverride)
                    {
                        SetSettingState(setting, true);
                        enabled = true;
                    }

            // if found none
            if (enabled) return;

            // Fallback: when the list is empty or, for example, [Winter] matches no setting, the
            // settings tagged None are activated.
            foreach (var setting in settings)
                if (setting.SuperOverride == SuperOverride.None)
                    SetSettingState(setting, true);
        }

        private void ClearSuperOverride()
        {
            foreach (var setting in settings)
                SetSettingState(setting, false);
        }

        private void SetSettingState(SelfOverrideData data, bool state)
        {
            // The target and each recorded sub-object are set separately, so sub-objects that were
            // switched off on their own are restored as well.
            data.goTarget.SetActive(state);
            foreach (var subAsset in data.SubAssets)
                subAsset.SetActive(state);
        }
    }
}
