/*
 * Makes the object hop between a rest position and rest plus offset, switching every 1/speed
 * seconds. With speed 2 it flips every 0.5 s.
 */
using UnityEngine;

public class UpDownComponent : MonoBehaviour
{
	public float speed = 2f;
	public Vector2 offset = new Vector2(0,0.1f);

	private Vector2 downPosition = Consts.InvalidVector;
	float timePassedSinceLastJump = 0f;
	int state = 0;

    void Update()
	{
		timePassedSinceLastJump += Time.deltaTime;

		if(timePassedSinceLastJump > 1/speed)
		{
			timePassedSinceLastJump = 0f;
			state = (state + 1) % 2;

			if(state == 1)
			{
				// UP
				transform.localPosition = GetDownPosition() + offset;
			}
			else
			{
				// DOWN
				transform.localPosition = GetDownPosition();
			}
		}
        
    }

    private Vector2 GetDownPosition()
    {
        // The rest position is captured from the current local position on the first flip, unless
        // SetDownPosition has set it earlier.
        if (downPosition.Equals(Consts.InvalidVector))
        {
            downPosition = transform.localPosition;
        }

        return downPosition;
    }

    internal void SetDownPosition(Vector2 position)
    {
        this.downPosition = position;
        this.transform.localPosition = position;
    }
}
