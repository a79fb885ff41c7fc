using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(AspectRatioFitter))]
public class PreserveAspectImage : MonoBehaviour
{
    private Image image;
    private RectTransform rectTransform;
    private AspectRatioFitter aspectRatioFitter;

    void Awake()
    {
        image = GetComponent<Image>();
        rectTransform = GetComponent<RectTransform>();
        aspectRatioFitter = GetComponent<AspectRatioFitter>();
    }

    void Start()
    {
        AdjustImageSize();
    }

    void Update()
    {
        // Recomputed every frame, so a resolution change is picked up without any event.
        AdjustImageSize(); // Update on resolution change
    }

    private void AdjustImageSize()
    {
        if (image.sprite == null) return;

        // Update the aspect ratio to preserve the original image's ratio
        aspectRatioFitter.aspectRatio = image.sprite.bounds.size.x / image.sprite.bounds.size.y;

        // Calculate screen aspect ratio
        float screenAspect = (float)Screen.width / (float)Screen.height;
        // Example: a 1920x1080 screen (1.78) and a 4:3 image (1.33) give 1440x1080, the full
        // screen height.
        float imageAspect = image.sprite.bounds.size.x / image.sprite.bounds.size.y;

        // Fit the image proportionally based on width or height, depending on screen aspect
        if (screenAspect > imageAspect)
        {
            // Fit to height
            rectTransform.sizeDelta = new Vector2(Screen.height * imageAspect, Screen.height);
        }
        else
        {
            // Fit to width
            rectTransform.sizeDelta = new Vector2(Screen.width, Screen.width / imageAspect);
        }
    }
}
