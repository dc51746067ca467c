/*
 * Fades a sprite by how far the player has moved into its trigger. The distance at entry becomes
 * the reference. While the player stays inside, alphaCurve is evaluated at 1 − distance/reference,
 * which is 0 at the entry distance and 0.5 halfway to the centre.
 */
using UnityEngine;

public class ChangeAlphaByDistance : MonoBehaviour
{
	public AnimationCurve alphaCurve;
	private Anims.Colorable colorable;

	private float maxDistance = 1;
	// Start is called before the first frame update
	void Start()
	{
		colorable = new Anims.Colorable(GetComponent<SpriteRenderer>());
	}


	private float CurrentDistance()
	{
		return Vector2.Distance(Globals.Player.transform.position, transform.position);
	}

    private void OnTriggerEnter2D(Collider2D other)
    {
		if (!other.isPlayer()) return;
		maxDistance = CurrentDistance();
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (!other.isPlayer()) return;
		float currentDistance = CurrentDistance();
		float dif =  1 - (currentDistance/maxDistance);

		colorable.alpha = alphaCurve.Evaluate(dif);
    }
}
