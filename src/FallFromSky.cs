/*
 * Drops this object by fallHeight when Fall is called, animating toward a point fixed in Start
 * from its position at that moment; the gizmo marks that point.
 */
using UnityEngine;

public class FallFromSky : MonoBehaviour
{
    public float fallHeight = 20;
    private Vector3 finalPoint;
    public AnimationCurve fallCurve;
    public float fallTime = 1;
    public float damageTriggerDistance;

    // Start is called before the first frame update
    void Start()
    {
        finalPoint = transform.position - new Vector3(0, fallHeight);
    }

    public void Fall()
    {
        StartCoroutine(Anims.ProjectileFall(gameObject, null, finalPoint, fallTime, false, fallCurve, damageTriggerDistance));
    }

    private void OnDrawGizmosSelected()
    {
        DrawGizmo.Cross(transform.position - new Vector3(0, fallHeight), 0.3f);
    }
}
