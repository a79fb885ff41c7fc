/*
 * Shows a one-time tooltip that fades in on enable unless its PlayerPrefs key is already 1, and
 * that fades out and destroys itself when tapped.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class TooltipUI : MonoBehaviour
{
    private CanvasTweenerAlpha tweener;
    private Button button;
    public string key; 
    private void Awake()
    {
        button = GetComponent<Button>();
        tweener = GetComponent<CanvasTweenerAlpha>();
        button.onClick.AddListener(OnTap);
    }

    private void OnEnable()
    {
        // GetInt returns 0 for a missing key, so the tooltip shows until it has been tapped once.
        if (PlayerPrefs.GetInt(key) == 1)
        {
            return;
        }

        tweener.MyCanvas.alpha = 0;
        tweener.PlayForward();
    }

    private void OnDestroy()
    {
        button.onClick.RemoveAllListeners();
    }

    public void OnTap()
    {
        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();
        // Destruction waits for the reverse fade to run its completion callback.
        tweener.PlayReverse(()=>
        {
            Destroy(gameObject);
        });
    }
}
