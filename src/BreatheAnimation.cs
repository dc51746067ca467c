/*
 * Scales the object between 1 and maxScale on X and Y by two curves sampled at a looping phase t,
 * which starts at a random value and advances one cycle per period seconds.
 */
using UnityEngine;

// Scale animation with animation curves
public class BreatheAnimation : MonoBehaviour
{
    public float maxScale=1.5f;
    public float period=1;
    public AnimationCurve animationCurveX;
    public AnimationCurve animationCurveY;

    private float t=0;

    private void Start()
    {
        t=Random.Range(0, 1f);
    }

    void Update()
    {
        float scalex = Mathf.Lerp(1, maxScale, animationCurveX.Evaluate(t));
        float scaley = Mathf.Lerp(1, maxScale, animationCurveY.Evaluate(t));

        transform.localScale = new Vector3(scalex, scaley, 1);

        t += Time.deltaTime / period;

        // Resetting to 0 instead of subtracting 1 drops the overshoot from the last frame.
        if (t > 1)
        {
            t = 0;
        }
    }
}
