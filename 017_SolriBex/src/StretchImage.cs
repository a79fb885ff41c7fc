using UnityEngine;
using UnityEngine.UI;


public class StretchImage : MonoBehaviour
{
    private Image image;

    void Start()
    {
        image = GetComponent<Image>();
        StretchToFit();
    }

    /// <summary>
    /// Expects image.sprite to be set. Example: a 1000x500 sprite (aspect 2) on a 1920x1080 screen
    /// gives a scaled height of 960, which fits, so the result is (1000 * 1, 500 * 960/1080) =
    /// (1000, 444.4).
    /// </summary>
    void StretchToFit()
    {
        if (image == null)
        {
            Debug.LogWarning("Image component not found.");
            return;
        }

        RectTransform imageRectTransform = image.rectTransform;


        // With both anchors at the parent's centre, the sizeDelta set below is used as an
        // absolute size.
        imageRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        imageRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        imageRectTransform.pivot = new Vector2(0.5f, 0.5f);

        // Calculate the aspect ratio and scale factor
        float imageAspect = image.sprite.rect.width / image.sprite.rect.height;
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        float spriteWidth = image.sprite.rect.width;
        float spriteHeight = image.sprite.rect.height;

        // Calculate the scaled width and height
        float scaledWidth = screenWidth;
        float scaledHeight = screenWidth / imageAspect;

        // If the height exceeds the screen height, adjust the width instead
        if (scaledHeight > screenHeight)
        {
            // The screen is too short for a full-width fit, so height becomes the limit and width
            // follows the aspect.
            scaledHeight = screenHeight;
            scaledWidth = screenHeight * imageAspect;
        }

        // Apply the calculated size
        imageRectTransform.sizeDelta = new Vector2(spriteWidth * (scaledWidth / screenWidth),
            spriteHeight * (scaledHeight / screenHeight)
        );
    }
}
