/*
 * Links a super-override choice to a target object and its sub-asset objects for Unity
 * serialization.
 */
using System;
using System.Collections.Generic;
using SolriBex.DataManagement.Enum;
using UnityEngine;

namespace SolriBex.DataManagement.Data
{
    [Serializable]
    public class SelfOverrideData
    {
        public SuperOverride SuperOverride;
        public GameObject goTarget;
        /// <summary>
        /// HideInInspector only hides the list in the Inspector. Unity still serializes it.
        /// </summary>
        [HideInInspector]
        public List<GameObject> SubAssets;
    }
}
