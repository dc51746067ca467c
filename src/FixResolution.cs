using UnityEngine;

public class FixResolution : MonoBehaviour
{
	// Start is called before the first frame update
	void Start ()
	{
		// Requests fullscreen at a fixed 384 by 216.
		Screen.SetResolution (384, 216, true);
	}
}
