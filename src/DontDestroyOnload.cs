using UnityEngine;

public class DontDestroyOnload : MonoBehaviour
{
	void Start()
	{
		// Children are marked before the object is detached from its parent. DontDestroyOnLoad
		// only applies to root objects.
		foreach (Transform child in transform) {
			DontDestroyOnLoad(child.gameObject);
		}
		transform.parent = null;
		DontDestroyOnLoad(gameObject);
	}

	// Update is called once per frame
	void Update()
	{

	}
}
