/*
 * Animates two UI lid images toward or away from each other to shut or open a view. The shut and
 * open inspector toggles are consumed in Update. OpenEye and ShutEye set the state flags, stop any
 * running routine and start OpenEyeRoutine. That routine moves the top lid to y and the bottom lid
 * to -y along the curve over totalShutTime, then records the end state. WaitTilClosed and
 * WaitTilOpen let other coroutines wait for the end of a move.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EyesShutter : MonoBehaviour
{
    public Image top;
    public Image bot;
    public float totalShutTime = 1f;
    public AnimationCurve curve;
    /// <summary>
    /// Lid offset when open; shutting runs from here to finalY and opening runs back.
    /// </summary>
    public float startY = 31;
    public float finalY = 17;

	public bool shut;
	public bool open;

    /// <summary>
    /// Exactly one of these four flags is true after any OpenEye or ShutEye call.
    /// </summary>
    private bool isShut = false;
	private bool isShutting = false;
	private bool isOpen = true;
	private bool isOpening = false;
    private bool sizeSet = false;
    // The routine moving the lids now; a new direction stops it before starting its own.
    private Coroutine routine;

    private void SetSize()
    {
        if (sizeSet) return;
        sizeSet = true;
    }

	void Update() {
		// Each toggle is cleared before acting, so setting it once runs one move.
		if (shut) {
			shut = false;
			ShutEye();
		}
		if (open) {
			open = false;
			OpenEye();
		}
	}

    /// <summary>
    /// Waits at least one frame and ends when the lids are shut or an opening has begun, so a
    /// reversed move does not leave the caller waiting.
    /// </summary>
    internal IEnumerator WaitTilClosed() {
        do {
            yield return null;
        } while(!isShut && !isOpening);
    }

    internal IEnumerator WaitTilOpen() {
        do {
            yield return null;
        } while(!isOpen && !isShutting);
    }

	public void OpenEye() {
		OpenEye(startY, finalY, totalShutTime, curve);
	}

	public void ShutEye() {
		ShutEye(startY, finalY, totalShutTime, curve);
	}

	/// <summary>
	/// The positions are passed swapped so opening runs from finalY back to startY; a null curve
	/// falls back to the field's curve.
	/// </summary>
	public void OpenEye(float startY, float finalY, float totalShutTime, AnimationCurve curve) {
		isShut = false;
		isOpen = false;
		isShutting = false;
		isOpening = true;
        if (routine != null) StopCoroutine(routine);
        routine = StartCoroutine(OpenEyeRoutine(finalY, startY, totalShutTime, curve ?? this.curve));
	}

    public void ShutEye(float startY, float finalY, float totalShutTime, AnimationCurve curve)
    {
		isShut = false;
		isOpen = false;
		isShutting = true;
		isOpening = false;
        if (routine != null) StopCoroutine(routine);
        routine = StartCoroutine(OpenEyeRoutine(startY, finalY, totalShutTime, curve ?? this.curve));
    }

	/// <summary>
	/// Both lids get the same scale; a negative y flips them.
	/// </summary>
	internal void SetScale(int x, int y) {
		top.transform.localScale = new Vector3(x, y, 1);
		bot.transform.localScale = new Vector3(x, y, 1);
	}

    IEnumerator OpenEyeRoutine(float startY, float finalY, float totalShutTime, AnimationCurve curve) {
        SetSize();

        // t advances by the frame time as a fraction of totalShutTime; with 0.5 s at 60 fps each
        // step adds about 0.033, so the move takes about 30 frames.
        for (float t=0; t<=1; t+=Time.deltaTime/totalShutTime) {
            float y = Mathf.Lerp(startY, finalY, curve.Evaluate(t));
			top.rectTransform.anchoredPosition = Utils.SetY(top.rectTransform.anchoredPosition, y);
			bot.rectTransform.anchoredPosition = Utils.SetY(bot.rectTransform.anchoredPosition, -y);
            yield return null;
        }
		// The last step of t can stop short of 1, so the lids are snapped to the exact end
		// position.
		top.rectTransform.anchoredPosition = Utils.SetY(top.rectTransform.anchoredPosition, finalY);
		bot.rectTransform.anchoredPosition = Utils.SetY(bot.rectTransform.anchoredPosition, -finalY);

		// Only the latest routine gets here, since a newer call stops the earlier one, so the end
		// state set is that of the direction asked last.
		if (isOpening) {
			isOpen = true;
			isOpening = false;
		}
		if (isShutting) {
			isShut = true;
			isShutting = false;
		}
    }
}
