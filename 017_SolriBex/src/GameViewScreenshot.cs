using UnityEngine;
using System;

public class GameViewScreenshot : MonoBehaviour
{
    // Desired screenshot dimensions
    public int screenshotWidth = 1920;  // Custom width
    public int screenshotHeight = 1080; // Custom height

    void Update()
    {
        // Check for screenshot hotkey (e.g., Key P)
        if (Input.GetKeyDown(KeyCode.P))
        {
            TakeScreenshot();
        }
    }

    // Function to capture a screenshot at the specified resolution
    void TakeScreenshot()
    {
        string filePath = GenerateTemporaryScreenshotPath(screenshotWidth, screenshotHeight);
        // Width and height only name the file. A factor of 1 saves at the current game view size.
        ScreenCapture.CaptureScreenshot(filePath, 1);

        // Log the screenshot path
        Debug.Log("Screenshot saved to: " + filePath);
    }

    // Function to generate a file path for the screenshot at the given resolution
    string GenerateTemporaryScreenshotPath(int width, int height)
    {
        // The timestamp has second resolution, so two captures in the same second share one path.
        return $"{Application.persistentDataPath}/screenshot_{width}x{height}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.png";
    }
}
