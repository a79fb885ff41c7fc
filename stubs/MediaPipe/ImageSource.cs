// Stand-in for the MediaPipe Unity plugin's image sources (webcam source and the sample's provider); they hold the chosen camera and resolution and capture nothing.
using System;

namespace Mediapipe.Unity
{
    public abstract class ImageSource
    {
        /// <summary>A capture size and frame rate.</summary>
        [Serializable]
        public struct ResolutionStruct
        {
            public int width;
            public int height;
            public double frameRate;

            public ResolutionStruct(int width, int height, double frameRate)
            {
                this.width = width;
                this.height = height;
                this.frameRate = frameRate;
            }
        }

        public ResolutionStruct resolution { get; protected set; }

        /// <summary>Chooses the device to capture from, by its index among the available ones.</summary>
        public abstract void SelectSource(int sourceId);
    }

    /// <summary>A webcam as an image source.</summary>
    public class WebCamSource : ImageSource
    {
        private readonly ResolutionStruct[] availableResolutions;

        public int preferableDefaultWidth { get; }

        /// <summary>The index of the chosen device, or -1 before one is chosen.</summary>
        public int sourceId { get; private set; } = -1;

        /// <summary>Starts at the listed resolution whose width is closest to the preferred width.</summary>
        public WebCamSource(int preferableDefaultWidth, ResolutionStruct[] defaultAvailableResolutions)
        {
            this.preferableDefaultWidth = preferableDefaultWidth;
            availableResolutions = defaultAvailableResolutions ?? new ResolutionStruct[0];
            if (availableResolutions.Length > 0)
            {
                var best = availableResolutions[0];
                foreach (var r in availableResolutions)
                {
                    if (Math.Abs(r.width - preferableDefaultWidth) < Math.Abs(best.width - preferableDefaultWidth)) best = r;
                }
                resolution = best;
            }
        }

        public override void SelectSource(int sourceId)
        {
            if (sourceId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceId));
            }
            this.sourceId = sourceId;
        }
    }
}

namespace Mediapipe.Unity.Sample
{
    public enum ImageSourceType
    {
        WebCam = 0,
        Image = 1,
        Video = 2,
    }

    /// <summary>The sample's one place that holds the image sources and says which one is in use.</summary>
    public static class ImageSourceProvider
    {
        private static WebCamSource webCamSource;

        public static ImageSourceType CurrentSourceType { get; private set; }

        public static ImageSource ImageSource { get; private set; }

        public static void Initialize(WebCamSource webCamSource)
        {
            ImageSourceProvider.webCamSource = webCamSource;
        }

        /// <summary>Makes the source of that type the one in use; a type with no source set up leaves none in use.</summary>
        public static void Switch(ImageSourceType imageSourceType)
        {
            CurrentSourceType = imageSourceType;
            ImageSource = imageSourceType == ImageSourceType.WebCam ? webCamSource : null;
        }
    }
}
