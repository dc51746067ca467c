/*
 * Base for actors the player can use when near any of their colliders, plus an interaction
 * indicator cloned from IB_Prefab. Init builds a duplicate-free collider list that includes the
 * object's own Collider2D, and NearEnough measures from the player's position to each usable
 * collider's closest point. OnMovedIn and OnMovedOut record whether the player is in range and
 * show or hide the indicator, which is created on first need. Deactivate destroys the indicator,
 * and Reactivate rebuilds it and restores IB_Active only if deactivation had switched it off.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public abstract class DistanceActor : EventActor
{
    /// <summary>
    /// The range test is strict: with 1, a closest point 0.9 units away counts but one exactly 1.0
    /// away does not.
    /// </summary>
    public float ActDistance = 1f;
    public List<Collider2D> additionalColliders;

    public GameObject IB_Prefab;
    [Header("Interaction")]
    public bool IB_Active = true;
    public Vector2 IB_Offset = new Vector2(0.2f, 2.5f);
    protected bool actorInRange;
    private GameObject IB_Instance;
    private bool was_IB_Active_deactivated;



    public override bool InActRange(PlayerMainController player)
    {
        return NearEnough(player);
    }

    // --- Functions ---
    protected override void Init()
    {
        // Rebuilds the inspector list without duplicates, turning a null list into an empty one,
        // so that NearEnough and the gizmo can iterate it safely.
        var list = new List<Collider2D>();
        if (additionalColliders != null)
            foreach (var item in additionalColliders)
            {
                if (!list.Contains(item))
                    list.Add(item);
            }
        additionalColliders = list;

        // The object's own collider is appended, so it is always measured even when nobody listed
        // it.
        var main = GetComponent<Collider2D>();
        if (main != null && !additionalColliders.Contains(main))
            additionalColliders.Add(main);
    }

    protected bool NearEnough(PlayerMainController player)
    {
        foreach (var collider in additionalColliders)
        {
            // Null, disabled or inactive colliders are skipped; if none qualify, the player is
            // never near enough.
            if (collider != null && collider.enabled && collider.gameObject.activeInHierarchy)
            {
                var pos = player.move.GetPosition();
                // ClosestPoint returns the position itself when the player is inside the collider,
                // giving distance 0.
                if (Vector2.Distance(collider.ClosestPoint(pos), pos) < ActDistance)
                    return true;
            }

        }
        return false;
    }

    internal bool IsActorInRange()
    {
        return actorInRange;
    }

    public override void Deactivate()
    {
        base.Deactivate();
        // Remembers whether deactivation switched the indicator off, so Reactivate restores it only
        // in that case.
        was_IB_Active_deactivated |= IB_Active;
        IB_Active = false;
        Destroy(IB_Instance);
    }

    public override void Reactivate()
    {
        base.Reactivate();
        if (was_IB_Active_deactivated)
            IB_Active = true;
        was_IB_Active_deactivated = false;

        // Builds a fresh hidden indicator, since Deactivate destroyed the old one.
        initIxIndicatorIfNeeded();
    }

    internal virtual void OnMovedIn()
    {
        // Range is tracked before the guard, so IsActorInRange works even when there is no
        // indicator.
        actorInRange = true;
        if (!IB_Active || IB_Prefab == null)
            return;
        // Being in range is not enough: the indicator appears only while the player faces this
        // actor.
        if (Globals.Player.isLookingAt(this))
        {
            ShowIndicator();
        }
        else
        {
            HideIndicator();
        }
    }

    internal virtual void OnMovedOut()
    {
        actorInRange = false;
        if (!IB_Active || IB_Prefab == null)
            return;
        HideIndicator();
    }

    private void initIxIndicatorIfNeeded()
    {
        if (IB_Instance == null && IB_Prefab != null)
        {
            // The source is deactivated before cloning, so the new instance starts hidden until
            // ShowIndicator enables it.
            IB_Prefab.SetActive(false);
            IB_Instance = Instantiate(IB_Prefab, transform);
        }
    }

    internal virtual void ShowIndicator()
    {
        initIxIndicatorIfNeeded();

        // Without an UpDownComponent the offset becomes the local position; with one, the offset
        // is handed to it as the low point of its motion.
        if (IB_Instance != null && IB_Instance.GetComponent<UpDownComponent>() == null)
        {
            IB_Instance.transform.localPosition = IB_Offset;
        }
        else
        {
            IB_Instance?.GetComponent<UpDownComponent>()?.SetDownPosition(IB_Offset);
        }

        IB_Instance?.SetActive(true);
    }
    internal void HideIndicator()
    {
        // Hiding also creates the instance if it is missing, so it exists afterwards in a hidden
        // state.
        initIxIndicatorIfNeeded();

        IB_Instance?.SetActive(false);

    }


    protected virtual void OnDrawGizmosSelected()
    {
        if (!gizmo)
            return;

        Gizmos.color = Color.blue;
        // The extreme starting values are replaced by the first collider's bounds, giving the box
        // around all colliders.
        float tminx = 10000;
        float tmaxx = -10000;
        float tmaxy = -10000;
        float tminy = 10000;
        foreach (var collider in additionalColliders)
        {
            tminx = Mathf.Min(collider.bounds.min.x, tminx);
            tminy = Mathf.Min(collider.bounds.min.y, tminy);
            tmaxy = Mathf.Max(collider.bounds.max.y, tmaxy);
            tmaxx = Mathf.Max(collider.bounds.max.x, tmaxx);

        }
        DrawGizmo.SmudgedRectangle(tminx, tmaxx, tmaxy, tminy, ActDistance);
    }
}
