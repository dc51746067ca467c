/*
 * Base for player-usable actors. Start runs the subclass Init, caches the Collider2D and registers
 * with PlayerEvents; Deactivate unregisters and disables the component, and Reactivate reverses
 * both.
 */
using UnityEngine;

public abstract class EventActor : MonoBehaviour
{
    protected Collider2D collider;
    public bool gizmo = true;
    internal ActionType ActionType;



    public abstract bool Act();
    public abstract bool InActRange(PlayerMainController player);

    // --- Functions ---
    protected virtual void Start()
    {
        // Init runs before collider is cached, so overrides cannot use that field.
        Init();
        collider = GetComponent<Collider2D>();

        PlayerEvents.Instance().Register(this);
    }

    protected virtual void Init() { }

    public virtual void Reactivate()
    {
        enabled = true;
        PlayerEvents.Instance().Register(this);
    }

    public virtual void Deactivate()
    {
        PlayerEvents.Instance().Unregister(this);
        enabled = false;
    }
}
