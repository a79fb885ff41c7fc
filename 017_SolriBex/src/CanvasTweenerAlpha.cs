/*
 * Fades the CanvasGroup's alpha toward targetForward (default 1) or targetReverse (default 0) over
 * duration using ZalroVia.Utilities.PlayTo. The OnEnd callback is passed through to PlayTo.
 */
using System;
using ZalroVia;
using UnityEngine;

public class CanvasTweenerAlpha : CanvasTweener
{
    public override void Init()
    {
        base.Init();

        
    }

    public float targetForward = 1;
    public float targetReverse;

    public override void PlayForward(Action OnEnd)
    {
        base.PlayForward(OnEnd);
        // Setting ease to INTERNAL_Custom switches to the customEase AnimationCurve instead of a
        // preset ease.
        if(ease != DG.Tweening.Ease.INTERNAL_Custom)
        ZalroVia.Utilities.PlayTo(MyCanvas,duration,targetForward,OnEnd, ease);
        else
        ZalroVia.Utilities.PlayTo(MyCanvas,duration,targetForward,OnEnd, customEase);
    }
    

    public override void PlayReverse(Action OnEnd)
    {
        base.PlayReverse(OnEnd);
        if(ease != DG.Tweening.Ease.INTERNAL_Custom)
        ZalroVia.Utilities.PlayTo(MyCanvas,duration,targetReverse,OnEnd,ease);
        else
        ZalroVia.Utilities.PlayTo(MyCanvas,duration,targetReverse,OnEnd,customEase);
    }
}
