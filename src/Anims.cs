using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small tweens: fades, colour changes, moves and generic lerp loops. Fire-and-forget methods run
/// their coroutine on the MonoBehaviour passed in; the others return an IEnumerator to yield.
/// </summary>
public static class Anims
{
    /// <summary>
    /// One alpha over a SpriteRenderer, a UI Image or a CanvasGroup.
    /// </summary>
    public class Colorable
    {
        private readonly SpriteRenderer spriteRenderer;
        private readonly Image image;
        private readonly CanvasGroup canvasGroup;
        private readonly Component target;

        public Colorable(SpriteRenderer spriteRenderer)
        {
            this.spriteRenderer = spriteRenderer;
            target = spriteRenderer;
        }

        public Colorable(Image image)
        {
            this.image = image;
            target = image;
        }

        public Colorable(CanvasGroup canvasGroup)
        {
            this.canvasGroup = canvasGroup;
            target = canvasGroup;
        }

        /// <summary>
        /// Reads and writes only the alpha; a renderer's or image's rgb is kept.
        /// </summary>
        public float alpha
        {
            get
            {
                if (spriteRenderer != null) return spriteRenderer.color.a;
                if (image != null) return image.color.a;
                return canvasGroup.alpha;
            }
            set
            {
                if (spriteRenderer != null)
                {
                    Color c = spriteRenderer.color;
                    c.a = value;
                    spriteRenderer.color = c;
                }
                else if (image != null)
                {
                    Color c = image.color;
                    c.a = value;
                    image.color = c;
                }
                else
                {
                    canvasGroup.alpha = value;
                }
            }
        }

        /// <summary>
        /// False once the wrapped component has been destroyed.
        /// </summary>
        internal bool exists => target;

        internal GameObject gameObject => target.gameObject;
    }

    #region Fades and colour

    /// <summary>
    /// After delay, fades alpha from from to to over duration (0 sets it at once). At the end
    /// transformInactive switches the target's object off and destroy destroys it. A target
    /// destroyed mid-fade just ends the fade.
    /// </summary>
    public static Coroutine ChangeAlpha(MonoBehaviour host, Colorable target, float from, float to, float duration, float delay = 0f, bool transformInactive = false, bool destroy = false)
    {
        return host.StartCoroutine(DoChangeAlpha(target, from, to, duration, delay, transformInactive, destroy));
    }

    public static Coroutine ChangeAlpha(MonoBehaviour host, SpriteRenderer target, float from, float to, float duration, float delay = 0f, bool transformInactive = false, bool destroy = false)
    {
        return ChangeAlpha(host, new Colorable(target), from, to, duration, delay, transformInactive, destroy);
    }

