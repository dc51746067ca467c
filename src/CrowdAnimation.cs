/*
 * Offsets a UI element from the anchored position it had in Awake by two curves scaled by
 * amplitudes, and can drive the alpha of its Image. A coroutine from Anims.RepeatEnumerator calls
 * back with t, and each callback samples all three curves at the same looping phase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Use it to crowd or collapsed pieces following a movement indicated by animation curve
/// </summary>
public class CrowdAnimation : MonoBehaviour
{

    public bool animateOnStart=true;
    public bool animateOnEnable = false;

    [Header("Duration")]
    public float curveDuration;
    public float totalAnimDuration;

    [Header("Vertical")]
    public AnimationCurve verticalCurve;
    public float verticalAmplitude=100;

    [Header("Horizontal")]
    public AnimationCurve horizontalCurve;
    public float horizontalAmplitude=100;

    [Header("Alpha")]
    public bool alphaActive=false;
    public AnimationCurve alphaCurve;
    public float alphaAmplitude=1;

    private RectTransform rectTransform;
    private Vector2 ogAnchorPosition;
    private Anims.Colorable colorable;
    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // The base position is captured once, so every frame offsets from the same origin and
        // offsets do not pile up.
        ogAnchorPosition= rectTransform.anchoredPosition;
        if(TryGetComponent(out UnityEngine.UI.Image img))
        {
            // Alpha only works when the object has an Image; otherwise colorable stays null and
            // the alpha step is skipped.
            colorable = new Anims.Colorable(img);
        }
        if(animateOnStart)
            StartAnimation();
    }
    private void OnEnable()
    {
        if (animateOnEnable)
            StartAnimation();
    }
    private void StartAnimation()
    {
        StartCoroutine(DoStartAnimation());
    }

    private IEnumerator DoStartAnimation()
    {
        return Anims.RepeatEnumerator(totalAnimDuration, delegate (float t)
        {
            // The callback's t is read as a fraction of totalAnimDuration and turned into a count
            // of curve cycles, and only the fractional part is kept. For example, total 4, curve 1
            // and t=0.6 give 2.4, so the curves are sampled at 0.4.
            float tCurve = (t*totalAnimDuration) / curveDuration;
            tCurve = tCurve - Mathf.Floor(tCurve);
            float animY = verticalCurve.Evaluate(tCurve);
            float animX = horizontalCurve.Evaluate(tCurve);
            float animAlfa = alphaCurve.Evaluate(tCurve);
            rectTransform.anchoredPosition = new Vector2(ogAnchorPosition.x + animX * horizontalAmplitude, ogAnchorPosition.y + animY * verticalAmplitude);
            if (alphaActive && colorable!=null)
            {
                colorable.alpha = animAlfa * alphaAmplitude;
            }
            return false;
        });
    }
}
