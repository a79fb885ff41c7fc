/*
 * Bundles what one avatar render needs: a collection configuration, the traits to render, an
 * optional spawn point and three optional callbacks (a traits check, all additional assets loaded,
 * and an error message). The constructor only stores its arguments.
 */
using UnityEngine;
using Loyalty;

namespace SolriBex.Manager
{
    [System.Serializable]
    public class RenderRequest
    {
        /// <summary>
        /// Where to spawn this avatar.
        /// </summary>
        public Transform spawnPoint;

        public CollectionConfiguration config;
        public TraitsData data;

        public System.Action<TraitsData> onCheck;
        public System.Action<CharacterEntity, CollectionConfiguration> onAllAdditionalAssetLoaded;
        public System.Action<string> onError;

        /// <summary>
        /// Nothing is checked here, so a null configuration or traits object is stored as given.
        /// </summary>
        public RenderRequest(CollectionConfiguration configuration, TraitsData traitsData, System.Action<TraitsData> onCheck = null, System.Action<CharacterEntity, CollectionConfiguration> onAllAdditionalAssetLoaded = null, System.Action<string> onError = null, Transform spawnPoint = null)
        {
            this.config = configuration;
            this.data = traitsData;
            this.onCheck = onCheck;
            this.onAllAdditionalAssetLoaded = onAllAdditionalAssetLoaded;
            this.onError = onError;
            this.spawnPoint = spawnPoint;
        }
    }
}
