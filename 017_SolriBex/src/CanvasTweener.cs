/*
 * Abstract base for tweening a UI element through its CanvasGroup. Awake calls Init, which adds a
 * CanvasGroup if none exists. The parameterless PlayForward and PlayReverse pass a null end
 * callback to virtual overloads that subclasses fill in.
 */
using System;
using DG.Tweening;
using UnityEngine;

public abstract class CanvasTweener : MonoBehaviour
{
    #region ZCONFIG
    private CanvasGroup myCanvas;
    public float duration = 0.3f;
    public Ease ease;
    public AnimationCurve customEase;
    /// <summary>
    /// Looks up the CanvasGroup on first access and caches it.
    /// </summary>
    public CanvasGroup MyCanvas { get => myCanvas ? myCanvas : myCanvas = gameObject.GetComponent<CanvasGroup>(); set => myCanvas = value; }
    #endregion

    void Awake()
    {
        Init();
    }

    public virtual void Init()
    {
        if (!MyCanvas)
        {
            MyCanvas = gameObject.AddComponent<CanvasGroup>();
        }
    }

    public void PlayForward()
    {
        PlayForward(null);
    }

    public void PlayReverse()
    {
        PlayReverse(null);
    }

    public virtual void PlayForward(Action OnEnd)
    {
        
    }
    public virtual void PlayReverse(Action OnEnd)
    {

    }
}
