/*
 * Sets each sprite's draw order from its vertical position, so lower objects draw in front. The
 * order is the negated, rounded pixel height of the sprite's bottom edge plus the offsets. Start
 * applies it once, and callers can reapply it through CalcSortingOrder.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class OrderByY : MonoBehaviour
{
	public bool constUpdate;
	public int offset;
	protected SpriteRenderer mRenderer;
	protected SortingGroup sortingGroup;
	protected TrailRenderer mTrail;

	// Start is called before the first frame update
	void Start ()
	{
		mRenderer = GetComponent <SpriteRenderer> ();
		sortingGroup = GetComponent<SortingGroup> ();
		mTrail = GetComponent<TrailRenderer> ();

		CalcSortingOrder (mRenderer, 0);
	}

	public int CalcSortingOrder (SpriteRenderer backupRenderer, int evenMoreOffset = 0)
	{
		SpriteRenderer targetRenderer = backupRenderer == null ? mRenderer : backupRenderer;

		if (targetRenderer)
		{
			float minY = targetRenderer.bounds.min.y;
			targetRenderer.sortingOrder = calc (minY, evenMoreOffset);
			if (mTrail != null)
			{
				// The trail is one order below the sprite on the same layer, so it draws just
				// behind it.
				mTrail.sortingOrder = targetRenderer.sortingOrder - 1;
				mTrail.sortingLayerName = targetRenderer.sortingLayerName;
			}
		}

		if (sortingGroup)
		{
			// A sorting group is ordered by the transform's pivot, not by sprite bounds.
			float minY = transform.position.y;
			sortingGroup.sortingOrder = calc (minY, evenMoreOffset);
		}

		return targetRenderer != null ? targetRenderer.sortingOrder : calc (transform.position.y, evenMoreOffset);
	}

	int calc (float minY, int evenMoreOffset)
	{
		// E.g. if PPU were 16, minY 2.5 and both offsets 0, this returns -RoundToInt(40) = -40.
		return (-Mathf.RoundToInt (minY * /*keep that order*/ Globals.PPU + offset + evenMoreOffset));
	}

	private void OnDrawGizmosSelected ()
	{
		SpriteRenderer r = GetComponent<SpriteRenderer> ();
		if (r == null)
		{
			return;
		}

		int order = CalcSortingOrder (r, 0);

		float tillX = r.bounds.max.x + 2;

		Vector2 from = new Vector3 (r.bounds.min.x - 2, -order / Globals.PPU, 0);
		Vector2 to = new Vector3 (tillX, -order / Globals.PPU, 0);

		Gizmos.color = Color.blue;
		DrawGizmo.Line (from, to, 1);
	}
}
