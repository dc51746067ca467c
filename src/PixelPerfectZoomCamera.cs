/*
 * Zooms the camera whenever activate is toggled. The pixel-perfect component is switched off and
 * the orthographic size eases from fieldStart to fieldEnd over zoomTotTime. Afterwards the two
 * ends are swapped, so the next toggle zooms back.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public class PixelPerfectZoomCamera : MonoBehaviour
{
	public bool activate;
	private bool prevActivate;
	public float zoomTotTime = 3;

	public float refZoomStart = 1;
	public float refZoomEnd = 2;

	public float ppuZoomStart = 32;
	public float ppuZoomEnd = 16;

	private float fieldStart = 3;
	public float fieldEnd = 5.0625f;

	private float zoomingTime;
	private bool isZooming;

	private PixelPerfectCamera mPPCamera;
	private Camera mCamera;

	// Use this for initialization
	void Start ()
	{
		mCamera = GetComponent<Camera>();
		mPPCamera = GetComponent<PixelPerfectCamera>();
		fieldStart = mCamera.orthographicSize;
	}

	// Update is called once per frame
	void Update ()
	{
		if (prevActivate != activate)
		{
			zoomingTime = zoomTotTime;
			isZooming = true;
			mPPCamera.enabled = false;
		}

		if (isZooming && zoomingTime > 0)
		{
			zoomingTime -= Time.deltaTime;
			float f = (zoomTotTime - zoomingTime) / zoomTotTime;
			// This is a quadratic ease-in. With zoomTotTime 3, after 1.5 s f is 0.5 and f*f is
			// 0.25, so the size is 3 + 0.25 × 2.0625 = 3.515625.
			mCamera.orthographicSize = Mathf.Lerp (fieldStart, fieldEnd, f * f);
		}
		else if (isZooming == true)
		{
			isZooming = false;
			mCamera.orthographicSize = fieldEnd;
			float temp = fieldStart;
			fieldStart = fieldEnd;
			fieldEnd = temp;
		}

		prevActivate = activate;
	}
}
