/*
 * Draws a circular range indicator from two sprites, an outer disc and a slightly smaller inner
 * one, so the visible ring width comes from the difference in their scales. The radius can be
 * animated with ChangeSize and cut short through InterruptChangeSize, and both sprites can be
 * blinked.
 */
using UnityEngine;

public class AggroArea : MonoBehaviour {
  [Header("Size in pixels")]
  public int radius = 100;
  public int strokeWidth = 2;

  [Range(0, 1)]
  public float innerAlpha = 0.5f;
  [Range(0, 1)]
  public float outerAlpha = 1f;

  public SpriteRenderer inner;
  public SpriteRenderer outer;

  [Header("Colors")]
  public Color color;


  bool shouldCancelChangeSize;
  System.Action doAfterInterruption;
  private void Start() {
    UpdateVisual();
  }

  public void Blink(float blinkDuration, float blinkTime, bool endEnabled) {
    StartCoroutine(Anims.BlinkRepeat(blinkDuration, blinkTime, (i, isLast) => {
      if (!isLast) {
        // Even steps show both sprites and odd steps hide them; the last step ignores parity and
        // applies endEnabled.
        bool e = i % 2 == 0;
        inner.enabled = e;
        outer.enabled = e;
      }
      else {
        inner.enabled = endEnabled;
        outer.enabled = endEnabled;
      }
    }));
  }

  public void UpdateVisual() {
    float outerScale = radius / Globals.PPU;
    // The stroke is subtracted twice, once for each side, so the outer disc shows around the inner
    // one on all sides.
    float innerScale = outerScale - (strokeWidth * 2f) / Globals.PPU;
    inner.transform.localScale = new Vector3(innerScale, innerScale, 1);
    outer.transform.localScale = new Vector3(outerScale, outerScale, 1);

    inner.color = color.WithAlpha(innerAlpha);
    outer.color = color.WithAlpha(outerAlpha);
  }

  private void OnDrawGizmos() {
    UpdateVisual();
  }

  /// <summary>
  /// Only raises a flag; the running ChangeSize lerp sees it on its next step, runs the callback
  /// once and returns true as its cancel signal.
  /// </summary>
  internal void InterruptChangeSize(System.Action callback) {
    this.doAfterInterruption = callback;
    this.shouldCancelChangeSize = true;
  }

  internal void ChangeSize(int start, int final, float duration) {
    StartCoroutine(Anims.CancelableLerp(start, final, duration, true, (t) => {
      radius = (int)t;
      UpdateVisual();
      if (shouldCancelChangeSize) {
        shouldCancelChangeSize = false;
        if (doAfterInterruption != null) {
          doAfterInterruption.Invoke();
          doAfterInterruption = null;
        }
        return true;
      }
      else {
        return false;
      }
    }));
  }
}
