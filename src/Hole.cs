/*
 * Hands any Fallable that stays inside this trigger to its OnHoleTrigger, and switches the hole's
 * colliders off and on as a group. Reset turns them back on, and the hole asks to be reset only
 * manually. Bounds gives the own collider's bounds, or a zero-size Bounds at the origin when there
 * is none.
 */
using UnityEngine;

public class Hole : MonoBehaviour, Resettable
{
    private Collider2D collider2D;
    public bool log;
    // Start is called before the first frame update
    void Start()
    {
        collider2D = GetComponent<Collider2D>();
    }

    public Resettable.WHEN WhenShouldReset()
    {
        return Resettable.WHEN.ONLY_MANUALLY;
    }

    public void Reset()
    {
        SetCollidersActive(true);
    }

    public void DeactivateColliders() {
        SetCollidersActive(false);
    }

    /// <summary>
    /// Covers this object's collider, the parent's collider, and every collider on this object and
    /// its children. GetComponentsInChildren includes this object, so the own collider is set twice
    /// with the same value.
    /// </summary>
    public void SetCollidersActive(bool value = true)
    {
        if (collider2D)
        {
            collider2D.enabled = value;
        }

        if (transform.parent.GetComponent<Collider2D>())
        {
            transform.parent.GetComponent<Collider2D>().enabled = value;
        }

        foreach(Collider2D collider in GetComponentsInChildren<Collider2D>())
        {
            collider.enabled = value;
        }
    }

    /// <summary>
    /// Runs on every physics step while the overlap lasts, so OnHoleTrigger can be called many
    /// times for the same object.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (log) {
            Debug.Log("trigger");
        }
        Fallable fallable = collision.gameObject.GetComponent<Fallable>();
        if(fallable != null)
        {
            if (log) {
                Debug.Log("is a fallable");
            }
            fallable.OnHoleTrigger(this);
        }
    }

    public Bounds Bounds()
    {
        if(collider2D != null)
        {
            return collider2D.bounds;
        }

        return new Bounds();
    }
}