    private static IEnumerator DoChangeAlpha(Colorable target, float from, float to, float duration, float delay, bool transformInactive, bool destroy)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        yield return CancelableLerp(from, to, duration, true, a =>
        {
            if (!target.exists) return true;
            target.alpha = a;
            return false;
        });
        if (!target.exists) yield break;
        if (destroy)
        {
            UnityEngine.Object.Destroy(target.gameObject);
        }
        if (transformInactive)
        {
            target.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets alpha at once; transformInactive also switches the target's object off.
    /// </summary>
    public static void ChangeAlphaInstant(float alpha, Colorable target, bool transformInactive = false)
    {
        target.alpha = alpha;
        if (transformInactive)
        {
            target.gameObject.SetActive(false);
        }
    }

    public static Coroutine ChangeColor(MonoBehaviour host, SpriteRenderer target, Color from, Color to, float duration)
    {
        return host.StartCoroutine(Lerp(0, 1, duration, true, t =>
        {
            if (target) target.color = Color.Lerp(from, to, t);
        }));
    }

    /// <summary>
    /// Shows tint (keeping the alpha) for holdTime, then goes back to the colour it had over
    /// fadeTime.
    /// </summary>
    public static Coroutine Tint(MonoBehaviour host, SpriteRenderer target, Color tint, float holdTime, float fadeTime)
    {
        return host.StartCoroutine(DoTint(target, tint, holdTime, fadeTime));
    }

    private static IEnumerator DoTint(SpriteRenderer target, Color tint, float holdTime, float fadeTime)
    {
        Color original = target.color;
        tint.a = original.a;
        target.color = tint;
        yield return new WaitForSeconds(holdTime);
        yield return Lerp(0, 1, fadeTime, true, t =>
        {
            if (target) target.color = Color.Lerp(tint, original, t);
        });
    }

    /// <summary>
    /// Instantiates prefab at position, turned degrees about z, and fades its sprite from 0 to
    /// maxAlpha over time. Returns the new object.
    /// </summary>
    public static GameObject FadeIntoExistance(MonoBehaviour host, GameObject prefab, Vector2 position, float maxAlpha, float time, float degrees)
    {
        GameObject obj = UnityEngine.Object.Instantiate(prefab, position, Quaternion.Euler(0, 0, degrees));
        ChangeAlpha(host, obj.GetComponent<SpriteRenderer>(), 0, maxAlpha, time);
        return obj;
    }

    #endregion

    #region Movement

    /// <summary>
    /// Moves target (the host's object by default) linearly from from to to over duration, on
    /// localPosition when local is set, then calls callback.
    /// </summary>
    public static Coroutine Move(MonoBehaviour host, Vector3 from, Vector3 to, float duration, bool local = false, Action callback = null, GameObject target = null)
    {
        Transform t = (target != null ? target : host.gameObject).transform;
        return host.StartCoroutine(DoMoveTransform(t, from, to, duration, local, callback));
    }

    /// <summary>
    /// The enumerator form of Move, on the world position of target.
    /// </summary>
    public static IEnumerator DoMove(GameObject target, Vector3 from, Vector3 to, float duration)
    {
        return DoMoveTransform(target.transform, from, to, duration, false, null);
    }

    private static IEnumerator DoMoveTransform(Transform t, Vector3 from, Vector3 to, float duration, bool local, Action callback)
    {
        yield return CancelableLerp(0, 1, duration, true, u =>
        {
            if (!t) return true;
            Vector3 p = Vector3.Lerp(from, to, u);
            if (local) t.localPosition = p;
            else t.position = p;
            return false;
        });
        if (t) callback?.Invoke();
    }

    /// <summary>
    /// Same as Move, with rotations.
    /// </summary>
    public static Coroutine Rotate(MonoBehaviour host, Quaternion from, Quaternion to, float duration, bool local = false, Action callback = null, GameObject target = null)
    {
        Transform t = (target != null ? target : host.gameObject).transform;
        return host.StartCoroutine(DoRotate(t, from, to, duration, local, callback));
    }

    private static IEnumerator DoRotate(Transform t, Quaternion from, Quaternion to, float duration, bool local, Action callback)
    {
        yield return CancelableLerp(0, 1, duration, true, u =>
        {
            if (!t) return true;
            Quaternion r = Quaternion.Slerp(from, to, u);
            if (local) t.localRotation = r;
            else t.rotation = r;
            return false;
        });
        if (t) callback?.Invoke();
    }

    /// <summary>
    /// Moves the image's anchoredPosition after delay; the coroutine runs on the image itself.
    /// </summary>
    public static Coroutine RectMove(Image target, Vector2 from, Vector2 to, float duration, Action callback, float delay = 0f)
    {
        return target.StartCoroutine(DoRectMove(target, from, to, duration, callback, delay));
    }

    private static IEnumerator DoRectMove(Image target, Vector2 from, Vector2 to, float duration, Action callback, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        yield return Lerp(0, 1, duration, true, u => target.rectTransform.anchoredPosition = Vector2.Lerp(from, to, u));
        callback?.Invoke();
    }

    /// <summary>
    /// Drops projectile from where it is onto finalPoint over time, progress shaped by curve and
    /// frozen while ticks are paused. Its collider is on only within colliderMaxDistance of the
    /// landing point. On landing it calls onLanded and onExplode; with destroy, the shadow then
    /// waits, fades out and is destroyed together with the projectile.
    /// </summary>
    public static IEnumerator ProjectileFall(GameObject projectile, GameObject shadow, Vector2 finalPoint, float time, bool destroy, AnimationCurve curve, float colliderMaxDistance, float shadowDisappearWait = 0f, float shadowFadeTime = 0f, Action<GameObject> onLanded = null, Action onExplode = null)
    {
        Vector2 start = projectile.transform.position;
        Collider2D collider = projectile.GetComponent<Collider2D>();
        if (collider) collider.enabled = false;

        for (float t = 0; t < 1; t += TickUpdate.pause ? 0 : Time.deltaTime / time)
        {
            if (!projectile) yield break;
            SetFallPosition(projectile, collider, start + (finalPoint - start) * curve.Evaluate(t), finalPoint, colliderMaxDistance);
            yield return null;
        }
        if (!projectile) yield break;
        SetFallPosition(projectile, collider, finalPoint, finalPoint, colliderMaxDistance);

        onLanded?.Invoke(projectile);
        onExplode?.Invoke();

        if (!destroy) yield break;
        if (shadow)
        {
            if (shadowDisappearWait > 0f)
            {
                yield return new WaitForSeconds(shadowDisappearWait);
            }
            Colorable shadowColor = new Colorable(shadow.GetComponent<SpriteRenderer>());
            yield return DoChangeAlpha(shadowColor, shadowColor.alpha, 0, shadowFadeTime, 0, false, true);
        }
        if (projectile) UnityEngine.Object.Destroy(projectile);
    }

    private static void SetFallPosition(GameObject projectile, Collider2D collider, Vector2 position, Vector2 finalPoint, float colliderMaxDistance)
    {
        projectile.transform.position = new Vector3(position.x, position.y, projectile.transform.position.z);
        if (collider && !collider.enabled && Vector2.Distance(position, finalPoint) <= colliderMaxDistance)
        {
            collider.enabled = true;
        }
    }

    #endregion

    #region Generic loops

    /// <summary>
    /// Calls onStep every frame with a value going from from to to over duration. With forceEnd,
    /// a last call gets exactly to; without it the loop ends on its last in-between value.
    /// </summary>
    public static IEnumerator Lerp(float from, float to, float duration, bool forceEnd, Action<float> onStep)
    {
        return CancelableLerp(from, to, duration, forceEnd, v =>
        {
            onStep(v);
            return false;
        });
    }

    /// <summary>
    /// Lerp whose step can end it early by returning true; an ended lerp gets no last call.
    /// </summary>
    public static IEnumerator CancelableLerp(float from, float to, float duration, bool forceEnd, Func<float, bool> onStep)
    {
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            if (onStep(Mathf.Lerp(from, to, t / duration))) yield break;
            yield return null;
        }
        if (forceEnd)
        {
            onStep(to);
        }
    }

    /// <summary>
    /// Calls onStep with t from 0 to 1 over duration, then once with 1; returning true ends it.
    /// With onFixedUpdate each step waits for the physics step instead of the next frame.
    /// </summary>
    public static IEnumerator RepeatEnumerator(float duration, Func<float, bool> onStep, bool onFixedUpdate = false)
    {
        for (float elapsed = 0; elapsed < duration; elapsed += Time.deltaTime)
        {
            if (onStep(elapsed / duration)) yield break;
            if (onFixedUpdate) yield return new WaitForFixedUpdate();
            else yield return null;
        }
        onStep(1);
    }

    /// <summary>
    /// Calls onBlink(i, false) every blinkTime seconds during duration, then once more with
    /// isLast true.
    /// </summary>
    public static IEnumerator BlinkRepeat(float duration, float blinkTime, Action<int, bool> onBlink)
    {
        int i = 0;
        if (blinkTime > 0f)
        {
            for (float elapsed = 0; elapsed < duration; elapsed += blinkTime)
            {
                onBlink(i++, false);
                yield return new WaitForSeconds(blinkTime);
            }
        }
        onBlink(i, true);
    }

    #endregion
}
