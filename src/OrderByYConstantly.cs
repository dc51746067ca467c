using UnityEngine;

public class OrderByYConstantly : OrderByY
{
	[Header ("Apply also to")]
	public SpriteRenderer additionalRenderer;
	public int withOffset;

	[Header ("And also to")]
	public ParticleSystemRenderer particleSystem;
	public int particleOffset;

	// Update is called once per frame
	void Update ()
	{
		// Re-sorts every frame for moving objects.
		if (additionalRenderer != null)
		{
			// The additional renderer is sorted from its own bounds, plus withOffset. It goes
			// first, so the main call below leaves the sorting group and trail on the main order.
			CalcSortingOrder (additionalRenderer, withOffset);
		}
		int order = CalcSortingOrder (mRenderer, 0);

		if (particleSystem != null)
		{
			// Particles follow the main order, plus particleOffset.
			particleSystem.sortingOrder = order + particleOffset;
		}
	}
}
