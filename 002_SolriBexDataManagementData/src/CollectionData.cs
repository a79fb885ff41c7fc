/*
 * Holds per-collection display settings read from JSON: outline width, shader setting, a field of
 * view, head and body camera presets, and camera rigs for each orientation. Field initializers
 * supply defaults, so keys missing from the JSON keep them. Under default Newtonsoft settings the
 * existing camera presets are filled in rather than replaced. Their code-only ranges therefore
 * survive, and only the default position and zoom change. The collection name is stored as text
 * and exposed as an NFTGroup, and both serializer hooks go through DataCheckAndFix.
 */
using System;
using SolriBex.DataManagement.Enum;
using Newtonsoft.Json;
using UnityEngine;
namespace SolriBex.DataManagement.Data
{
    /// <summary>
    /// Class to store any data related to a NFT Collection
    /// </summary>
    [Serializable]
    public class CollectionData
    {
        /// <summary>
        /// Raw enum name as it appears in the JSON; read and write it through Collection.
        /// </summary>
        [JsonProperty("collection")]
        string collection;

        [JsonProperty("shader_outline_width")]
        public float ShaderOutlineWidth;

        [JsonProperty("shader_setting")]
        public SolriBexShaderData ShaderSetting = new SolriBexShaderData();

        [JsonProperty("camera_fov")]
        public float CameraFOV = 15;

        /// <summary>
        /// Head preset: zoom starts at 3 within 1 to 30, and height starts at 0 within 0 to 3.
        /// </summary>
        [JsonProperty("camera_head")]
        public CollectionCameraData CameraHead = new CollectionCameraData(){
            PosYDefault = 0,
            PosYRange = new Vector2(0, 3),
            RotationY=0,
            RotationYRange =  new Vector2(-120, 120f),
            ZoomDefault=3,
            ZoomRange = new Vector2(1, 30f),
        };

        /// <summary>
        /// Body preset starts farther out, with zoom 12 within 3 to 150, and its height may go
        /// below zero, from -3 to 3.
        /// </summary>
        [JsonProperty("camera_body")]
        public CollectionCameraData CameraBody = new CollectionCameraData(){
            PosYDefault = 0,
            PosYRange = new Vector2(-3, 3),
            RotationY=0,
            RotationYRange =  new Vector2(-120, 120f),
            ZoomDefault=12,
            ZoomRange = new Vector2(3, 150f),
        };

        /// <summary>
        /// Landscape and portrait start with the same values but are separate objects, so either
        /// can be changed without touching the other.
        /// </summary>
        [JsonProperty("fcam_data")]
        public CollectionDojoCameraData DojoCameraData = new CollectionDojoCameraData
        {
            LandscapeData = new DojoCameraData
            {
                Fov = 45,
                ZoomAmount = 0.5f,
                NearClip = 0.2f,
                FarClip = 500.0f,
                MinZoomOffset = -0.75f,
                MaxZoomOffset = 0.25f,
                TopRigHeight = 0.4f,
                TopRigRadius = 0.82f,
                MiddleRigHeight = -0.15f,
                MiddleRigRadius = 1.5f,
                BottomRigHeight = -1.32f,
                BottomRigRadius = 1.0f,
                RightFocusX = -0.5f,
                LeftFocusX = 0.5f
            },
            PotraitData = new DojoCameraData
            {
                Fov = 45,
                NearClip = 0.2f,
                FarClip = 500.0f,
                ZoomAmount = 0.5f,
                MinZoomOffset = -0.75f,
                MaxZoomOffset = 0.25f,
                TopRigHeight = 0.4f,
                TopRigRadius = 0.82f,
                MiddleRigHeight = -0.15f,
                MiddleRigRadius = 1.5f,
                BottomRigHeight = -1.32f,
                BottomRigRadius = 1.0f,
                RightFocusX = -0.5f,
                LeftFocusX = 0.5f
            }
        };

        public CollectionData()
        {
        }

        [JsonIgnore]
        public NFTGroup Collection
        {
            get
            {
                try { 
                    // Enum.Parse is case-sensitive and also accepts numeric text. A null or
                    // unknown name throws, which is caught and logged, and the enum's zero value
                    // is returned.
                    return (NFTGroup)System.Enum.Parse(typeof(NFTGroup), collection);
                }
                catch
                {
                    Debug.LogError("Can't parse NFTGroup from '" + collection + "'");
                    return (NFTGroup)0;
                }
            }
            set
            {
                collection = value.ToString();
            }
        }

        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            DataCheckAndFix();
        }
        [System.Runtime.Serialization.OnSerializing]
        void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            DataCheckAndFix();
        }
        void DataCheckAndFix()
        {
        }


        /// <summary>
        /// Camera and shader settings are copied separately. DojoCameraData is assigned by
        /// reference, so the copy and the source share that object.
        /// </summary>
        public CollectionData Copy()
        {
            // Collection goes through the property. If the stored name cannot be parsed, an error
            // is logged and the copy gets the zero value's name instead of the original text.
            return new CollectionData {
                Collection = Collection,
                ShaderOutlineWidth = ShaderOutlineWidth,
                CameraFOV = CameraFOV,
                CameraBody = CameraBody.Copy(),
                CameraHead = CameraHead.Copy(),
                DojoCameraData = DojoCameraData,
                ShaderSetting = ShaderSetting.Copy(),
            };
        }
    }
}
