/*
 * Keeps every other MonoBehaviour on this object enabled only while its SpriteRenderer is visible.
 * Start can cache those siblings and switches them all off. Update then polls visibility, skips
 * one frame in every three, and toggles the siblings only when visibility changes.
 */
using UnityEngine;

public class ActiveOnlyIfVisible : MonoBehaviour
{
	private SpriteRenderer mRenderer;
	private MonoBehaviour[] components;
	private bool lastFrameWasVisible =false;

	public bool cacheComponents = true;
	private int skipCount = 0;
	private int skipFrames = 3;

	// Use this for initialization
	void Start () {
		mRenderer = GetComponent<SpriteRenderer>();
		if (cacheComponents)
		{
			MonoBehaviour[] allComponents =GetComponents<MonoBehaviour>();
			// The cache has one slot fewer than the lookup found, because this component is left
			// out.
			components = new MonoBehaviour[allComponents.Length-1];
			int componentIndex =0;
			foreach (MonoBehaviour component in allComponents)
			{
				if (component != this)
				{
					components[componentIndex]= component;
					componentIndex++;
				}
			}
		}
		UpdateActivation(false);
	}

	// Update is called once per frame
	void Update () {
		skipCount++;
		if (skipCount>=skipFrames)
		{
			skipCount=0;
			return;
		}

		if (mRenderer.isVisible!= lastFrameWasVisible)
		{
			UpdateActivation(mRenderer.isVisible);
		}
		lastFrameWasVisible = mRenderer.isVisible;
	}

	private void UpdateActivation(bool isVisible)
	{
		MonoBehaviour[] allComponents = components;
		// A fresh lookup is used when caching is off or when Start has not yet filled the cache.
		if (!cacheComponents || components==null)
		{
			allComponents =GetComponents<MonoBehaviour>();
		}

		foreach (MonoBehaviour component in allComponents)
		{
			if (component != this)
			{
				component.enabled = isVisible;
			}
		}
	}
}
