using System.Linq;
using UnityEngine;

namespace SolriBex.Utilities
{
    public class WebCamSourceExt
    {
        public static WebCamDevice[] Devices()
        {
            // Devices whose name contains "tordelio" in any case are filtered out. Indexes refer
            // to this filtered array, not to WebCamTexture.devices.
            return WebCamTexture.devices.Where(device => !device.name.ToLower().Contains("tordelio")).ToArray();
        }
        
        public static int GetfirstCam()
        {
            var devices = Devices();

            // Returns the index of the first device with "face" or "integrated" in its name, or -1
            // when none matches.
            for (int camIndex = 0; camIndex < devices.Length; camIndex++)
            {
                if (devices[camIndex].name.ToLower().Contains("face") || devices[camIndex].name.ToLower().Contains("integrated"))
                {
                        Debug.Log(camIndex + " Device: " + devices[camIndex].name);
                        return camIndex;
                }
            }

            return -1;
        }
    }
}
