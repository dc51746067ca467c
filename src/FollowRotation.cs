/*
 * Each frame turns this object about z to face target: Atan2 gives the direction's angle from +x,
 * then offset is added.
 */
using UnityEngine;

public class FollowRotation : MonoBehaviour
{
    public GameObject target;
    public float strength = 0.5f;
    public float offset = -90f;

    void Update()
    {
        var dir = target.transform.position - transform.position;
        dir.Normalize();
        float zRotation = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        transform.rotation = Quaternion.Euler(0, 0, zRotation + offset);
    }
}
