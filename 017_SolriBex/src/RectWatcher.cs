/*
 * Raises OnTargetRectChanged whenever the target RectTransform's rect differs from the last one
 * seen, in edit mode as well as in play.
 */
using UnityEngine;
using UnityEngine.Events;
[ExecuteAlways]
public class RectWatcher : MonoBehaviour
{
    public RectTransform target;
    [SerializeField]
    private Rect oldRect;
    public UnityEvent OnTargetRectChanged;
    private void Start()
    {
        // Negative sentinel values differ from a real rect, so the first Update with a target
        // fires the event.
        oldRect = new Rect(-99, -99, -99, -99);
    }

    // Update is called once per frame
    void Update()
    {
        if (target == null)
            return;

        if (target.rect == oldRect)
            return;

        oldRect = target.rect;
        OnTargetRectChanged?.Invoke();
    }
}
