/*
 * Sets the attached camera's orthographic size to Screen.height / TileSize / Multiplier, e.g. 1080
 * / 10 / 1 = 108. This runs in Start, and again every frame while ContinousUpdate is set.
 */
using UnityEngine;

public class PixelPerfectSizer : MonoBehaviour
{
	public int TileSize = 10;
	public float Multiplier = 1;
	public bool ContinousUpdate;

	private Camera mainCamera;

	// Use this for initialization
	void Start ()
	{
		mainCamera = GetComponent<Camera> ();

		UpdateCameraOrtographicSize ();
	}

	private void UpdateCameraOrtographicSize ()
	{
		Debug.Log (Screen.height);
		mainCamera.orthographicSize = (Screen.height * 1f) / (TileSize * 1f) / Multiplier;
	}

	private void Update ()
	{
		if (ContinousUpdate)
		{
			UpdateCameraOrtographicSize ();
		}
	}
}
