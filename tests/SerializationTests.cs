using Newtonsoft.Json;
using UnityEngine;
using VelreLin.Utility.Serialization;
using Xunit;

namespace Program.Tests
{
    public class SerializationTests : EngineTest
    {
        public class Swatch
        {
            public Color Tint;
            public string Note;
        }

        [Fact]
        public void JsonSettings_ColorRoundTripsAndNullsAreLeftOut()
        {
            JsonSettings.Apply();
            try
            {
                var json = JsonConvert.SerializeObject(new Swatch { Tint = new Color(0.25f, 0.5f, 0.75f, 0.5f) });
                var back = JsonConvert.DeserializeObject<Swatch>(json);

                Assert.DoesNotContain("Note", json);
                Assert.Equal(new Color(0.25f, 0.5f, 0.75f, 0.5f), back.Tint);
            }
            finally
            {
                JsonConvert.DefaultSettings = null;
            }
        }
    }
}
