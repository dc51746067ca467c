/*
 * Animates this object's Y between downPoint and upPoint with easing curves. It moves the anchored
 * position when a RectTransform is present and the local position otherwise. Swap starts a FromTo
 * coroutine in the direction opposite to isUp, which is updated only when a transition completes.
 * During a move it can scale a collider pivot's Y, toggle a WaterPileActor near the lower end, or
 * stop once that actor is wet.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UpDownContinuous : MonoBehaviour
{
    public float downPoint = -4f;
    public float upPoint;


    public float timeForUp = .5f;    
    public float timeForDown = 1f;

    public bool activeOnStart = false;
    public bool loop = false;




	public AnimationCurve upCurve = AnimationCurve.EaseInOut(0f, 0f, 1, 1);
    public AnimationCurve downCurve = AnimationCurve.EaseInOut(0f, 1f, 1, 0f);


    [Header("Addons")]
    public GameObject ColliderPivot; //Ground environment only.


	public bool DeactivateWaterPileAccordingly;
	public bool StopIfWet;



    private WaterPileActor water;
    private RectTransform rect;

    /// <summary>
    /// Starts true, so the first Swap moves down.
    /// </summary>
    private bool isUp = true;


    void Start()
    {
        water = GetComponent<WaterPileActor>();
        rect = GetComponent<RectTransform>();

        if (activeOnStart)
        {
	        Swap();
        }
    }
    
    public void GoDown()
    {
        StartCoroutine(FromTo(upPoint, downPoint, timeForDown));
    }

    public void GoUp()
    {
        StartCoroutine(FromTo(downPoint, upPoint, timeForUp));
    }


    public void Swap()
    {
	    if (isUp)
	    {
		    GoDown();
	    }
	    else
	    {
		    GoUp();
	    }
    }



    private IEnumerator FromTo(float A, float B, float timeForTransition)
    {
        float startScale, finalScale;

        // The direction comes from the values rather than the caller. With downPoint -4 and
        // upPoint 0, GoUp gives B > A and uses upCurve with scale 0 to 1.
        bool isGonnaBeUp = B > A;
		AnimationCurve curve = isGonnaBeUp ? upCurve : downCurve;
		      if (isGonnaBeUp) { startScale = 0; finalScale = 1; }
        else { startScale = 1; finalScale = 0; }

		

        // i is sampled before the frame's delta is added, so the last sample may fall short of 1.
        // The snap to B after the loop finishes the move.
        for (float i = 0; i < timeForTransition; i += Time.deltaTime) 
        {
	        float step = curve.Evaluate(i / timeForTransition);
	        float Y = Mathf.Lerp(A, B, step);
            if (water)
            {
                if (StopIfWet && water.isWet())
                {
                    // Leaving here skips the isUp update and the loop swap, so the object stays
                    // where it stopped.
                    enabled = false;
                    yield break;
                }

                if (DeactivateWaterPileAccordingly)
                {
			        // The actor is disabled while Y is within 0.05 of the lower endpoint. Example:
			        // when moving from 0 to -4, it turns off once Y passes -3.95.
			        water.enabled = !Utils.NearEnough(Y, Mathf.Min(A,B), 0.05f);//If it is too lower than my height (here's where it goes to)
				}
            }

	        if (ColliderPivot)
	        {
		        float scale = Mathf.Lerp(startScale, finalScale, step);
		        ColliderPivot.transform.localScale = Utils.SetY(ColliderPivot.transform.localScale, scale);
	        }

            SetY(Y);

	        yield return null;
        }

        isUp = isGonnaBeUp;
        SetY(B);
        if (ColliderPivot)
        {
	        ColliderPivot.transform.localScale = Utils.SetY(ColliderPivot.transform.localScale, finalScale);
	        // The pivot is hidden when its final Y scale is 0.05 or less, which happens after a
	        // downward move.
	        ColliderPivot.SetActive((ColliderPivot.transform.localScale.y > 0.05));
        }
		// Looping requires activeOnStart as well, and each finished move starts the next one in
		// the opposite direction.
		if (loop && activeOnStart)
		{
			Swap();
		}
    }
    
    private void SetY(float newValue)
    {
	    if (rect)
	    {
		    rect.anchoredPosition = Utils.SetY(rect.anchoredPosition, newValue); //I just care about the Y for its anchor
	    }
	    else
	    {
		    transform.localPosition = Utils.SetY(transform.localPosition, newValue);
	    }
    }
}
