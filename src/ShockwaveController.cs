/*
 * Plays a one-shot shockwave. Shock initializes the component if needed, then a coroutine runs
 * Anims.Lerp over duration. Each step sets the X and Y scale to scaleAnimation times finalScale
 * and the sprite alpha to alphaAnimation. When the animation ends, the GameObject is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShockwaveController : MonoBehaviour
{
    public float duration = 3;
    public float finalScale = 10;
    public AnimationCurve scaleAnimation;
    public AnimationCurve alphaAnimation;

    SpriteRenderer renderer;
    Anims.Colorable colorable;
    bool inited;

    void Start(){
        Init();
    }

    /// <summary>
    /// The guard lets Shock run before Start, for example right after instantiation, without
    /// initializing twice.
    /// </summary>
    void Init(){
        if(inited) return;

        renderer = GetComponent<SpriteRenderer>();
        colorable = new Anims.Colorable(renderer);
        inited = true;
    }

    internal void Shock()
    {
        Init();
        StartCoroutine(DoShock());
    }

    IEnumerator DoShock(){
        yield return Anims.Lerp(0, 1, duration, true, (t) => {
            // Example: a curve value of 0.5 with finalScale 10 gives a scale of 5.
            var scale = scaleAnimation.Evaluate(t) * finalScale;
            var  alpha = alphaAnimation.Evaluate(t);
            colorable.alpha = alpha;
            transform.localScale = new Vector3(scale, scale, 1);
        });
        Destroy(gameObject);
    }
}
