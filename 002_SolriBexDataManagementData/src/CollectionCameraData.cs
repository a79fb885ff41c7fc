/*
 * Holds camera settings for one view. Only the default vertical position and the default zoom are
 * read from or written to JSON. The ranges, field of view and Y rotation are set in code and
 * skipped by the serializer. The Runtime fields hold the live values. After each deserialization
 * they are reset to the defaults, and Copy carries every field, runtime ones included.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace SolriBex.DataManagement.Data
{
    [Serializable]
    public class CollectionCameraData
    {
        [JsonProperty("pos_y_default")]
        public float PosYDefault;
        [JsonIgnore]
        public Vector2 PosYRange;

        [JsonIgnore]
        public float FieldOfView = 15f;

        [JsonIgnore]
        public float RotationY;
        [JsonIgnore]
        public Vector2 RotationYRange;

        [JsonProperty("zoom_default")]
        public float ZoomDefault;
        [JsonIgnore]
        public Vector2 ZoomRange;

        [JsonIgnore] public float RuntimePosY;
        [JsonIgnore] public float RuntimeRotationY;
        [JsonIgnore] public float RuntimeZoom;

        /// <summary>
        /// Every field is a float or a Vector2 struct, so the copy shares no state with the source.
        /// </summary>
        public CollectionCameraData Copy()
        {
            return new CollectionCameraData
            {
                FieldOfView = FieldOfView,
                PosYDefault = PosYDefault,
                PosYRange = PosYRange,
                RotationY = RotationY,
                RotationYRange = RotationYRange,
                ZoomDefault = ZoomDefault,
                ZoomRange = ZoomRange,
                RuntimePosY = RuntimePosY,
                RuntimeRotationY = RuntimeRotationY,
                RuntimeZoom = RuntimeZoom,
            };
        }

        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            RuntimePosY = PosYDefault;
            // The live rotation restarts at 0, not at RotationY, so a configured RotationY is not
            // applied here.
            RuntimeRotationY = 0;
            RuntimeZoom = ZoomDefault;
        }
    }
}
