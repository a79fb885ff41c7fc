    /*
     * Equips prefabs from a list one at a time on a MagicaDresser, for stepping through assets.
     * Next and Previous move a shared index, wrapping at either end, and then call Attach. Attach
     * clears earlier attachables before equipping the current entry. All three do nothing on an
     * empty list.
     */
    using SolriBex.Viewer;
    using System.Collections.Generic;
    using UnityEngine;
    
    namespace Loyalty
    {
        public class AssetCheckDresser : MonoBehaviour
        {
            public List<GameObject> assets = new List<GameObject>();
            public MagicaDresser dresser;
            /// <summary>
            /// Starts at 0, so calling Attach before any Next equips the first asset.
            /// </summary>
            private int index;
        
            public void Next()
            {
                if (assets.Count > 0)
                {
                    index++;
                    if (index >= assets.Count) index = 0;
        
                    this.Attach();
                }    
            }
        
            public void Previous()
            {
                if (assets.Count > 0)
                {
                    index--;
                    if (index < 0) index = assets.Count - 1;
        
                    this.Attach();
                }
            }
        
            public void Attach()
            {
                if (assets.Count > 0)
                {
                    dresser.ResetAttachable();
                    dresser.Equip(assets[index]);
                }
            }
        }
    }
