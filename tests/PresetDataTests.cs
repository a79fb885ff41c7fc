using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolriBex.DataManagement.Data;
using UnityEngine;
using VelreLin.Utility.Serialization;
using Xunit;

namespace Program.Tests
{
    public class PresetDataTests : EngineTest
    {
        /// <summary>
        /// Each preset class, filled with values unlike its defaults, goes to JSON through its own Serialize where it has one,
        /// holds every member under the key its attribute names, comes back (through its own Deserialize) with the same values,
        /// and Copy() gives an object of the same type that writes the same JSON.
        /// </summary>
        [Fact]
        public void PresetData_RoundTripsUnderItsKeys_AndCopiesEqual()
        {
            JsonSettings.Apply();
            try
            {
                var types = new[]
                {
                    typeof(CollectionData), typeof(CollectionCameraData), typeof(CollectionDojoCameraData), typeof(SolriBexShaderData),
                    typeof(UserData), typeof(UserDatas), typeof(RecordStudioData), typeof(RecordStudioBatchData),
                    typeof(AmbienceData), typeof(AmbienceLightData), typeof(CharacterPresetData), typeof(CharacterPresetDataItem),
                };
                var faults = new List<string>();
                foreach (var type in types)
                {
                    try
                    {
                    var filler = new DataFiller();
                    object data = filler.Fill(type, Activator.CreateInstance(type));
                    string json = Write(type, data);
                    var written = JObject.Parse(json);

                    foreach (var (member, key) in DataFiller.JsonMembers(type))
                    {
                        Assert.True(written.ContainsKey(key), type.Name + " lacks key " + key);
                        Assert.True(JToken.DeepEquals(JToken.FromObject(DataFiller.Get(member, data), JsonSerializer.CreateDefault()), written[key]), type.Name + "." + key);
                    }

                    object back = Read(type, json);
                    Assert.IsType(type, back);
                    Assert.Equal(json, Write(type, back));

                    var copyMethod = type.GetMethod("Copy", Type.EmptyTypes);
                    if (copyMethod == null) continue;
                    object copy = copyMethod.Invoke(data, null);
                    Assert.IsType(type, copy);
                    Assert.Equal(json, Write(type, copy));
                    }
                    catch (Exception e)
                    {
                        faults.Add(type.Name + ": " + (e.InnerException ?? e).Message);
                    }
                }
                Assert.True(faults.Count == 0, string.Join("\n", faults));
            }
            finally
            {
                JsonConvert.DefaultSettings = null;
            }
        }

        /// <summary>A collection file's head camera settings load into the head camera, and the body's into the body camera.</summary>
        [Fact]
        public void CollectionData_LoadsHeadAndBodyCameraUnderTheirOwnKeys()
        {
            var data = JsonConvert.DeserializeObject<CollectionData>("{\"camera_head\":{\"zoom_default\":2},\"camera_body\":{\"zoom_default\":20}}");
            Assert.Equal(2, data.CameraHead.ZoomDefault);
            Assert.Equal(20, data.CameraBody.ZoomDefault);
        }

        private static string Write(Type type, object data)
        {
            var own = type.GetMethod("Serialize", new[] { typeof(Formatting) });
            return own != null ? (string)own.Invoke(data, new object[] { Formatting.None }) : JsonConvert.SerializeObject(data);
        }

        private static object Read(Type type, string json)
        {
            var own = type.GetMethod("Deserialize", BindingFlags.Public | BindingFlags.Static, new[] { typeof(string) });
            return own != null ? own.Invoke(null, new object[] { json }) : JsonConvert.DeserializeObject(json, type);
        }
    }
}
