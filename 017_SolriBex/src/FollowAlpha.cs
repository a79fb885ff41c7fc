/*
 * Copies a source CanvasGroup's alpha onto this object's CanvasGroup every frame, skipping frames
 * while either is missing.
 */
using UnityEngine;

public class FollowAlpha : MonoBehaviour
{
    public CanvasGroup toFollow;
    private CanvasGroup my;

    void Start()
    {
        my = GetComponent<CanvasGroup>();
    }

    void Update()
    {
        if (!toFollow)
            return;

        if (!my)
            return;

        my.alpha = toFollow.alpha;
    }
}
