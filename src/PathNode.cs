/*
 * Holds settings for one waypoint: an animation trigger and a wait time for this node, then the
 * duration, easing curve, rotation and optional sorting order for the move on to nextNode. Its own
 * code only draws the node, and its link to nextNode, as gizmos.
 */
using UnityEngine;

public class PathNode : MonoBehaviour
{
	[Header("On this Node")]
	public string triggerAnimation = "";
	public float waitHere;

	[Header ("On next Node")]
	public float duration = 1;

	public AnimationCurve curve = AnimationCurve.Linear (0, 0, 1, 1);
	public PathNode nextNode;

	public Vector3 targetRotation;

	[Header ("Sorting Order")]
	public bool overrideSortingOrder;
	public int sortingOrder;

	[Header ("Gizmo")]
	public bool drawGizmo = true;
	public Color color = new Color (0.6f,0.60f,8);

	public void OnDrawGizmos ()
	{
		if (!drawGizmo)
		{
			return;
		}
		Gizmos.color = color;
		if (nextNode != null)
		{
			DrawGizmo.Line (transform.position, nextNode.transform.position, 3);
		}

		DrawGizmo.Circle (transform.position, 0.2f, true);
	}
}
